/*
 * Gives the character model from MithrixPlugin.myCharacter one default skin, held by a
 * ModelSkinController on the model root that the body's ModelLocator points to.
 * RegisterDefaultSkin adds a controller with a minimal skin that sets only a name, token and
 * generated icon. RegisterSkins first destroys any existing controller, then adds a new one whose
 * skin also carries the model's base renderer infos and its root object. Both methods register the
 * same name token, and both expect myCharacter to already have a ModelLocator with a model
 * transform.
 */
using R2API;
using RoR2;
using UnityEngine;
using KinematicCharacterController;
using System;
using RoR2.Skills;
using R2API.Utils;
using RoR2.UI;
using UnityEngine.Rendering.PostProcessing;
using UnityEngine.Rendering;
using UnityEngine.SceneManagement;
using EntityStates;
using EntityStates.Mithrix;
using UnityEngine.Networking;
using Unity;
using static RoR2.SkinDef;

namespace PlayerMithrix
{
    public static class Skins
    {
        #region Default
        public static void RegisterDefaultSkin()
        {
            #region DefaultSkin
            LanguageAPI.Add("MITHRIXBODY_DEFAULT_SKIN_NAME", "Default");
            var modelLocator = MithrixPlugin.myCharacter.GetComponentInChildren<ModelLocator>();
            // The skin controller has to sit on the model object, not on the body, so this goes
            // through the locator's modelTransform.
            var modelTransform = modelLocator.modelTransform.gameObject;

            ModelSkinController modelSkinController = modelTransform.AddComponent<ModelSkinController>();

            // The four colours feed R2API's generated skin icon; this skin sets no renderer infos
            // or root object.
            SkinDef skinDefaultSkin = LoadoutAPI.CreateNewSkinDef(new LoadoutAPI.SkinDefInfo
            {
                BaseSkins = Array.Empty<SkinDef>(),
                Icon = LoadoutAPI.CreateSkinIcon(new Color(0.5f, 1, 1), new Color(0, 0.35f, 0.53f), new Color(0.9f, 0.9f, 0.9f), new Color(0.1f, 0.01f, 0.1f)),
                Name = "MITHRIXBODY_DEFAULT_SKIN_NAME",
                NameToken = "MITHRIXBODY_DEFAULT_SKIN_NAME",
                UnlockableName = ""
            });

            // A single entry, so the default skin is index 0.
            modelSkinController.skins = new SkinDef[]
            {
                skinDefaultSkin
            };
            #endregion
        }
        #endregion

        public static void RegisterSkins()
        {
            #region DefaultSkin
            var modelLocator = MithrixPlugin.myCharacter.GetComponentInChildren<ModelLocator>();
            var modelTransform = modelLocator.modelTransform.gameObject;

            CharacterModel characterModel = modelTransform.GetComponent<CharacterModel>();

            // Object.Destroy takes effect at the end of the frame, so the old controller is still
            // present alongside the new one until then.
            if (modelTransform.GetComponent<ModelSkinController>())
            {
                UnityEngine.Object.Destroy(modelTransform.GetComponent<ModelSkinController>());
            }

            ModelSkinController modelSkinController = modelTransform.AddComponent<ModelSkinController>();
            ChildLocator childLocator = modelTransform.GetComponent<ChildLocator>();

            // Reads the CharacterModel field named mainSkinnedMeshRenderer by reflection, by field
            // name.
            SkinnedMeshRenderer mainRenderer = characterModel.GetFieldValue<SkinnedMeshRenderer>("mainSkinnedMeshRenderer");

            LanguageAPI.Add("MITHRIXBODY_DEFAULT_SKIN_NAME", "Default");

            // RendererInfos comes straight from the model's baseRendererInfos, and there are no
            // mesh replacements or object activations, so applying this skin leaves the model's
            // existing meshes and materials as built.
            SkinDef defaultSkin = LoadoutAPI.CreateNewSkinDef(new LoadoutAPI.SkinDefInfo
            {
                BaseSkins = Array.Empty<SkinDef>(),
                GameObjectActivations = Array.Empty<SkinDef.GameObjectActivation>(),
                Icon = LoadoutAPI.CreateSkinIcon(new Color(0.5f, 1, 1), new Color(0, 0.35f, 0.53f), new Color(0.9f, 0.9f, 0.9f), new Color(0.9f, 0.9f, 0.9f)),
                MeshReplacements = new SkinDef.MeshReplacement[0],
                Name = "MITHRIXBODY_DEFAULT_SKIN_NAME",
                NameToken = "MITHRIXBODY_DEFAULT_SKIN_NAME",
                RendererInfos = characterModel.baseRendererInfos,
                RootObject = modelTransform,
                UnlockableName = ""
            });  

            // Replaces the skins array on the new controller with this one skin at index 0.
            modelSkinController.skins = new SkinDef[]
            {
                defaultSkin
            };
            #endregion
        }
    }
}
