/*
 * Loads this mod's embedded asset bundle, starts an asynchronous shader upgrade on it, reads the
 * config, registers two network message types, and then initializes each item whose enable flag is
 * set. CreateConfig must run before the item checks because the enable flags and CoastalCoral's
 * jump values are static fields filled only there. Before that they hold their defaults, false and
 * 0.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Reflection;

using System.Security;
using System.Security.Permissions;

using BepInEx;
using BepInEx.Configuration;

using R2API;
using R2API.Networking;

using UnityEngine;
using R2API.Utils;
using RoR2;
using ShaderSwapper;

namespace SeekingTheVoid {
    /// <summary>
    /// BepInEx loads each listed R2API module before this plugin.
    /// </summary>
    [BepInDependency("com.bepis.r2api.deployable")]
    [BepInDependency("com.bepis.r2api.networking")]
    [BepInDependency("com.bepis.r2api.language")]
    [BepInDependency("com.bepis.r2api.items")]
    [BepInPlugin(PluginGUID, PluginName, PluginVersion)]
    [BepInDependency("com.bepis.r2api.prefab")]
    [BepInDependency("com.bepis.r2api.recalculatestats")]
    [BepInDependency("com.bepis.r2api.content_management")]
    public class SeekingTheVoid : BaseUnityPlugin {
        /// <summary>
        /// BepInEx names this plugin's config file after the GUID, so changing the author or name
        /// starts a new config file.
        /// </summary>
        public const string PluginGUID = PluginAuthor + "." + PluginName;
        public const string PluginAuthor = "obtetro";
        public const string PluginName = "SeekingTheVoid";
        public const string PluginVersion = "1.0.0";

        /// <summary>
        /// Assigned once in Awake and null before then.
        /// </summary>
        public static AssetBundle SeekingTheVoidAssets;

        public static bool isCoralEnabled;
        public static bool isPairyEnabled;
        public static float gupSizeModifier;
        public static bool isToxicEnabled;
        public static bool isPennyEnabled;

        public void Awake() {
            Log.Init(Logger);

            // The resource name must match the embedded resource exactly, or no stream is found.
            using (var assetStream = Assembly.GetExecutingAssembly().GetManifestResourceStream("SeekingTheVoid.seekingthevoid_assets")) {
                SeekingTheVoidAssets = AssetBundle.LoadFromStream(assetStream);
            }
            
            // The coroutine runs over later frames, so Awake continues before the shaders are
            // upgraded.
            StartCoroutine(ShaderSwapper.ShaderSwapper.UpgradeStubbedShadersAsync(SeekingTheVoid.SeekingTheVoidAssets));
            CreateConfig();
            NetworkingAPI.RegisterMessageType<ClientBuffMessage>();
            NetworkingAPI.RegisterMessageType<SpawnShitMessage>();

            // Disabled items never have Init called, so nothing of theirs is set up.
            if (isCoralEnabled) {
                CoastalCoral.Init();
            }

            if (isPairyEnabled) {
                StrawPairy.Init();
            }

            if (isToxicEnabled) {
                ToxicodendronBrine.Init();
            }

            if (isPennyEnabled) {
                RazorPenny.Init();
            }
        }

        private void CreateConfig() {
            // Only each entry's current Value is copied, so config changes made while the game is
            // running are not seen here.
            isCoralEnabled = Config.Bind<Boolean>("Coastal Coral", "Enabled", true, "Is this item enabled?").Value;
            CoastalCoral.baseJumps = Config.Bind<Int32>("Coastal Coral", "Base Jumps", 2, "Base jump charges granted.").Value;
            CoastalCoral.stackJumps = Config.Bind<Int32>("Coastal Coral", "Jumps Per Stack", 2, "Jump charges granted per stack.").Value;
            CoastalCoral.costToJump = Config.Bind<Int32>("Coastal Coral", "Charges Spent To Jump", 2, "How many charges you need to spend to jump.").Value;

            isToxicEnabled = Config.Bind<Boolean>("Toxicodendron Brine", "Enabled", true, "Is this item enabled?").Value;

            isPennyEnabled = Config.Bind<Boolean>("Razor Penny", "Enabled", true, "Is this item enabled?").Value;

            // Unlike the other items, this one defaults to off.
            isPairyEnabled = Config.Bind<Boolean>("Straw-Pair-y", "Enabled", false, "Is this item enabled? (Disabled by default, and isnt a part of the theme of this mod. An extra item for those gup lovers out there.)").Value;
            // Read even when the item is disabled; per its description, 0.7 scales the ally Gup to
            // 70% size.
            gupSizeModifier = Config.Bind<Single>("Straw-Pair-y", "Gup Size Modifier", 0.7f, "Multiplicative size value for the ally Gup.").Value;
        }
    }
}
