// The stand-in's own controls for the host, which is the example or a test, playing the part of
// BepInEx and of the game around the plug-in. The real game has no such class.
using On.EntityStates;
using R2API;
using R2API.Networking;
using RoR2;
using RoR2.ContentManagement;
using RoR2.Orbs;
using UnityEngine;
using UnityEngine.Networking;

namespace StandIn
{
    public static class Host
    {
        /// <summary>A new game: no content, hooks or characters yet, a listen server, and a run.</summary>
        public static void Reset()
        {
            Language.strings.Clear();
            GameAssets.loaded.Clear();
            ItemAPI.customItems.Clear();
            ContentAddition.content = new ContentPack();
            DeployableAPI.slotLimits.Clear();
            RecalculateStatsAPI.Reset();
            NetworkingAPI.messageTypes.Clear();
            GenericCharacterMain.Reset();
            On.EntityStates.Gup.BaseSplitDeath.Reset();
            NetworkServer.objects.Clear();
            CharacterMaster.instancesList.Clear();
            EffectManager.spawnedEffects.Clear();
            UnityEngine.Random.generator = new System.Random(0);
            Util.random = new System.Random(0);
            NetworkServer.active = true;
            new GameObject("Run").AddComponent<Run>();
            new GameObject("DirectorCore").AddComponent<DirectorCore>();
            new GameObject("OrbManager").AddComponent<OrbManager>();
        }

        /// <summary>Loads the game's content and the mods', then runs the system initializers.</summary>
        public static void LoadGame() => ContentManager.LoadContentPacks();
    }
}
