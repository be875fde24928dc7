using DralaVan;
using RoR2;
using RoR2.ContentManagement;
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class DralaVanPluginTests
{
	// Fills the catalog with a body like HAN-D's and loads the plug-in
	private static (GameObject model, string log) Load(string bodyName, int rendererCount, bool skinController)
	{
		var model = new GameObject("mdlHAND");
		if (skinController) {
			model.AddComponent<ModelSkinController>().skins = new[] { ScriptableObject.CreateInstance<SkinDef>() };
		}
		for (int i = 0; i < rendererCount; i++)
		{
			new GameObject("Renderer" + i).AddComponent<MeshRenderer>().gameObject.transform.SetParent(model.transform);
		}
		var body = new GameObject(bodyName);
		body.AddComponent<ModelLocator>().modelTransform = model.transform;
		var log = new StringWriter();
		// Redirected before the plug-in is added, so its warnings and errors land in the returned
		// log.
		Console.SetOut(log);
		// Filled before the plug-in starts, so the availability is already made and any callback
		// waiting on it runs at once.
		BodyCatalog.SetBodyPrefabs(new[] { body });
		new GameObject("BepInEx").AddComponent<DralaVanPlugin>();
		return (model, log.ToString());
	}

	[Fact]
	public void AddsSkinToHAND()
	{
		var unlockable = ScriptableObject.CreateInstance<UnlockableDef>();
		unlockable.cachedName = "Dorbeto";
		// Static, so this list stays set for tests that run after this one.
		ContentManager.unlockableDefs = new[] { unlockable };
		var model = Load("HANDOverclockedBody", 5, true).model;
		var skins = model.GetComponent<ModelSkinController>().skins;
		var renderers = model.GetComponentsInChildren<Renderer>(true);
		var skin = skins.Last();

		Assert.Equal(2, skins.Length);
		Assert.Equal("HANDSkinDef", skin.name);
		Assert.Same(skins[0], skin.baseSkins.Single());
		Assert.Same(unlockable, skin.unlockableDef);
		// The model holds no renderer itself, so the renderers come in child order: with five, the
		// first, second and fifth are expected.
		Assert.Equal(new[] { renderers[0], renderers[1], renderers[4] }, skin.rendererInfos.Select(info => info.renderer));
		Assert.All(skin.rendererInfos, info => Assert.Equal("RoR2/Base/Shaders/HGStandard.shader", info.defaultMaterial.shader.name));
		Assert.Same(renderers[0], skin.meshReplacements.Single().renderer);
		Assert.NotNull(skin.meshReplacements.Single().mesh);
		// Checks for the very array the controller holds, not just equal contents.
		Assert.Same(skins, BodyCatalog.skins[0]);
	}

	[Fact]
	public void NamesSkinDorbeto()
	{
		Load("HANDOverclockedBody", 5, true);
		var language = new Language();
		// LoadStrings runs the hooks on it, so the token is set only by a hook the plug-in added.
		language.LoadStrings();

		Assert.Equal("Dorbeto", language.GetLocalizedStringByToken("GARBENEX_SKIN_HANDSKINDEF_NAME"));
	}

	[Fact]
	public void ReportsWhyNoSkinIsAdded()
	{
		Assert.Contains("\"HANDOverclockedBody\" doesn't exist", Load("CommandoBody", 5, true).log);
		Assert.Contains("doesn't have \"ModelSkinController\" component", Load("HANDOverclockedBody", 5, false).log);

		// With one renderer fewer, the failure is expected in the log and the skin list stays at
		// one.
		var (model, log) = Load("HANDOverclockedBody", 4, true);
		Assert.Contains("[Warning:DralaVan] Field causing issue: Renderer Infos", log);
		Assert.Contains("[Error  :DralaVan] System.IndexOutOfRangeException", log);
		Assert.Single(model.GetComponent<ModelSkinController>().skins);
	}
}
