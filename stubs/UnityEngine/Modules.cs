// Stand-in for the Unity engine, not Unity itself: physics, camera, rendering, audio, animation,
// navigation, input, GUI, settings and scenes, as far as the game's scripts use them.
// Simpler than Unity: colliders are tested by their axis-aligned bounds; the camera looks straight
// down with a fixed scale; a NavMeshAgent walks a straight line on the plane it stands on, with no
// acceleration, turning toward where it walks at angularSpeed; nothing is drawn or played: renderers keep their state and sounds, music
// and particles are printed; assets (clips, meshes, textures, shaders, the skin) carry only a name.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
	public static class Time
	{
		public static float deltaTime;
		public static float timeScale = 1;
	}

	public static class Screen
	{
		public static int width = 800, height = 600;
	}

	// Axes and buttons are set by the start, as a player's devices would.
	public static class Input
	{
		public static Dictionary<string, float> axes = new Dictionary<string, float>();
		public static bool[] buttons = new bool[3];
		internal static bool[] last = new bool[3];
		public static Vector3 mousePosition;

		/// <summary>
		/// An axis that was never set reads 0 here, whereas Unity throws ArgumentException for an
		/// axis not defined in its input settings.
		/// </summary>
		public static float GetAxisRaw(string axisName) => axes.GetValueOrDefault(axisName);
		public static bool GetMouseButton(int button) => buttons[button];
		public static bool GetMouseButtonDown(int button) => buttons[button] && !last[button];
	}

	public class Camera : Behaviour
	{
		public static float pixelsPerUnit = 20;

		public static Camera main => Engine.Active().Where(g => g.tag == "MainCamera").Select(g => g.GetComponent<Camera>()).FirstOrDefault(c => c != null && c.enabled);

		public Ray ScreenPointToRay(Vector3 pos) => new Ray(transform.position + new Vector3((pos.x - Screen.width / 2f) / pixelsPerUnit, 0, (pos.y - Screen.height / 2f) / pixelsPerUnit), new Vector3(0, -1, 0));

		public Vector3 WorldToScreenPoint(Vector3 pos)
		{
			Vector3 c = transform.position;
			return new Vector3((pos.x - c.x) * pixelsPerUnit + Screen.width / 2f, (pos.z - c.z) * pixelsPerUnit + Screen.height / 2f, c.y - pos.y);
		}

		public Vector3 ScreenToViewportPoint(Vector3 pos) => new Vector3(pos.x / Screen.width, pos.y / Screen.height, pos.z);

		/// <summary>
		/// Does nothing here, whereas Unity renders this camera's view with the given shader in
		/// place of each object's own.
		/// </summary>
		public void SetReplacementShader(Shader shader, string replacementTag) { }
	}

	public struct Ray
	{
		public Vector3 origin, direction;

		public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction.normalized; }
	}

	public struct RaycastHit
	{
		public Collider collider;
		public Vector3 point;
		public float distance;
		public Transform transform => collider.transform;
	}

	public struct LayerMask
	{
		public int value;

		public static implicit operator int(LayerMask mask) => mask.value;
		public static implicit operator LayerMask(int value) => new LayerMask { value = value };
	}

	public static class Physics
	{
		// Every layer but 2, "Ignore Raycast".
		public const int DefaultRaycastLayers = ~4;

		static IEnumerable<Collider> Colliders(int layerMask) => Engine.Active().Where(g => (layerMask & (1 << g.layer)) != 0).SelectMany(g => g.components).OfType<Collider>().Where(c => c.enabled);

		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
		{
			hitInfo = default;
			Vector3 d = direction.normalized;
			foreach (Collider c in Colliders(layerMask))
				if (c.Hit(origin, d, out float t) && t <= maxDistance && (hitInfo.collider == null || t < hitInfo.distance))
					hitInfo = new RaycastHit { collider = c, point = origin + d * t, distance = t };
			return hitInfo.collider != null;
		}

		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers) => Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, layerMask);

		public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = DefaultRaycastLayers) => Colliders(layerMask).Where(c => c.Distance(position) <= radius).ToArray();
	}

	public abstract class Collider : Behaviour
	{
		public bool isTrigger;

		protected abstract Bounds local { get; }
		Vector3 min => transform.position + local.center - local.size / 2;
		Vector3 max => transform.position + local.center + local.size / 2;

		internal bool Overlaps(Collider o) => Enumerable.Range(0, 3).All(i => min[i] <= o.max[i] && o.min[i] <= max[i]);

		internal float Distance(Vector3 p) => Vector3.Distance(p, new Vector3(Math.Clamp(p.x, min.x, max.x), Math.Clamp(p.y, min.y, max.y), Math.Clamp(p.z, min.z, max.z)));

		// Slab test; a ray that starts inside does not hit.
		internal bool Hit(Vector3 origin, Vector3 direction, out float distance)
		{
			float near = float.NegativeInfinity, far = float.PositiveInfinity;
			distance = 0;
			for (int i = 0; i < 3; i++)
			{
				if (Math.Abs(direction[i]) < 1e-9f)
				{
					if (origin[i] < min[i] || origin[i] > max[i])
						return false;
					continue;
				}
				float a = (min[i] - origin[i]) / direction[i], b = (max[i] - origin[i]) / direction[i];
				near = Math.Max(near, Math.Min(a, b));
				far = Math.Min(far, Math.Max(a, b));
			}
			distance = near;
			return near <= far && near > 0;
		}
	}

	public class BoxCollider : Collider
	{
		public Vector3 center, size = new Vector3(1, 1, 1);
		protected override Bounds local => new Bounds(center, size);
	}

	public class SphereCollider : Collider
	{
		public Vector3 center;
		public float radius = 0.5f;
		protected override Bounds local => new Bounds(center, new Vector3(2, 2, 2) * radius);
	}

	public class CapsuleCollider : Collider
	{
		public Vector3 center;
		public float radius = 0.5f, height = 2;
		protected override Bounds local => new Bounds(center, new Vector3(2 * radius, Math.Max(height, 2 * radius), 2 * radius));
	}

	public class MeshCollider : Collider
	{
		public Mesh sharedMesh;
		protected override Bounds local => sharedMesh.bounds;
	}

	public class Mesh : Object
	{
		public Bounds bounds;
	}

	public class Shader : Object { }

	public class Texture : Object { }

	public class AudioClip : Object { }

	public class Material : Object
	{
		Dictionary<string, Color> colors = new Dictionary<string, Color>();

		public Material() { }
		public Material(Material source) { name = source.name; colors = new Dictionary<string, Color>(source.colors); }

		public void SetColor(string name, Color value) => colors[name] = value;
		public Color GetColor(string name) => colors.GetValueOrDefault(name);
	}

	public class Renderer : Behaviour
	{
		Material shared;
		bool own;

		public Material sharedMaterial { get => shared; set { shared = value; own = false; } }

		// The first use gives this renderer its own copy.
		public Material material
		{
			get
			{
				if (!own && shared != null)
				{
					shared = new Material(shared) { name = shared.name + " (Instance)" };
					own = true;
				}
				return shared;
			}
			set => sharedMaterial = value;
		}
	}

	public class MeshRenderer : Renderer { }

	public class SkinnedMeshRenderer : Renderer
	{
		public Mesh sharedMesh;
	}

	public class LineRenderer : Renderer
	{
		Vector3[] points = new Vector3[0];

		public int positionCount => points.Length;
		public void SetVertexCount(int count) => Array.Resize(ref points, count);
		public void SetPosition(int index, Vector3 position) => points[index] = position;
		public Vector3 GetPosition(int index) => points[index];
	}

	public class ParticleSystem : Behaviour
	{
		public void Emit(int count) => Engine.Print("particles: " + Engine.Path(transform) + " x" + count);
	}

	public class AudioSource : Behaviour
	{
		public AudioClip clip;
		public float pitch = 1;

		public void PlayOneShot(AudioClip clip, float volumeScale = 1) => Engine.Print("sound: " + clip.name);

		public void Play() => Engine.Print("music: " + clip.name + " plays");
		public void Pause() => Engine.Print("music: " + clip.name + " paused");
	}

	public class AnimationState
	{
		public string name;
		public float length = 1, speed = 1;
	}

	// Named states; a clip plays for its length, at its speed.
	public class Animation : Behaviour
	{
		public Dictionary<string, AnimationState> states = new Dictionary<string, AnimationState>();
		public string playing;
		float time;

		public AnimationState this[string name] => states.GetValueOrDefault(name);

		/// <summary>
		/// Any name is accepted and true returned, whereas Unity returns false for a clip it
		/// doesn't have. Here a name missing from states instead throws NullReferenceException at
		/// the next Step or IsPlaying.
		/// </summary>
		public bool Play(string animation)
		{
			playing = animation;
			time = 0;
			return true;
		}

		public void CrossFade(string animation)
		{
			if (!IsPlaying(animation))
				Play(animation);
		}

		public bool IsPlaying(string name) => playing == name && time < this[name].length;

		internal void Step()
		{
			if (enabled && playing != null)
				time += Time.deltaTime * this[playing].speed;
		}
	}

	public class NavMeshPath
	{
		public Vector3[] corners = new Vector3[0];
	}

	public class NavMeshAgent : Behaviour
	{
		public float speed = 3.5f, angularSpeed = 120;
		Vector3 destination, moved;
		bool hasPath;

		public Vector3 pathEndPosition => hasPath ? destination : transform.position;
		public Vector3 velocity => enabled ? moved : Vector3.zero;
		public NavMeshPath path => new NavMeshPath { corners = hasPath ? new[] { transform.position, destination } : new Vector3[0] };

		public bool SetDestination(Vector3 target)
		{
			destination = new Vector3(target.x, transform.position.y, target.z);
			hasPath = true;
			return true;
		}

		// Walks toward the destination at speed, stops exactly on it and turns to face where it walks.
		internal void Step()
		{
			Vector3 to = destination - transform.position;
			float step = speed * Time.deltaTime, left = to.magnitude;
			moved = Vector3.zero;
			if (!enabled || !hasPath || step <= 0 || left <= 0)
				return;
			Vector3 move = left <= step ? to : to * (step / left);
			transform.position = left <= step ? destination : transform.position + move;
			float yaw = transform.eulerAngles.y, turn = angularSpeed * Time.deltaTime;
			transform.eulerAngles = new Vector3(0, yaw + Math.Clamp(Mathf.Repeat(Quaternion.LookRotation(to).eulerAngles.y - yaw + 180, 360) - 180, -turn, turn), 0);
			moved = move / Time.deltaTime;
		}
	}

	public enum TextAnchor { UpperLeft, MiddleCenter }

	public class GUIStyle
	{
		public TextAnchor alignment;
	}

	public class GUISkin : Object
	{
		public GUIStyle label = new GUIStyle();
	}

	// What is drawn is gathered into the frame's screen line.
	public static class GUI
	{
		public static GUISkin skin;

		public static void Label(Rect position, string text) => Engine.screen.Add(text);
		public static void DrawTexture(Rect position, Texture image) => Engine.screen.Add("[" + image.name + "]");
	}

	public enum RuntimePlatform { LinuxPlayer, WebGLPlayer }

	public static class Application
	{
		/// <summary>
		/// Always LinuxPlayer, whatever the host, whereas Unity reports the platform actually
		/// running.
		/// </summary>
		public static RuntimePlatform platform => RuntimePlatform.LinuxPlayer;

		public static void Quit()
		{
			Engine.quit = true;
			Engine.Print("quit");
		}
	}

	public static class QualitySettings
	{
		/// <summary>
		/// Only prints the index and changes nothing, whereas Unity switches the quality level.
		/// </summary>
		public static void SetQualityLevel(int index, bool applyExpensiveChanges) => Engine.Print("quality: " + index);
	}

	// The asked resource is missing art: a blank placeholder of that name.
	public static class Resources
	{
		/// <summary>
		/// Never null here and always a Shader, whatever the path or the type wanted, whereas Unity
		/// returns null when nothing is at the path.
		/// </summary>
		public static Object Load(string path) => new Shader { name = path };
	}

	// Kept in a file that Save writes and the next run reads.
	public static class PlayerPrefs
	{
		public static string path = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.Create), "unity3d", "prefs");
		internal static Dictionary<string, string> values;

		static Dictionary<string, string> prefs => values ??= File.Exists(path) ? File.ReadAllLines(path).Select(l => l.Split('\t', 2)).ToDictionary(p => p[0], p => p[1]) : new Dictionary<string, string>();

		public static void SetString(string key, string value) => prefs[key] = value;
		public static string GetString(string key) => prefs.GetValueOrDefault(key, "");
		public static bool HasKey(string key) => prefs.ContainsKey(key);
		public static void DeleteKey(string key) => prefs.Remove(key);

		/// <summary>
		/// Nothing else writes the file, and Application.Quit here doesn't either, whereas Unity
		/// also writes preferences when the application quits.
		/// </summary>
		public static void Save()
		{
			Directory.CreateDirectory(System.IO.Path.GetDirectoryName(path));
			File.WriteAllLines(path, prefs.Select(p => p.Key + "\t" + p.Value));
		}
	}
}

namespace UnityEngine.SceneManagement
{
	public struct Scene
	{
		public string name { get; set; }
		public int buildIndex { get; set; }
	}

	// A load takes effect at the end of the frame; loads asked in one frame happen in turn.
	public static class SceneManager
	{
		public static Scene GetActiveScene() => Engine.active;
		public static void LoadScene(string sceneName) => Engine.loads.Add(sceneName);
		public static void LoadScene(int sceneBuildIndex) => Engine.loads.Add(sceneBuildIndex);
	}
}

namespace UnityEngine.UI
{
	public class Text : Behaviour
	{
		public string text = "";
	}

	public class Button : Behaviour
	{
		public bool interactable = true;
	}
}

namespace UnityEngine.EventSystems
{
	public class EventSystem : Behaviour
	{
		/// <summary>
		/// Always false here, as if the pointer were never over UI, whereas Unity checks the
		/// pointer against the event system's UI objects.
		/// </summary>
		public bool IsPointerOverGameObject() => false;
	}
}

// A Standard Assets image effect: a behaviour that can be enabled, nothing more.
namespace UnityStandardAssets.ImageEffects
{
	public class ColorCorrectionCurves : UnityEngine.MonoBehaviour { }
}
