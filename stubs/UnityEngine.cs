// Stand-in for the Unity engine (UnityEngine, UnityEngine.Networking), plain: objects, components and their hierarchy,
// with no physics, rendering, sound or networking. What Unity does by itself (Awake, OnEnable, FixedUpdate) is done
// here by GameObject and by GameLoop, which the host steps.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public class Object
	{
		bool destroyed;

		public virtual string name { get; set; }

		// False when null or destroyed.
		public static implicit operator bool(Object o) => o is object && !o.destroyed;

		/// <summary>
		/// Destruction takes effect at once: the flag is set and a component leaves its object's
		/// list now, whereas Unity waits until the end of the current frame.
		/// </summary>
		public static void Destroy(Object o)
		{
			if (!o) return;
			o.destroyed = true;
			if (o is Component component) component.gameObject.components.Remove(component);
			if (o is GameObject gameObject)
			{
				foreach (var c in gameObject.components) c.destroyed = true;
				foreach (var child in gameObject.transform.children.ToArray()) Destroy(child.gameObject);
			}
		}

		public static void DestroyImmediate(Object o) => Destroy(o);

		// Copies the hierarchy (references inside it point at the copies); the copy is active.
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent = null) where T : Object
		{
			// Only a GameObject can be copied here; a component given as the original fails the
			// cast, whereas Unity copies it with its object. The rotation is ignored, and the name
			// gets no (Clone) suffix.
			var copy = ((GameObject)(Object)original).Copy();
			copy.transform.parent = parent;
			copy.transform.position = position;
			// Unity keeps the original's active state on the copy. Here the copy is always
			// activated, so an inactive prefab gives an active instance.
			copy.Activate();
			return (T)(Object)copy;
		}
	}

	// Marks a private field that Unity copies with its object.
	public sealed class SerializeField : Attribute { }

	public class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		internal bool active = true;

		public GameObject(string name)
		{
			this.name = name;
			transform = new Transform { gameObject = this };
		}

		public Transform transform { get; }

		bool activeInHierarchy => active && (!transform.parent || transform.parent.gameObject.activeInHierarchy);

		public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

		public Component AddComponent(Type type)
		{
			var component = (Component)Activator.CreateInstance(type, true);
			component.gameObject = this;
			components.Add(component);
			if (activeInHierarchy) Wake(component);
			return component;
		}

		public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

		public T GetComponentInChildren<T>() => GetComponentsInChildren<T>().FirstOrDefault();

		/// <summary>
		/// This includes inactive objects, which Unity's call leaves out unless asked to include
		/// them.
		/// </summary>
		public T[] GetComponentsInChildren<T>() =>
			components.OfType<T>().Concat(transform.children.SelectMany(c => c.gameObject.GetComponentsInChildren<T>())).ToArray();

		// An inactive copy: nothing on it runs until it is activated.
		internal GameObject Copy()
		{
			var map = new Dictionary<Object, Object>();
			var copy = CopyTree(map);
			copy.active = false;
			foreach (var pair in map)
				if (pair.Key is Component from && !(from is Transform))
					for (var type = from.GetType(); type != typeof(Component); type = type.BaseType)
						foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
							if (field.IsPublic || field.IsDefined(typeof(SerializeField)))
							{
								var value = field.GetValue(from);
								// Arrays, lists and other reference values that are not Unity
								// objects go over as the same instance, so the original and the
								// copy share them. Unity gives the copy its own.
								field.SetValue(pair.Value, value is Object o && map.TryGetValue(o, out var inCopy) ? inCopy : value);
							}
			return copy;
		}

		GameObject CopyTree(Dictionary<Object, Object> map)
		{
			var copy = new GameObject(name) { active = active };
			map[this] = copy;
			map[transform] = copy.transform;
			copy.transform.localPosition = transform.localPosition;
			copy.transform.localScale = transform.localScale;
			foreach (var component in components)
			{
				var c = (Component)Activator.CreateInstance(component.GetType(), true);
				c.gameObject = copy;
				copy.components.Add(c);
				map[component] = c;
			}
			foreach (var child in transform.children) child.gameObject.CopyTree(map).transform.parent = copy.transform;
			return copy;
		}

		internal void Activate()
		{
			active = true;
			if (activeInHierarchy) Wake();
		}

		void Wake()
		{
			foreach (var component in components.ToArray()) Wake(component);
			foreach (var child in transform.children.ToArray())
				if (child.gameObject.active) child.gameObject.Wake();
		}

		static void Wake(Component component)
		{
			if (!(component is MonoBehaviour behaviour)) return;
			// Start is never sent here, though Unity calls it before a behaviour's first update.
			behaviour.Send("Awake");
			behaviour.Send("OnEnable");
			GameLoop.live.Add(behaviour);
		}
	}

	public class Component : Object
	{
		public GameObject gameObject { get; internal set; }

		public Transform transform => gameObject.transform;

		public override string name { get => gameObject.name; set => gameObject.name = value; }

		public T GetComponent<T>() => gameObject.GetComponent<T>();

		public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>();
	}

	public class MonoBehaviour : Component
	{
		internal void Send(string message) =>
			GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null)?.Invoke(this, null);

		// Runs the routine through; with no frames here, each yield goes on at once.
		public void StartCoroutine(IEnumerator routine)
		{
			// A yielded IEnumerator is not run as a nested routine, as Unity would run it, and no
			// Coroutine is returned.
			while (routine.MoveNext()) { }
		}
	}

	// Not Unity's: the loop Unity runs by itself, stepped here by the host: one call, one fixed step for every live behaviour.
	public static class GameLoop
	{
		internal static readonly List<MonoBehaviour> live = new List<MonoBehaviour>();

		public static void FixedUpdate()
		{
			foreach (var behaviour in live.ToArray())
				if (behaviour) behaviour.Send("FixedUpdate");
		}
	}

	// Positions add up along the hierarchy; there is no rotation, and scale does not reach the children.
	public class Transform : Component
	{
		internal readonly List<Transform> children = new List<Transform>();
		Transform parentTransform;
		public Vector3 localPosition;
		public Vector3 localScale = Vector3.one;

		public Transform parent
		{
			get => parentTransform;
			set
			{
				// The local position stays as it was, so the world position changes with the new
				// parent. Unity keeps the world position instead.
				parentTransform?.children.Remove(this);
				parentTransform = value;
				value?.children.Add(this);
			}
		}

		public Vector3 position
		{
			get => parent ? parent.position + localPosition : localPosition;
			set => localPosition = parent ? value - parent.position : value;
		}

		public Transform GetChild(int index) => children[index];

		public void Translate(Vector3 translation) => localPosition += translation;
	}

	public class ScriptableObject : Object
	{
		public static T CreateInstance<T>() where T : ScriptableObject, new() => new T();
	}

	public struct Vector2
	{
		public float x, y;

		public Vector2(float x, float y) => (this.x, this.y) = (x, y);
	}

	public struct Vector3
	{
		public float x, y, z;

		public Vector3(float x, float y, float z) => (this.x, this.y, this.z) = (x, y, z);

		public static Vector3 zero => default;
		public static Vector3 one => new Vector3(1f, 1f, 1f);
		public static Vector3 up => new Vector3(0f, 1f, 0f);
		public static Vector3 forward => new Vector3(0f, 0f, 1f);

		public float magnitude => (float)Math.Sqrt(x * x + y * y + z * z);
		public Vector3 normalized => magnitude > 1E-05f ? this / magnitude : zero;

		public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
		public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
		public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
		public static Vector3 operator *(float d, Vector3 a) => a * d;
		public static Vector3 operator /(Vector3 a, float d) => new Vector3(a.x / d, a.y / d, a.z / d);

		public static Vector3 Cross(Vector3 a, Vector3 b) => new Vector3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);

		public override string ToString() => FormattableString.Invariant($"({x:0.0}, {y:0.0}, {z:0.0})");
	}

	public struct Quaternion
	{
		public float x, y, z, w;

		public Quaternion(float x, float y, float z, float w) => (this.x, this.y, this.z, this.w) = (x, y, z, w);

		public static Quaternion identity => new Quaternion(0f, 0f, 0f, 1f);

		public static Quaternion AngleAxis(float angle, Vector3 axis)
		{
			var a = axis.normalized;
			double half = angle * Math.PI / 360.0;
			float s = (float)Math.Sin(half);
			return new Quaternion(a.x * s, a.y * s, a.z * s, (float)Math.Cos(half));
		}

		// Turns forward (0, 0, 1) to the direction given, keeping up above it.
		public static Quaternion LookRotation(Vector3 forward)
		{
			var f = forward.normalized;
			return AngleAxis((float)(Math.Atan2(f.x, f.z) * 180.0 / Math.PI), Vector3.up)
				* AngleAxis((float)(-Math.Asin(f.y) * 180.0 / Math.PI), new Vector3(1f, 0f, 0f));
		}

		public static Quaternion operator *(Quaternion a, Quaternion b) => new Quaternion(
			a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
			a.w * b.y - a.x * b.z + a.y * b.w + a.z * b.x,
			a.w * b.z + a.x * b.y - a.y * b.x + a.z * b.w,
			a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);

		public static Vector3 operator *(Quaternion q, Vector3 v)
		{
			var u = new Vector3(q.x, q.y, q.z);
			var t = 2f * Vector3.Cross(u, v);
			return v + q.w * t + Vector3.Cross(u, t);
		}
	}

	public struct Color
	{
		public float r, g, b, a;

		public Color(float r, float g, float b, float a = 1f) => (this.r, this.g, this.b, this.a) = (r, g, b, a);
	}

	public struct Rect
	{
		public Rect(float x, float y, float width, float height) { }
	}

	public struct Ray
	{
		public Vector3 origin, direction;

		public Ray(Vector3 origin, Vector3 direction) => (this.origin, this.direction) = (origin, direction.normalized);

		public Vector3 GetPoint(float distance) => origin + direction * distance;
	}

	public struct RaycastHit
	{
		public Vector3 point;
	}

	public static class Physics
	{
		// The stand-in world is flat ground at height 0, and nothing else.
		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
		{
			float distance = -ray.origin.y / ray.direction.y;
			hitInfo = new RaycastHit { point = ray.GetPoint(distance) };
			return distance >= 0f && distance <= maxDistance;
		}
	}

	public static class Time
	{
		public static float fixedDeltaTime = 0.02f;
	}

	public static class Debug
	{
		public static void Log(object message) => Console.WriteLine(message);
	}

	// The game's resources: RoR2's prefabs, as the plug-in names them.
	public static class Resources
	{
		public static T Load<T>(string path) where T : Object => RoR2.GamePrefabs.Load(path) as T;
	}

	public class AnimationCurve { }

	public class Texture : Object { }

	// Nothing draws here: a texture keeps its size, and its pixels only as colours set.
	public class Texture2D : Texture
	{
		Color[] pixels;

		public Texture2D(int width, int height) => (this.width, this.height) = (width, height);

		public int width { get; }
		public int height { get; }

		public void SetPixels(Color[] colors) => pixels = colors;

		/// <summary>
		/// The data is dropped, whereas Unity fills the texture from it.
		/// </summary>
		public void LoadRawTextureData(byte[] data) { }
	}

	public class Sprite : Object
	{
		public Texture2D texture { get; private set; }

		/// <summary>
		/// The rect and the pivot are ignored.
		/// </summary>
		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { texture = texture };
	}

	// The stand-in's bundle is a text file naming one sprite a line; each is a blank 256 by 256 sprite.
	public class AssetBundle : Object
	{
		readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();

		public static AssetBundle LoadFromStream(Stream stream)
		{
			var bundle = new AssetBundle();
			using (var reader = new StreamReader(stream))
				for (string line; (line = reader.ReadLine()) != null;)
					if (line.Trim().Length > 0)
					{
						var sprite = Sprite.Create(new Texture2D(256, 256), new Rect(0f, 0f, 256f, 256f), new Vector2(0.5f, 0.5f));
						sprite.name = line.Trim();
						bundle.assets[sprite.name] = sprite;
					}
			return bundle;
		}

		public T LoadAsset<T>(string name) where T : Object => assets.TryGetValue(name, out var asset) ? asset as T : null;
	}

	// Keeps the state played on each layer and the floats set; nothing is animated.
	public class Animator : Component
	{
		[SerializeField] internal string[] layers = new string[0];
		[SerializeField] internal Dictionary<string, float> stateLengths = new Dictionary<string, float>();
		readonly Dictionary<int, string> playing = new Dictionary<int, string>();
		readonly Dictionary<string, float> floats = new Dictionary<string, float>();

		public int GetLayerIndex(string layerName) => Array.IndexOf(layers, layerName);

		public void SetFloat(string name, float value) => floats[name] = value;

		public float GetFloat(string name) => floats.TryGetValue(name, out var value) ? value : 0f;

		/// <summary>
		/// fixedTime is ignored here; Unity would start the state at that time.
		/// </summary>
		public void PlayInFixedTime(string stateName, int layer, float fixedTime) => playing[layer] = stateName;

		public void Update(float deltaTime) { }

		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) =>
			playing.TryGetValue(layerIndex, out var state) ? new AnimatorStateInfo(state, stateLengths[state]) : default;
	}

	public struct AnimatorStateInfo
	{
		readonly string state;

		internal AnimatorStateInfo(string state, float length) => (this.state, this.length) = (state, length);

		public float length { get; }

		/// <summary>
		/// Only the bare state name matches, whereas Unity also accepts the layer-qualified path.
		/// </summary>
		public bool IsName(string name) => state == name;
	}

	public class ParticleSystem : Component
	{
		[SerializeField] Color startColor;

		public MainModule main => new MainModule(this);

		public struct MainModule
		{
			readonly ParticleSystem system;

			internal MainModule(ParticleSystem system) => this.system = system;

			public Color startColor { set => system.startColor = value; }
		}
	}

	public class Light : Component
	{
		public Color color;
	}

	public class BoxCollider : Component { }

	public class CapsuleCollider : Component
	{
		public float radius, height;
	}

	public class SkinnedMeshRenderer : Component { }
}

namespace UnityEngine.Networking
{
	// No networking: this machine has authority over every object, unless a test says another machine has it.
	public class NetworkIdentity : Component { public bool hasAuthority = true; }
}

// Namespaces the plug-in names in `using` and nothing else: a namespace reaches another assembly only through a type.
namespace UnityEngine.Rendering { internal static class Namespace { } }
namespace UnityEngine.Rendering.PostProcessing { internal static class Namespace { } }
namespace UnityEngine.SceneManagement { internal static class Namespace { } }
namespace Unity { internal static class Namespace { } }
