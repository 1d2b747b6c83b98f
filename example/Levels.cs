// The game's scenes, built in code as Unity would load them from the scene files: "menu", "01",
// "02" and "end". Clips, meshes, textures, materials and the skin are blank placeholders that carry
// only a name.
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityStandardAssets.ImageEffects;

/// <summary>
/// Holds one builder per scene. Register hands them to Engine.scenes, and Engine.Load runs the
/// chosen one with Awake held back, so every object a builder makes is woken together once the
/// whole scene exists.
/// </summary>
public static class Levels
{
	/// <summary>
	/// The add order fixes the build indices that a numeric load uses: menu is 0, 01 is 1, 02 is 2
	/// and end is 3. Each builder's first argument names the scene its door leads to, so play runs
	/// in a loop from the menu through both levels and the end, then back to the menu.
	/// </summary>
	public static void Register()
	{
		Engine.scenes.Add(("menu", () => Title("01", true)));
		Engine.scenes.Add(("01", () => Level("02", true)));
		Engine.scenes.Add(("02", () => Level("end", false)));
		Engine.scenes.Add(("end", () => Title("menu", false)));
	}

	/// <summary>
	/// The parent is set before the position, so x and z are taken relative to the parent, and the
	/// height is always 0. For example, Make("Explosion", barrel.transform) sits exactly on the
	/// barrel.
	/// </summary>
	static GameObject Make(string name, Transform parent = null, string tag = "Untagged", float x = 0, float z = 0)
	{
		var g = new GameObject(name) { tag = tag };
		if (parent != null)
			g.transform.parent = parent;
		g.transform.localPosition = new Vector3(x, 0, z);
		return g;
	}

	static AudioClip[] Clips(params string[] names) => names.Select(n => new AudioClip { name = n }).ToArray();

	/// <summary>
	/// The bounds' centre is lifted by half the height so the box rests on the ground: the crate,
	/// 1.5 high, spans y 0 to 1.5. Solid gives this one mesh to both the MeshCollider and the
	/// renderer, so these bounds are also what raycasts and overlaps test.
	/// </summary>
	static Mesh Box(string name, float width, float height, float depth) => new Mesh { name = name, bounds = new Bounds(new Vector3(0, height / 2, 0), new Vector3(width, height, depth)) };

	// Menu and end: no control, one character for the camera to rest on, the buttons' door.
	static void Title(string next, bool menu)
	{
		var hero = Character("Blue", 1, new Color(0, 0, 1, 1), "male01a", 0, 0);
		var cm = MainCamera(false, hero);
		// Only the menu's camera gets a Button. Game's Continue command reads its interactable
		// flag, so in the end scene the missing component makes that command fail as "can't do
		// that here".
		if (menu)
			cm.gameObject.AddComponent<Button>();
		// Game's Start and Continue commands find this object by the name "Menu".
		var door = Make("Menu").AddComponent<Door>();
		door.sceneCam = cm.transform;
		door.scene = next;
		Canvas();
		if (menu)
			Music("menu music", false);
	}

	// Both levels share one layout; its exit door leads to next.
	static void Level(string next, bool music)
	{
		var blue = Character("Blue", 1, new Color(0, 0, 1, 1), "male01a", -2, 0);
		var green = Character("Green", 2, new Color(0, 1, 0, 1), "male01b", 0, 0);
		// Red alone gets a maxDist of 13; the others keep the default of 4.
		var red = Character("Red", 3, new Color(1, 0, 0, 1), "male01c", 2, 0, 13);
		var yellow = Character("Yellow", 1, new Color(1, 1, 0, 1), "male01d", 7, 0);
		// Yellow is left out of this list; the radio zone below holds it in objs instead.
		var cm = MainCamera(true, blue, green, red);
		cm.clickOnlyList = true;

		// The ground is centred at z 20 and measures 16 by 50, so it covers x −8 to 8 and z −5 to
		// 45. Its zero height still stops a downward ray: at y 0 both slab ends fall at the same
		// distance, and the hit test accepts near equal to far.
		var ground = Make("Ground", null, "Untagged", 0, 20).AddComponent<BoxCollider>();
		ground.size = new Vector3(16, 0, 50);
		Solid("Crate", "Prop", -4, 3, Box("crate", 1, 1.5f, 1));
		Solid("Plant", "Prop", -5, -2, Box("plant", 1, 2, 1));
		Solid("Wall", "Untagged", -3.5f, -1, Box("wall", 0.5f, 3, 2));
		// The gate, 4 wide and 0.5 deep, spans x 4 to 8 at z 18; the plate below holds it as its
		// obj.
		var gate = Solid("Gate", "Untagged", 6, 18, Box("gate", 4, 3, 0.5f));

		// A yaw of 90 faces +x and 180 faces −z, since Transform.forward here is (sin yaw, 0, cos
		// yaw) when there is no pitch.
		var turner = MakeGuard("Guard1", "male02b", -6, 10, 90);
		turner.turn = true;
		turner.turnTime = 4;
		turner.range = 4;
		MakeGuard("Guard2", "male02a", 0, 20, 180).chase = true;
		var patrol = MakeGuard("Guard3", "male02a", -6, 30, 90);
		patrol.stopWalk = true;
		patrol.turnTime = 2;
		// The two nodes mark the ends of a line across the field at z 30, and the patrol guard
		// starts on the first.
		patrol.nodes = new[] { Make("Node1", null, "Untagged", -6, 30), Make("Node2", null, "Untagged", 6, 30) };

		var barrel = Solid("Barrel", "Guard", -5, 7.5f, Box("barrel", 1, 2, 1));
		var blast = barrel.AddComponent<SphereCollider>();
		blast.radius = 3;
		// The blast sphere starts disabled, so raycasts, OverlapSphere and trigger checks all skip
		// it until something enables it. Once enabled, its radius of 3 counts in those checks as a
		// 6 by 6 by 6 box around the barrel.
		blast.enabled = false;
		var explode = barrel.AddComponent<Explode>();
		explode.control = cm;
		explode.lm = Physics.DefaultRaycastLayers;
		Make("ExplosionSmoke", Make("Explosion", barrel.transform).AddComponent<ParticleSystem>().transform).AddComponent<ParticleSystem>();

		// Only Green in a guard's clothes opens the gate.
		var plate = Zone<Door>("Plate", 6, 14, 2, 2);
		plate.sceneCam = cm.transform;
		plate.gameObject.AddComponent<MeshRenderer>().sharedMaterial = new Material { name = "plate" };
		plate.toMat = new Material { name = "plate lit" };
		// Green's CharacterMovement type is 2, the same number this string holds.
		plate.targetType = "2";
		plate.targetMat = new Material { name = "male02" };
		plate.obj = gate;
		plate.switchToScene = false;
		plate.sounds = Clips("gate open", "gate close");
		// The exit spans x −4 to 4 and z 40 to 44, inside the far end of the ground, which stops
		// at z 45.
		var exit = Zone<Door>("Exit", 0, 42, 8, 4);
		exit.sceneCam = cm.transform;
		exit.scene = next;
		exit.sounds = Clips("exit");

		var talk = Zone<SetEnabled>("Talk", 0, 6, 4, 2);
		talk.sceneCam = cm.transform;
		talk.messages = new[] { "0Guards ahead. Keep out of their sight.", "1Green can pass for one of them.", "2Red, clear the way." };
		talk.secString = 2;
		talk.sounds = Clips("voice");
		var radio = Zone<SetEnabled>("Radio", 5, 1, 2, 2);
		radio.sceneCam = cm.transform;
		// Yellow stands at x 7, just past this zone, which spans x 4 to 6.
		radio.objs = new[] { yellow };
		radio.switchPlayerIndex = 0;
		radio.messages = new[] { "2Yellow here. I'll follow you." };
		radio.secString = 1;
		radio.sounds = Clips("radio");

		Canvas();
		if (music)
			Music("level music", true);
	}

	/// <summary>
	/// The camera sits 10 up and 6 back and looks straight down at 20 pixels a unit, so on the 800
	/// by 600 screen the ground point (0, 0, 0) shows at (400, 420): (0 − 0)·20 + 400 across and (0
	/// − −6)·20 + 300 up. Game's point and click commands go through this mapping.
	/// </summary>
	static ControlManager MainCamera(bool control, params GameObject[] players)
	{
		// The "MainCamera" tag is what Camera.main looks for.
		var g = Make("Main Camera", null, "MainCamera");
		g.transform.position = new Vector3(0, 10, -6);
		g.AddComponent<Camera>();
		g.AddComponent<AudioSource>();
		var cm = g.AddComponent<ControlManager>();
		cm.control = control;
		cm.allPlayers = players.ToList();
		cm.sounds = Clips("select", "click", "fail", "shot", "death", "restart", "alert", "shift", "explosion");
		cm.skin = new GUISkin { name = "skin" };
		cm.lm = Physics.DefaultRaycastLayers;
		// Cursor and Prop are kept as prefabs; of the two, only Prop is given a renderer and its
		// own material.
		cm.cursor = Prefab("Cursor");
		cm.propObj = Prefab("Prop");
		cm.propObj.AddComponent<SkinnedMeshRenderer>().sharedMaterial = new Material { name = "prop" };
		// Marker starts inactive, so Find and the frame loop skip it until it is switched on.
		var marker = Make("Marker");
		marker.SetActive(false);
		cm.marker = marker.transform;
		g.AddComponent<SaveLoad>();
		g.AddComponent<ColorCorrectionCurves>().enabled = false;
		Make("Outline Camera", g.transform).AddComponent<Camera>().enabled = false;
		return cm;
	}

	// A prefab is an object kept out of the scene.
	static GameObject Prefab(string name)
	{
		// The constructor puts every new object among the roots. Taking it out keeps it off
		// Engine.Active(), so its scripts never run, Find never sees it and a scene load never
		// kills it, while Instantiate can still copy it.
		var g = new GameObject(name);
		Engine.roots.Remove(g.transform);
		return g;
	}

	static GameObject Character(string name, int type, Color color, string material, float x, float z, float maxDist = 4)
	{
		var g = Make(name, null, "Player", x, z);
		var cm = g.AddComponent<CharacterMovement>();
		cm.type = type;
		cm.myColor = color;
		cm.maxDist = maxDist;
		g.AddComponent<NavMeshAgent>();
		g.AddComponent<CapsuleCollider>().center = new Vector3(0, 1, 0);
		// Game's look command finds a character by its "Male01" or "Guard01" child and reads the
		// first SkinnedMeshRenderer below it, which is H_Male's because Body adds no other.
		Body(g, "Male01", material, "Walk", "Idle", "Idle2", "Shoot", "Death");
		Make("Blood", Make("Particles", g.transform).AddComponent<ParticleSystem>().transform).AddComponent<ParticleSystem>();
		return g;
	}

	static Guard MakeGuard(string name, string material, float x, float z, float yaw)
	{
		var g = Make(name, null, "Guard", x, z);
		g.transform.eulerAngles = new Vector3(0, yaw, 0);
		var guard = g.AddComponent<Guard>();
		guard.textures = new[] { new Texture { name = "timer" }, new Texture { name = "timer back" } };
		guard.lm = Physics.DefaultRaycastLayers;
		// Guards walk at 2, slower than the default speed of 3.5 that characters keep.
		g.AddComponent<NavMeshAgent>().speed = 2;
		g.AddComponent<CapsuleCollider>().center = new Vector3(0, 1, 0);
		Body(g, "Guard01", material, "Walk", "Idle", "Idle1", "Idle2", "Shoot", "Death");
		// A guard's Blood hangs straight under it, while a character's hangs under a Particles
		// object.
		Make("Blood", g.transform).AddComponent<ParticleSystem>();
		return guard;
	}

	// The model: its clips, the body H_Male, and metarig with the muzzle flash and its smoke.
	static void Body(GameObject g, string model, string material, params string[] clips)
	{
		var m = Make(model, g.transform);
		var animation = m.AddComponent<Animation>();
		// Each clip becomes a state with the default length and speed of 1, so at a time scale of
		// 1 a played clip counts as playing for one second.
		foreach (string clip in clips)
			animation.states[clip] = new AnimationState { name = clip };
		var body = Make("H_Male", m.transform).AddComponent<SkinnedMeshRenderer>();
		body.sharedMaterial = new Material { name = material };
		body.sharedMesh = new Mesh { name = "H_Male" };
		var flash = Make("Flash", Make("metarig", m.transform).transform).AddComponent<ParticleSystem>();
		Make("Smoke", flash.transform).AddComponent<ParticleSystem>();
	}

	static GameObject Solid(string name, string tag, float x, float z, Mesh mesh)
	{
		var g = Make(name, null, tag, x, z);
		g.AddComponent<MeshCollider>().sharedMesh = mesh;
		var r = g.AddComponent<SkinnedMeshRenderer>();
		r.sharedMesh = mesh;
		r.sharedMaterial = new Material { name = mesh.name };
		return g;
	}

	// A trigger zone on the "Ignore Raycast" layer, so clicks and sight pass through it.
	static T Zone<T>(string name, float x, float z, float width, float depth) where T : MonoBehaviour, new()
	{
		var g = Make(name, null, "Untagged", x, z);
		g.layer = 2;
		var c = g.AddComponent<BoxCollider>();
		c.isTrigger = true;
		// Lifted by 1 and 2 tall, the box spans y 0 to 2, so it overlaps the capsules of
		// characters standing on the ground.
		c.center = new Vector3(0, 1, 0);
		c.size = new Vector3(width, 2, depth);
		return g.AddComponent<T>();
	}

	static void Canvas()
	{
		var canvas = Make("Canvas");
		// Game's Music command finds this text by the path "Canvas/Music".
		Make("Music", canvas.transform).AddComponent<Text>().text = "♫";
		var panel = Make("Panel", canvas.transform);
		for (int i = 0; i < 3; i++)
			Make(i + "_Dialouge", panel.transform).AddComponent<Text>().gameObject.SetActive(false);
		Make("EventSystem").AddComponent<EventSystem>();
	}

	static void Music(string clip, bool dontDestroy)
	{
		var g = Make("_Music");
		var music = g.AddComponent<MusicScript>();
		music.source = g.AddComponent<AudioSource>();
		music.source.clip = new AudioClip { name = clip };
		music.dontDestroy = dontDestroy;
	}
}
