// The start: does the host's part of Unity for the game's scripts. It builds the scenes (Levels.cs),
// starts in the menu, runs the frames and reads the player's commands from standard input, one a
// line (see README.md).
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public static class Game
{
	public static void Main()
	{
		Start();
		string line;
		while (!Engine.quit && (line = System.Console.ReadLine()) != null)
			Command(line);
	}

	public static void Start()
	{
		Engine.Reset();
		Levels.Register();
		Engine.Load("menu");
	}

	public static void Command(string line)
	{
		string[] a = line.Split(' ', System.StringSplitOptions.RemoveEmptyEntries);
		if (a.Length == 0)
			return;
		try
		{
			switch (a[0])
			{
				case "click": Point(a); Press("Fire1", 1, 0); break;
				case "point": Point(a); break;
				case "cancel": Press("Fire1", -1, -1); break;
				case "drag": Point(a); Input.buttons[1] = true; Wait(Number(a[3])); Input.buttons[1] = false; break;
				case "key": Press(a[1] == "R" ? "Reset" : a[1], 1, -1); break;
				case "wait": Wait(Number(a[1])); break;
				case "button": Button(a); break;
				case "look": Look(); break;
				default: System.Console.WriteLine("unknown command: " + line); break;
			}
		}
		catch (System.Exception e) when (e is System.IndexOutOfRangeException || e is System.FormatException || e is System.NullReferenceException)
		{
			System.Console.WriteLine("can't do that here: " + line);
		}
	}

	static float Number(string s) => float.Parse(s, CultureInfo.InvariantCulture);

	// The mouse goes to the screen point where the ground point (X, 0, Z) shows.
	static void Point(string[] a) => Input.mousePosition = Camera.main.WorldToScreenPoint(new Vector3(Number(a[1]), 0, Number(a[2])));

	// One frame with the axis (and mouse button) down, then one released.
	static void Press(string axis, float value, int button)
	{
		Input.axes[axis] = value;
		if (button >= 0)
			Input.buttons[button] = true;
		Engine.Frame();
		Input.axes[axis] = 0;
		if (button >= 0)
			Input.buttons[button] = false;
		Engine.Frame();
	}

	static void Wait(float seconds)
	{
		for (int i = 0; i < System.Math.Round(seconds / Engine.frameTime) && !Engine.quit; i++)
			Engine.Frame();
	}

	// The UI buttons, wired as the scenes' buttons are.
	static void Button(string[] a)
	{
		var cam = GameObject.Find("Main Camera");
		var cm = cam.GetComponent<ControlManager>();
		switch (a[1])
		{
			case "Start": GameObject.Find("Menu").GetComponent<Door>().DoScene(); break;
			case "Continue":
				if (cam.GetComponent<Button>().interactable)
					GameObject.Find("Menu").GetComponent<Door>().DoSceneLoad(cam);
				break;
			case "Music": cm.Music(GameObject.Find("Canvas/Music").GetComponent<Text>()); break;
			case "Quality": cm.SetQuality(int.Parse(a[2])); break;
			case "Quit": cm.CloseApp(); break;
			case "Select": cm.SelectChar(GameObject.Find(a[2])); break;
			default: System.Console.WriteLine("no such button: " + a[1]); break;
		}
	}

	// Each object of the scene; for characters and guards the clip playing, the body's look and the path drawn.
	static void Look()
	{
		foreach (Transform t in Engine.roots.ToList())
		{
			string line = $"{t.name}  {t.tag}  {t.position}  {(t.gameObject.activeSelf ? "active" : "inactive")}";
			var model = t.Find("Male01") ?? t.Find("Guard01");
			if (model != null)
			{
				var body = t.GetComponentInChildren<SkinnedMeshRenderer>();
				var path = t.GetComponent<LineRenderer>();
				line += $"  facing {t.eulerAngles.y:F0}  {model.GetComponent<Animation>().playing}  body {body.sharedMesh?.name} {body.sharedMaterial.name}  outline {body.sharedMaterial.GetColor("_OutlineColor")}";
				if (path != null && path.positionCount > 1)
					line += "  path to " + path.GetPosition(path.positionCount - 1);
			}
			else if (t.GetComponent<Renderer>() is Renderer r)
				line += "  " + (r.enabled ? r.sharedMaterial.name : "hidden");
			System.Console.WriteLine(line);
		}
	}
}
