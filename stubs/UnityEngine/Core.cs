// Stand-in for the Unity engine, not Unity itself: the objects, components and maths types that the
// game's scripts use, in their plainest working form.
// Simpler than Unity: a rotation is held as Euler angles (no roll is ever used); a child follows its
// parent's position only, not its rotation or scale; Instantiate copies components field by field
// without remapping references; Destroy takes GameObjects.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public struct Vector3
	{
		public float x, y, z;

		public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }

		public static Vector3 zero => new Vector3(0, 0, 0);
		public static Vector3 up => new Vector3(0, 1, 0);
		/// <summary>
		/// Any index other than 0 or 1 gives z here, whereas Unity's indexer throws
		/// IndexOutOfRangeException for indices outside 0 to 2.
		/// </summary>
		public float this[int i] => i == 0 ? x : i == 1 ? y : z;
		public float magnitude => (float)Math.Sqrt(x * x + y * y + z * z);
		public Vector3 normalized => magnitude > 1e-5f ? this / magnitude : zero;

		public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
		public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
		public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
		public static Vector3 operator *(float d, Vector3 a) => a * d;
		public static Vector3 operator /(Vector3 a, float d) => new Vector3(a.x / d, a.y / d, a.z / d);

		public static float Dot(Vector3 a, Vector3 b) => a.x * b.x + a.y * b.y + a.z * b.z;
		public static float Distance(Vector3 a, Vector3 b) => (a - b).magnitude;
		public static Vector3 Lerp(Vector3 a, Vector3 b, float t) => a + (b - a) * Math.Clamp(t, 0, 1);

		public static float Angle(Vector3 from, Vector3 to)
		{
			float d = from.magnitude * to.magnitude;
			return d < 1e-15f ? 0 : (float)Math.Acos(Math.Clamp(Dot(from, to) / d, -1, 1)) * Mathf.Rad2Deg;
		}

		// Turns current toward target by at most maxRadiansDelta; its length moves by at most maxMagnitudeDelta.
		public static Vector3 RotateTowards(Vector3 current, Vector3 target, float maxRadiansDelta, float maxMagnitudeDelta)
		{
			float length = current.magnitude + Math.Clamp(target.magnitude - current.magnitude, -maxMagnitudeDelta, maxMagnitudeDelta);
			float angle = Angle(current, target) * Mathf.Deg2Rad;
			Vector3 from = current.normalized, to = target.normalized;
			if (angle <= maxRadiansDelta)
				return to * length;
			Vector3 side = (to - from * Dot(from, to)).normalized;
			return (from * (float)Math.Cos(maxRadiansDelta) + side * (float)Math.Sin(maxRadiansDelta)) * length;
		}

		public override string ToString() => $"({x:F1}, {y:F1}, {z:F1})";
	}

	public struct Quaternion
	{
		public Vector3 eulerAngles;

		public static Quaternion identity => new Quaternion();
		public static Quaternion Euler(Vector3 euler) => new Quaternion { eulerAngles = euler };

		public static Quaternion LookRotation(Vector3 forward)
		{
			float length = forward.magnitude;
			if (length < 1e-5f)
				return identity;
			return Euler(new Vector3((float)-Math.Asin(forward.y / length) * Mathf.Rad2Deg, (float)Math.Atan2(forward.x, forward.z) * Mathf.Rad2Deg, 0));
		}
	}

	public struct Color
	{
		public float r, g, b, a;

		public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }

		public static Color white => new Color(1, 1, 1, 1);
		public static Color black => new Color(0, 0, 0, 1);
		public static Color operator +(Color x, Color y) => new Color(x.r + y.r, x.g + y.g, x.b + y.b, x.a + y.a);
		public static Color operator /(Color c, float d) => new Color(c.r / d, c.g / d, c.b / d, c.a / d);
		public override string ToString() => $"RGBA({r:F3}, {g:F3}, {b:F3}, {a:F3})";
	}

	public struct Rect
	{
		public float x, y, width, height;

		public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
	}

	public struct Bounds
	{
		public Vector3 center, size;

		public Bounds(Vector3 center, Vector3 size) { this.center = center; this.size = size; }
	}

	public static class Mathf
	{
		public const float Deg2Rad = (float)(Math.PI / 180), Rad2Deg = (float)(180 / Math.PI);

		public static float Round(float f) => (float)Math.Round(f);
		public static float Repeat(float t, float length) => t - (float)Math.Floor(t / length) * length;
	}

	public static class Random
	{
		static System.Random generator = new System.Random();

		public static int Range(int min, int max) => max <= min ? min : generator.Next(min, max);
	}

	public class Object
	{
		public virtual string name { get; set; }
		internal virtual bool alive => true;

		// As in Unity, a destroyed object compares equal to null.
		static bool Gone(Object o) => (object)o == null || !o.alive;
		public static bool operator ==(Object a, Object b) => Gone(a) || Gone(b) ? Gone(a) && Gone(b) : ReferenceEquals(a, b);
		public static bool operator !=(Object a, Object b) => !(a == b);
		public override bool Equals(object other) => other is Object o && this == o;
		public override int GetHashCode() => base.GetHashCode();
		public override string ToString() => name + " (" + GetType().FullName + ")";

		/// <summary>
		/// The original must be a GameObject here, and any other Object, such as a component, fails
		/// the cast, whereas Unity's Instantiate also clones a component together with its object.
		/// </summary>
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
		{
			GameObject copy = Copy(((GameObject)original).transform, null);
			copy.transform.position = position;
			copy.transform.rotation = rotation;
			Engine.Awaken();
			return copy;
		}

		static GameObject Copy(Transform from, Transform parent)
		{
			var copy = new GameObject(from.name + (parent == null ? "(Clone)" : "")) { tag = from.gameObject.tag, layer = from.gameObject.layer };
			copy.active = from.gameObject.activeSelf;
			foreach (Component c in from.gameObject.components)
			{
				var k = (Component)c.MemberwiseClone();
				k.gameObject = copy;
				if (k is MonoBehaviour b)
					b.awoken = b.started = false;
				copy.components.Add(k);
			}
			if (parent != null)
				copy.transform.parent = parent;
			copy.transform.localPosition = from.localPosition;
			copy.transform.eulerAngles = from.eulerAngles;
			foreach (Transform child in from.children)
				Copy(child, copy.transform);
			return copy;
		}

		public static void Destroy(Object obj)
		{
			if (obj != null)
				Engine.doomed.Add((GameObject)obj);
		}

		/// <summary>
		/// Only a GameObject is accepted here, and a component fails the cast; Unity also takes a
		/// component and keeps its whole object.
		/// </summary>
		public static void DontDestroyOnLoad(Object target) => Engine.kept.Add((GameObject)target);

		public static T FindObjectOfType<T>() => Engine.Active().SelectMany(g => g.components).OfType<T>().FirstOrDefault();
	}

	public sealed class GameObject : Object
	{
		public Transform transform;
		public string tag = "Untagged";
		public int layer;
		public List<Component> components = new List<Component>();
		internal bool active = true, dead;

		public GameObject(string name)
		{
			this.name = name;
			transform = new Transform { gameObject = this };
			Engine.roots.Add(transform);
		}

		internal override bool alive => !dead;
		public GameObject gameObject => this;
		public bool activeSelf => active;
		public bool activeInHierarchy => active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

		public void SetActive(bool value)
		{
			bool was = active;
			active = value;
			if (value && !was)
				Engine.Awaken();
		}

		public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

		// The object first, then its active children, depth first.
		public T GetComponentInChildren<T>()
		{
			T found = GetComponent<T>();
			if (found != null)
				return found;
			foreach (Transform child in transform.children)
				if (child.gameObject.activeSelf && (found = child.gameObject.GetComponentInChildren<T>()) != null)
					return found;
			return default;
		}

		// Public array fields start empty, as Unity's serializer leaves them.
		public T AddComponent<T>() where T : Component, new()
		{
			var c = new T { gameObject = this };
			foreach (var f in typeof(T).GetFields())
				if (f.FieldType.IsArray && f.GetValue(c) == null)
					f.SetValue(c, Array.CreateInstance(f.FieldType.GetElementType(), 0));
			components.Add(c);
			// While a scene is being built, Awake is put off until the build ends, whereas Unity
			// runs a new component's Awake within AddComponent itself.
			Engine.Awaken();
			return c;
		}

		// A name, or a path "a/b/c" matched from its end; active objects only.
		public static GameObject Find(string name) => Engine.Active().FirstOrDefault(g => ("/" + Engine.Path(g.transform)).EndsWith("/" + name));
		public static GameObject FindGameObjectWithTag(string tag) => FindGameObjectsWithTag(tag).FirstOrDefault();
		public static GameObject[] FindGameObjectsWithTag(string tag) => Engine.Active().Where(g => g.tag == tag).ToArray();
	}

	public class Component : Object
	{
		public GameObject gameObject;

		internal override bool alive => gameObject.alive;
		public override string name { get => gameObject.name; set => gameObject.name = value; }
		public Transform transform => gameObject.transform;
		public string tag { get => gameObject.tag; set => gameObject.tag = value; }
		public T GetComponent<T>() => gameObject.GetComponent<T>();
		public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>();
	}

	public class Transform : Component
	{
		public List<Transform> children = new List<Transform>();
		public Vector3 localPosition;
		Transform parentTransform;
		Vector3 euler;

		public Vector3 position
		{
			get => parent == null ? localPosition : parent.position + localPosition;
			set => localPosition = parent == null ? value : value - parent.position;
		}

		public Vector3 eulerAngles
		{
			get => new Vector3(Mathf.Repeat(euler.x, 360), Mathf.Repeat(euler.y, 360), Mathf.Repeat(euler.z, 360));
			set => euler = value;
		}

		public Quaternion rotation { get => Quaternion.Euler(eulerAngles); set => euler = value.eulerAngles; }

		public Vector3 forward
		{
			get
			{
				float pitch = euler.x * Mathf.Deg2Rad, yaw = euler.y * Mathf.Deg2Rad;
				return new Vector3((float)(Math.Sin(yaw) * Math.Cos(pitch)), (float)-Math.Sin(pitch), (float)(Math.Cos(yaw) * Math.Cos(pitch)));
			}
		}

		internal List<Transform> siblings => parentTransform == null ? Engine.roots : parentTransform.children;

		// Keeps the world position, as Unity's parent setter does.
		public Transform parent
		{
			get => parentTransform;
			set
			{
				Vector3 p = position;
				siblings.Remove(this);
				parentTransform = value;
				siblings.Add(this);
				position = p;
			}
		}

		// Sees inactive children too.
		public Transform Find(string path)
		{
			Transform t = this;
			foreach (string part in path.Split('/'))
				if ((t = t.children.FirstOrDefault(c => c.name == part)) == null)
					return null;
			return t;
		}

		public Transform GetChild(int index) => children[index];
	}

	public class Behaviour : Component
	{
		public bool enabled = true;
	}

	public class MonoBehaviour : Behaviour
	{
		internal bool awoken, started;

		public Coroutine StartCoroutine(IEnumerator routine)
		{
			var c = new Coroutine { owner = this, routine = routine, frame = Engine.frame };
			if (c.Next())
				Engine.routines.Add(c);
			return c;
		}

		/// <summary>
		/// A null message throws here on ToString, whereas Unity's print logs it as "Null".
		/// </summary>
		public static void print(object message) => Engine.Print(message.ToString());
	}

	public class Coroutine
	{
		internal MonoBehaviour owner;
		internal IEnumerator routine;
		internal float wait;
		internal int frame;

		// Runs the routine up to its next yield; false once it has ended or thrown.
		internal bool Next()
		{
			try
			{
				if (!routine.MoveNext())
					return false;
			}
			catch (Exception e)
			{
				Engine.Error(e, owner.GetType().Name + " coroutine");
				return false;
			}
			// Anything yielded other than WaitForSeconds, a nested Coroutine included, resumes on
			// the next frame here, whereas Unity waits for a yielded Coroutine to finish first.
			wait = routine.Current is WaitForSeconds w ? w.seconds : 0;
			return true;
		}
	}

	public class WaitForSeconds
	{
		internal float seconds;

		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}
}
