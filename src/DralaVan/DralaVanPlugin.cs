/*
 * Adds a custom skin to one character body and gives it a display name. Start loads an embedded
 * asset bundle, hooks Language.LoadStrings to add the skin's name token, points three bundled
 * materials at the game's HGStandard shader, and queues BodyCatalogInit until the body catalog is
 * available. BodyCatalogInit builds the SkinDef from bundle assets and appends it to both the
 * model's skin controller and the catalog's skin table. Each field assignment runs through
 * TryCatchThrow, so a failure is logged together with the label of the field that caused it.
 */
using BepInEx;
using BepInEx.Logging;
using MonoMod.RuntimeDetour.HookGen;
using RoR2;
using RoR2.ContentManagement;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Rendering;

namespace DralaVan
{
	[BepInPlugin("com.GarbeNex.DralaVan", "DralaVan", "1.0.0")]
	public class DralaVanPlugin : BaseUnityPlugin
	{
		/// <summary>
		/// Shared by the shader swap and the skin builder, so it must be loaded before either of
		/// them runs.
		/// </summary>
		private static AssetBundle assetBundle;
		internal static DralaVanPlugin Instance { get; private set; }
		/// <summary>
		/// Null until Start sets Instance, so logging through it before then yields nothing.
		/// </summary>
		internal static ManualLogSource InstanceLogger => Instance?.Logger;
		private void Start()
		{
			// Set the instance as this type so its easier to access from anywhere
			Instance = this;

            // Load embedded assetbundle
            using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream($"{nameof(DralaVan)}.garbenexdralavan")) {
				assetBundle = AssetBundle.LoadFromStream(stream);
			}

			// BodyCatalog needs to wait until it is available
			BodyCatalog.availability.CallWhenAvailable(BodyCatalogInit);

			// The handler receives the original LoadStrings as its first argument and decides when
			// to call it.
			HookEndpointManager.Add(typeof(Language).GetMethod("LoadStrings"), new Action<Action<Language>, Language>(LanguageLoadStrings));

			// Runs after the bundle is loaded, because it reads materials from assetBundle.
			ReplaceShaders();
		}

		// Replaces the shader of the listed materials in the asset bundle with the game's shader
		private static void ReplaceShaders()
		{
			LoadMaterialsWithReplacedShader("RoR2/Base/Shaders/HGStandard.shader",
				"Assets/Resources/HANDMat.mat", "Assets/Resources/HammerMat.mat", "Assets/Resources/DroneMat.mat");
		}

		private static void LoadMaterialsWithReplacedShader(string shaderPath, params string[] materialPaths)
		{
			// WaitForCompletion blocks until the Addressables load finishes, so the shader is
			// ready before any material is changed.
			Shader shader = Addressables.LoadAssetAsync<Shader>(shaderPath).WaitForCompletion();
			foreach (string materialPath in materialPaths)
			{
				// The skin builder later loads these same paths from the bundle. It gets back the
				// already loaded materials, which by then use the game shader.
				Material material = assetBundle.LoadAsset<Material>(materialPath);
				material.shader = shader;
				materialsWithRoRShader.Add(material);
			}
		}

		/// <summary>
		/// Holds a reference to each material whose shader was replaced.
		/// </summary>
		private static readonly List<Material> materialsWithRoRShader = new List<Material>();

			// Adds language stuff
			private static void LanguageLoadStrings(Action<Language> orig, Language self)
		{
			// The original runs first so the token set below is added on top of the loaded
			// strings.
			orig.Invoke(self);

			self.SetStringByToken("GARBENEX_SKIN_HANDSKINDEF_NAME", "Dorbeto");
		}

		// Edit this to edit what skin is applied to what body and how.
		private static void BodyCatalogInit()
		{
			MethodInfo awake = typeof(SkinDef).GetMethod("Awake", BindingFlags.NonPublic | BindingFlags.Instance);
			// The replacement never calls orig, so SkinDef.Awake does not run for any SkinDef
			// created while the hook is active. ScriptableObject.CreateInstance at 114 would
			// otherwise call it.
			HookEndpointManager.Add(awake, new Action<Action<SkinDef>, SkinDef>(Nothing));

			// Skins each Body ("BodyName", "SkinName") that should have this skin

			AddHANDOverclockedBodyHANDSkinDefSkin();

			// The removal relies on a new delegate to the same static method comparing equal to
			// the one that was added.
			HookEndpointManager.Remove(awake, new Action<Action<SkinDef>, SkinDef>(Nothing));
		}
		private static void Nothing(Action<SkinDef> orig, SkinDef self)
		{ }

		private static void AddHANDOverclockedBodyHANDSkinDefSkin()
		{
			var bodyPrefabString = "HANDOverclockedBody";
			var skinName = "HANDSkinDef";
			try {
				var bodyPrefab = BodyCatalog.FindBodyPrefab(bodyPrefabString);

				if (!bodyPrefab) {
					InstanceLogger.LogWarning($"Failed to add \"{skinName}\" skin because \"{bodyPrefabString}\" doesn't exist");
					return;
				}

				var modelLocator = bodyPrefab.GetComponent<ModelLocator>();

				if (!modelLocator) {
					InstanceLogger.LogWarning($"Failed to add \"{skinName}\" skin to \"{bodyPrefabString}\" because it doesn't have \"{nameof(ModelLocator)}\" component");
					return;
				}

				var model = modelLocator.modelTransform.gameObject;
				var skinController = model ? model.GetComponent<ModelSkinController>() : null;

				if (!skinController) {
					InstanceLogger.LogWarning($"Failed to add \"{skinName}\" skin to \"{bodyPrefabString}\" because it doesn't have \"{nameof(ModelSkinController)}\" component");
					return;
				}

				// Passing true also collects inactive renderers, and the indices used below count
				// those too.
				var renderers = model.GetComponentsInChildren<Renderer>(true);

				var skin = ScriptableObject.CreateInstance<SkinDef>();

				TryCatchThrow("Icon", () => skin.icon = assetBundle.LoadAsset<Sprite>("Assets\\SkinMods\\DralaVan\\Icons\\HANDSkinDefIcon.png"));

				skin.name = skinName;
				skin.nameToken = "GARBENEX_SKIN_HANDSKINDEF_NAME";
				skin.rootObject = model;

				// Uses the controller's first skin as the base, so an empty skins array makes this
				// throw and is reported as "Base Skins".
				TryCatchThrow("Base Skins", () => skin.baseSkins = new SkinDef[]
				{
					skinController.skins[0]
				});
				// FirstOrDefault returns null when no unlockable is named "Dorbeto", and the skin
				// then has no unlockable.
				TryCatchThrow("Unlockable Name", () => skin.unlockableDef = ContentManager.unlockableDefs.FirstOrDefault(def => def.cachedName == "Dorbeto"));
				TryCatchThrow("Game Object Activations", () => skin.gameObjectActivations = Array.Empty<SkinDef.GameObjectActivation>());

				// Indexes renderers 0, 1 and 4, so the model needs at least five renderers. Fewer
				// raise an index error, which is reported under "Renderer Infos".
				TryCatchThrow("Renderer Infos", () => skin.rendererInfos = new CharacterModel.RendererInfo[]
				{
					new CharacterModel.RendererInfo
					{
						defaultMaterial = assetBundle.LoadAsset<Material>("Assets/Resources/HANDMat.mat"),
						defaultShadowCastingMode = ShadowCastingMode.On,
						ignoreOverlays = false,
						renderer = renderers[0]
					},
					new CharacterModel.RendererInfo
					{
						defaultMaterial = assetBundle.LoadAsset<Material>("Assets/Resources/HammerMat.mat"),
						defaultShadowCastingMode = ShadowCastingMode.On,
						ignoreOverlays = false,
						renderer = renderers[1]
					},
					new CharacterModel.RendererInfo
					{
						defaultMaterial = assetBundle.LoadAsset<Material>("Assets/Resources/DroneMat.mat"),
						defaultShadowCastingMode = ShadowCastingMode.On,
						ignoreOverlays = false,
						renderer = renderers[4]
					}
				});

				TryCatchThrow("Mesh Replacements", () => skin.meshReplacements = new SkinDef.MeshReplacement[]
				{
					new SkinDef.MeshReplacement
					{
						mesh = assetBundle.LoadAsset<Mesh>("Assets\\SkinMods\\DralaVan\\Meshes\\HAN-DMesh.mesh"),
						renderer = renderers[0]
					}
				});

				TryCatchThrow("Minion Skin Replacements", () => skin.minionSkinReplacements = Array.Empty<SkinDef.MinionSkinReplacement>());
				TryCatchThrow("Projectile Ghost Replacements", () => skin.projectileGhostReplacements = Array.Empty<SkinDef.ProjectileGhostReplacement>());

				// Array.Resize puts a copy into the ref field. With 2 existing skins, the new
				// array has length 3 and the new skin goes at index 2.
				Array.Resize(ref skinController.skins, skinController.skins.Length + 1);
				skinController.skins[skinController.skins.Length - 1] = skin;
				// The catalog entry is pointed at the new array, since it would otherwise still
				// hold the old one.
				BodyCatalog.skins[(int)BodyCatalog.FindBodyIndex(bodyPrefab)] = skinController.skins;
			} catch (FieldException ex) {
				InstanceLogger.LogWarning($"Failed to add \"{skinName}\" skin to \"{bodyPrefabString}\"");
				InstanceLogger.LogWarning($"Field causing issue: {ex.Message}");
				InstanceLogger.LogError(ex.InnerException);
			} catch (Exception ex) {
				InstanceLogger.LogWarning($"Failed to add \"{skinName}\" skin to \"{bodyPrefabString}\"");
				InstanceLogger.LogError(ex);
			}
		}

		private class FieldException : Exception
		{
			public FieldException(string message, Exception innerException) : base(message, innerException)
			{ }
		}
		/// <summary>
		/// Wraps any exception from action in a FieldException whose message is the field label. A
		/// null action does nothing.
		/// </summary>
		private static void TryCatchThrow(string message, Action action)
		{
			try {
				action?.Invoke();
			} catch (Exception ex) {
				throw new FieldException(message, ex);
			}
		}
	}
}
