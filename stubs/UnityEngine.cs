// Stand-in for the Unity engine: objects, components and asset loading.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public class Object
	{
		public string name { get; set; }
		/// <summary>
		/// Only a null test, unlike Unity, which also treats destroyed objects as false.
		/// </summary>
		public static implicit operator bool(Object obj) => obj != null;
	}

	public class Component : Object
	{
		public GameObject gameObject { get; internal set; }
		public T GetComponent<T>() => gameObject.GetComponent<T>();
	}

	public class Transform : Component
	{
		internal readonly List<Transform> children = new List<Transform>();
		/// <summary>
		/// Never leaves an old parent or records the new one, unlike Unity's SetParent.
		/// </summary>
		public void SetParent(Transform parent) => parent.children.Add(this);
	}

	public class MonoBehaviour : Component { }
	public abstract class Renderer : Component { }
	public class MeshRenderer : Renderer { }
	public class Shader : Object { }
	public class Material : Object
	{
		public Shader shader { get; set; }
	}
	public class Sprite : Object { }
	public class Mesh : Object { }

	public class ScriptableObject : Object
	{
		public static T CreateInstance<T>() where T : ScriptableObject, new() => new T();
	}

	public class GameObject : Object
	{
		private readonly List<Component> components = new List<Component>();
		public Transform transform { get; }

		public GameObject(string name)
		{
			this.name = name;
			transform = AddComponent<Transform>();
		}

		// Like the engine, calls the new behaviour's Start
		public T AddComponent<T>() where T : Component, new()
		{
			var component = new T { gameObject = this, name = name };
			components.Add(component);
			// Unity runs Start later, before the first frame; here it runs at once.
			typeof(T).GetMethod("Start", BindingFlags.NonPublic | BindingFlags.Instance)?.Invoke(component, null);
			return component;
		}

		public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

		public T[] GetComponentsInChildren<T>(bool includeInactive) => components.OfType<T>()
			.Concat(transform.children.SelectMany(child => child.gameObject.GetComponentsInChildren<T>(includeInactive))).ToArray();
	}

	// Holds the asset paths listed in the bundle
	public class AssetBundle
	{
		private readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();

		public static AssetBundle LoadFromStream(Stream stream)
		{
			var bundle = new AssetBundle();
			foreach (string path in new StreamReader(stream).ReadToEnd().Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
			{
				bundle.assets[path] = null;
			}
			return bundle;
		}

		public T LoadAsset<T>(string name) where T : Object, new()
		{
			if (!assets.TryGetValue(name, out var asset)) {
				return null;
			}
			return (T)(assets[name] = asset ?? new T { name = name });
		}
	}
}

namespace UnityEngine.Rendering
{
	public enum ShadowCastingMode { Off, On }
}

namespace UnityEngine.AddressableAssets
{
	public static class Addressables
	{
		/// <summary>
		/// Never fails: any key gives a new asset named after it.
		/// </summary>
		public static AsyncOperationHandle<T> LoadAssetAsync<T>(string key) where T : Object, new() => new AsyncOperationHandle<T> { result = new T { name = key } };
	}

	public struct AsyncOperationHandle<T>
	{
		internal T result;
		public T WaitForCompletion() => result;
	}
}
