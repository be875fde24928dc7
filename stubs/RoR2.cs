// Stand-in for Risk of Rain 2: its catalogs, language and skins.
using MonoMod.RuntimeDetour.HookGen;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Rendering;

namespace RoR2
{
	/// <summary>
	/// No named values here, unlike the game's BodyIndex, which has None for -1.
	/// </summary>
	public enum BodyIndex { }

	public class ResourceAvailability
	{
		private bool available;
		private Action onAvailable;

		public void CallWhenAvailable(Action callback)
		{
			if (available) {
				callback();
			} else {
				onAvailable += callback;
			}
		}

		public void MakeAvailable()
		{
			available = true;
			onAvailable?.Invoke();
			onAvailable = null;
		}
	}

	public static class BodyCatalog
	{
		public static readonly ResourceAvailability availability = new ResourceAvailability();
		public static SkinDef[][] skins;
		private static GameObject[] bodyPrefabs = Array.Empty<GameObject>();

		public static void SetBodyPrefabs(GameObject[] newBodyPrefabs)
		{
			bodyPrefabs = newBodyPrefabs;
			skins = bodyPrefabs.Select(body => body.GetComponent<ModelLocator>()?.modelTransform.GetComponent<ModelSkinController>()?.skins ?? Array.Empty<SkinDef>()).ToArray();
			availability.MakeAvailable();
		}

		public static GameObject FindBodyPrefab(string bodyName) => bodyPrefabs.FirstOrDefault(body => body.name == bodyName);
		public static BodyIndex FindBodyIndex(GameObject bodyPrefab) => (BodyIndex)Array.IndexOf(bodyPrefabs, bodyPrefab);
	}

	public class Language
	{
		private readonly Dictionary<string, string> strings = new Dictionary<string, string>();

		// Loads the strings anew, through its hooks
		public void LoadStrings() => HookEndpointManager.Invoke(typeof(Language).GetMethod(nameof(LoadStrings)), this, self => self.strings.Clear());

		public void SetStringByToken(string token, string localizedString) => strings[token] = localizedString;
		public string GetLocalizedStringByToken(string token) => strings.TryGetValue(token, out var localizedString) ? localizedString : token;
	}

	public class SkinDef : ScriptableObject
	{
		public Sprite icon;
		public string nameToken;
		public GameObject rootObject;
		public SkinDef[] baseSkins;
		public UnlockableDef unlockableDef;
		public GameObjectActivation[] gameObjectActivations;
		public CharacterModel.RendererInfo[] rendererInfos;
		public MeshReplacement[] meshReplacements;
		public MinionSkinReplacement[] minionSkinReplacements;
		public ProjectileGhostReplacement[] projectileGhostReplacements;

		public struct GameObjectActivation { }
		public struct MeshReplacement
		{
			public Mesh mesh;
			public Renderer renderer;
		}
		public struct MinionSkinReplacement { }
		public struct ProjectileGhostReplacement { }

		/// <summary>
		/// Does nothing, unlike the game's SkinDef.Awake; CreateInstance here never calls it
		/// anyway.
		/// </summary>
		private void Awake()
		{ }
	}

	public class ModelLocator : MonoBehaviour
	{
		public Transform modelTransform;
	}

	public class ModelSkinController : MonoBehaviour
	{
		public SkinDef[] skins;
	}

	public class CharacterModel
	{
		public struct RendererInfo
		{
			public Material defaultMaterial;
			public ShadowCastingMode defaultShadowCastingMode;
			public bool ignoreOverlays;
			public Renderer renderer;
		}
	}

	public class UnlockableDef : ScriptableObject
	{
		public string cachedName;
	}
}

namespace RoR2.ContentManagement
{
	public static class ContentManager
	{
		/// <summary>
		/// A settable field here, filled by hand; the game fills its list from loaded content.
		/// </summary>
		public static UnlockableDef[] unlockableDefs = Array.Empty<UnlockableDef>();
	}
}
