/*
 * Builds each test's world: a fresh working folder with an optional BepInEx config, a reset host,
 * the plug-in component and then the game load. Holder and Spawn then create a Commando master,
 * register it with NetworkServer and spawn its body. Hit and Tick push damage and fixed updates
 * straight into those bodies. All of it rests on static game state, which is why the assembly
 * turns off parallel tests.
 */
using System;
using System.IO;
using RoR2;
using StandIn;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Networking;
using Xunit;
using Plugin = SeekingTheVoid.SeekingTheVoid;

// The tests share the game's static state, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SeekingTheVoid.Tests
{
    /// <summary>Plays the host: BepInEx starting the plug-in, and the game around it.</summary>
    internal static class Game
    {
        /// <summary>
        /// Straw-Pair-y is off by default, so tests that need it pass this config text.
        /// </summary>
        internal const string StrawPairyEnabled = "[Straw-Pair-y]\nEnabled = true\n";

        /// <summary>Starts the plug-in in a new working folder, with this config file if one is given.</summary>
        internal static string Start(string config = null)
        {
            // A new GUID folder per start keeps one test's config file from reaching the next.
            string folder = Path.Combine(Path.GetTempPath(), "SeekingTheVoid.Tests", Guid.NewGuid().ToString("N"));
            string configFolder = Path.Combine(folder, "BepInEx", "config");
            Directory.CreateDirectory(configFolder);
            if (config != null)
            {
                File.WriteAllText(Path.Combine(configFolder, Plugin.PluginGUID + ".cfg"), config);
            }
            // The returned path assumes the plug-in keeps its config under BepInEx/config in the
            // current directory, so the folder is switched before it starts.
            Directory.SetCurrentDirectory(folder);
            // The host is reset before the plug-in is added and the game is loaded after it, so
            // the plug-in is already in place when the game loads.
            Host.Reset();
            new GameObject("BepInEx_Manager").AddComponent<Plugin>();
            Host.LoadGame();
            return Path.Combine(configFolder, Plugin.PluginGUID + ".cfg");
        }

        /// <summary>Starts the plug-in and spawns a Player-team body holding that many of the item.</summary>
        internal static CharacterBody Holder(string itemName, int stacks, bool player = true, string config = null)
        {
            Start(config);
            CharacterBody holder = Spawn(TeamIndex.Player, player);
            // An item left out by the config gives ItemIndex.None here.
            holder.inventory.GiveItem(ItemCatalog.FindItemIndex(itemName), stacks);
            return holder;
        }

        internal static CharacterBody Spawn(TeamIndex team, bool player = true, string bodyName = null)
        {
            GameObject masterObject = UnityEngine.Object.Instantiate(Addressables.LoadAssetAsync<GameObject>("RoR2/Base/Commando/CommandoMaster.prefab").WaitForCompletion());
            CharacterMaster master = masterObject.GetComponent<CharacterMaster>();
            master.teamIndex = team;
            if (bodyName != null)
            {
                // Only the body is swapped; the master stays a Commando master.
                master.bodyPrefab = BodyCatalog.FindBodyPrefab(bodyName);
            }
            if (player)
            {
                // Without this component the master counts as AI, the case the StrawPairy tests
                // use for a non-player holder.
                masterObject.AddComponent<PlayerCharacterMasterController>();
            }
            // The master goes into the network table before its body is spawned.
            NetworkServer.Spawn(masterObject);
            return master.SpawnBody(Vector3.zero, Quaternion.identity);
        }

        /// <summary>
        /// The hit lands at the victim's own position, with no inflictor unless one is given.
        /// </summary>
        internal static void Hit(CharacterBody attacker, CharacterBody victim, float damage, bool crit = false, float procCoefficient = 1f, DamageType damageType = DamageType.Generic, GameObject inflictor = null) =>
            victim.healthComponent.TakeDamage(new DamageInfo
            {
                attacker = attacker.gameObject,
                inflictor = inflictor,
                damage = damage,
                crit = crit,
                procCoefficient = procCoefficient,
                damageType = damageType,
                position = victim.transform.position,
            });

        internal static void Tick(CharacterBody body, int fixedUpdates)
        {
            for (int i = 0; i < fixedUpdates; i++)
            {
                // FixedUpdate reaches only components on the body's own GameObject, not its master
                // or other objects.
                body.gameObject.SendMessage("FixedUpdate");
            }
        }
    }
}
