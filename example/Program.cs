using DralaVan;
using RoR2;
using System;
using UnityEngine;

// HAN-D as HAN-D Overclocked makes it: a model with one default skin and five renderers
var model = new GameObject("mdlHAND");
// The one default skin is needed because the added skin takes it as its base and comes second.
model.AddComponent<ModelSkinController>().skins = new[] { ScriptableObject.CreateInstance<SkinDef>() };
// Five renderers are needed because the added skin uses the first, second and fifth.
foreach (string part in new[] { "HAND", "Hammer", "Saw", "Hook", "Drone" })
{
	new GameObject(part).AddComponent<MeshRenderer>().gameObject.transform.SetParent(model.transform);
}
var body = new GameObject("HANDOverclockedBody");
body.AddComponent<ModelLocator>().modelTransform = model.transform;

// BepInEx loads the plug-in
new GameObject("BepInEx").AddComponent<DralaVanPlugin>();

// The game fills its body catalog and loads its strings
BodyCatalog.SetBodyPrefabs(new[] { new GameObject("CommandoBody"), body });
// Loaded after the plug-in, so the plug-in's hook can add the skin name.
var language = new Language();
language.LoadStrings();

foreach (var skin in BodyCatalog.skins[(int)BodyCatalog.FindBodyIndex(body)])
{
	// The default skin has no renderer infos, so it prints nothing.
	foreach (var info in skin.rendererInfos ?? Array.Empty<CharacterModel.RendererInfo>())
	{
		Console.WriteLine($"{language.GetLocalizedStringByToken(skin.nameToken)}: {info.renderer.name} <- {info.defaultMaterial.name} ({info.defaultMaterial.shader.name})");
	}
}
