// Stand-in for the Unity engine, not Unity itself: the player loop that runs the scripts frame by
// frame, and the hooks that the start uses to build scenes and feed input. What a player would see
// or hear (sounds, scene loads, text on screen, particles, quality, quit) is printed as it happens.
// Simpler than Unity: frames have a fixed length; OnGUI runs once a frame; trigger messages go to
// the trigger's own object only and need no Rigidbody.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public static class Engine
	{
		public static float frameTime = 0.02f;
		public static List<Transform> roots = new List<Transform>();
		public static List<(string name, Action build)> scenes = new List<(string, Action)>();
		public static List<string> log = new List<string>();
		public static bool quit;
		internal static Scene active;
		internal static int frame;
		internal static bool building;
		internal static List<object> loads = new List<object>();
		internal static List<GameObject> doomed = new List<GameObject>();
		internal static HashSet<GameObject> kept = new HashSet<GameObject>();
		internal static List<Coroutine> routines = new List<Coroutine>();
		internal static List<string> screen = new List<string>();
		static string shown = "";
		static HashSet<(Collider, Collider)> touching = new HashSet<(Collider, Collider)>();
		static Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();

		public static void Print(string line)
		{
			log.Add(line);
			Console.WriteLine(line);
		}

		internal static void Error(Exception e, string where) => Print("error: " + e.GetType().Name + ": " + e.Message + " in " + where);

		public static string Path(Transform t) => t.parent == null ? t.name : Path(t.parent) + "/" + t.name;

		// Objects active in the hierarchy, depth first.
		public static List<GameObject> Active()
		{
			var list = new List<GameObject>();
			foreach (Transform t in roots.ToList())
				Walk(t, list);
			return list;
		}

		static void Walk(Transform t, List<GameObject> list)
		{
			if (!t.gameObject.activeSelf)
				return;
			list.Add(t.gameObject);
			foreach (Transform child in t.children)
				Walk(child, list);
		}

		// Calls a script's message, if it has one; an exception is printed, as Unity logs it.
		static void Call(Component c, string message, params object[] args)
		{
			var key = (c.GetType(), message);
			if (!methods.TryGetValue(key, out MethodInfo m))
				methods[key] = m = c.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
			try
			{
				m?.Invoke(c, args.Length == 0 ? null : args);
			}
			catch (TargetInvocationException e)
			{
				Error(e.InnerException, c.GetType().Name + "." + message);
			}
		}

		// Awake, once, for each script on an active object; held back while a scene is being built.
		internal static void Awaken()
		{
			if (building)
				return;
			foreach (MonoBehaviour b in Active().SelectMany(g => g.components).OfType<MonoBehaviour>().Where(b => !b.awoken).ToList())
			{
				b.awoken = true;
				Call(b, "Awake");
			}
		}

		public static void Frame()
		{
			frame++;
			Time.deltaTime = frameTime * Time.timeScale;
			Triggers();
			var all = Active().SelectMany(g => g.components).ToList();
			var scripts = all.OfType<MonoBehaviour>().Where(b => b.enabled).ToList();
			foreach (MonoBehaviour b in scripts.Where(b => !b.started))
			{
				b.started = true;
				Call(b, "Start");
			}
			foreach (MonoBehaviour b in scripts)
				Call(b, "Update");
			foreach (Coroutine r in routines.ToList())
			{
				if (!r.owner.alive)
					routines.Remove(r);
				else if (r.frame != frame && (r.wait -= Time.deltaTime) <= 0 && !r.Next())
					routines.Remove(r);
			}
			foreach (Component c in all)
			{
				(c as NavMeshAgent)?.Step();
				(c as Animation)?.Step();
			}
			screen.Clear();
			foreach (MonoBehaviour b in scripts)
				Call(b, "OnGUI");
			screen.AddRange(Active().SelectMany(g => g.components).OfType<UI.Text>().Where(t => t.enabled && t.text != "").Select(t => t.text));
			string now = string.Join(" | ", screen);
			if (now != shown)
				Print("screen: " + (shown = now));
			foreach (GameObject g in doomed.ToList())
				Kill(g);
			doomed.Clear();
			while (loads.Count > 0)
			{
				object scene = loads[0];
				loads.RemoveAt(0);
				Load(scene);
			}
			Input.buttons.CopyTo(Input.last, 0);
		}

		// OnTriggerEnter / OnTriggerExit to the scripts on a trigger collider's object.
		static void Triggers()
		{
			var colliders = Active().SelectMany(g => g.components).OfType<Collider>().Where(c => c.enabled).ToList();
			var now = new HashSet<(Collider, Collider)>();
			foreach (Collider t in colliders.Where(c => c.isTrigger))
				foreach (Collider o in colliders)
					if (o.gameObject != t.gameObject && t.Overlaps(o))
						now.Add((t, o));
			foreach (var p in now.Where(p => !touching.Contains(p)).ToList())
				Send(p.Item1, "OnTriggerEnter", p.Item2);
			foreach (var p in touching.Where(p => !now.Contains(p) && p.Item1.alive).ToList())
				Send(p.Item1, "OnTriggerExit", p.Item2);
			touching = now;
		}

		static void Send(Collider trigger, string message, Collider other)
		{
			foreach (MonoBehaviour b in trigger.gameObject.components.OfType<MonoBehaviour>().ToList())
				Call(b, message, other);
		}

		static void Kill(GameObject g)
		{
			g.dead = true;
			g.transform.siblings.Remove(g.transform);
			kept.Remove(g);
			foreach (Transform child in g.transform.children.ToList())
				Kill(child.gameObject);
		}

		// Every object not kept goes, then the scene's objects are built and woken.
		public static void Load(object scene)
		{
			int index = scene is int i ? i : scenes.FindIndex(s => s.name == (string)scene);
			if (index < 0 || index >= scenes.Count)
			{
				Print("error: scene " + scene + " is not in the build");
				return;
			}
			foreach (Transform t in roots.ToList())
				if (!kept.Contains(t.gameObject))
					Kill(t.gameObject);
			active = new Scene { name = scenes[index].name, buildIndex = index };
			Print("scene: " + active.name);
			building = true;
			scenes[index].build();
			building = false;
			Awaken();
		}

		// A new run: nothing left of the last one but what PlayerPrefs saved.
		public static void Reset()
		{
			foreach (Transform t in roots.ToList())
				Kill(t.gameObject);
			scenes.Clear();
			loads.Clear();
			doomed.Clear();
			routines.Clear();
			touching.Clear();
			log.Clear();
			quit = false;
			shown = "";
			Time.timeScale = 1;
			Input.axes.Clear();
			Array.Clear(Input.buttons);
			PlayerPrefs.values = null;
		}
	}
}
