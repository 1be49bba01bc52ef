// Stand-in for the R2API modules that the plug-in uses: items, language, prefabs, content,
// deployables, stats and networking. What a mod adds goes into one content pack, "R2API", that
// the game loads with its own.
using System;
using System.Collections;
using System.Collections.Generic;
using R2API.Networking;
using RoR2;
using RoR2.ContentManagement;
using UnityEngine;
using UnityEngine.Networking;

namespace R2API
{
    public class CustomItem
    {
        public CustomItem(ItemDef itemDef, ItemDisplayRuleDict itemDisplayRules)
        {
            ItemDef = itemDef;
            ItemDisplayRules = itemDisplayRules;
        }

        public ItemDef ItemDef { get; }
        public ItemDisplayRuleDict ItemDisplayRules { get; }
    }

    /// <summary>Display rules by body model name, with default rules for any other model.</summary>
    public class ItemDisplayRuleDict
    {
        private readonly Dictionary<string, ItemDisplayRule[]> rulesByModel = new Dictionary<string, ItemDisplayRule[]>();

        public ItemDisplayRuleDict(params ItemDisplayRule[] defaultRules)
        {
            DefaultRules = defaultRules ?? new ItemDisplayRule[0];
        }

        public ItemDisplayRule[] DefaultRules { get; }

        public void Add(string bodyPrefabName, params ItemDisplayRule[] rules) => rulesByModel.Add(bodyPrefabName, rules);

        internal ItemDisplayRule[] For(string modelName) => rulesByModel.TryGetValue(modelName, out ItemDisplayRule[] rules) ? rules : DefaultRules;
    }

    public static class ItemAPI
    {
        internal static readonly List<CustomItem> customItems = new List<CustomItem>();

        public static bool Add(CustomItem item)
        {
            customItems.Add(item);
            return ContentAddition.Add(ContentAddition.content.itemDefs, item.ItemDef);
        }
    }

    public static class LanguageAPI
    {
        public static void Add(string key, string value) => Language.strings[key] = value;
    }

    public static class PrefabAPI
    {
        public static GameObject InstantiateClone(GameObject g, string nameToSet, bool registerNetwork = true)
        {
            // The clone here is a live, active scene object. R2API instead parents its clones
            // under an inactive holder so that they act as prefabs and their Awake does not run.
            GameObject clone = UnityEngine.Object.Instantiate(g);
            clone.name = nameToSet;
            if (registerNetwork)
            {
                RegisterNetworkPrefab(clone);
            }
            return clone;
        }

        public static void RegisterNetworkPrefab(GameObject prefab)
        {
            if (!prefab.GetComponent<NetworkIdentity>())
            {
                prefab.AddComponent<NetworkIdentity>();
            }
            ContentAddition.Add(ContentAddition.content.networkedObjectPrefabs, prefab);
        }
    }

    public static class ContentAddition
    {
        internal static ContentPack content = new ContentPack();

        static ContentAddition()
        {
            ContentManager.collectContentPackProviders += add => add(new ContentPackProvider());
        }

        public static bool AddBuffDef(BuffDef buffDef) => Add(content.buffDefs, buffDef);
        public static bool AddBody(GameObject bodyPrefab) => Add(content.bodyPrefabs, bodyPrefab);
        public static bool AddEffect(GameObject effect) => Add(content.effectPrefabs, effect);
        public static bool AddItemRelationshipProvider(ItemRelationshipProvider itemRelationshipProvider) => Add(content.itemRelationshipProviders, itemRelationshipProvider);

        /// <summary>
        /// Content is accepted at any time here, while R2API rejects additions once the game's
        /// catalogs are built; here only a duplicate gives false.
        /// </summary>
        internal static bool Add<T>(List<T> assets, T asset)
        {
            if (assets.Contains(asset))
            {
                return false;
            }
            assets.Add(asset);
            return true;
        }

        private class ContentPackProvider : IContentPackProvider
        {
            public string identifier => "R2API";

            public IEnumerator LoadStaticContentAsync(LoadStaticContentAsyncArgs args)
            {
                yield break;
            }

            public IEnumerator GenerateContentPackAsync(GetContentPackAsyncArgs args)
            {
                args.output = content;
                yield break;
            }
        }
    }

    public static class DeployableAPI
    {
        public delegate int GetDeployableSameSlotLimit(CharacterMaster self, int deployableCountMultiplier);

        /// <summary>New slots are numbered after the game's own.</summary>
        private const int FirstSlot = 100;

        internal static readonly Dictionary<DeployableSlot, GetDeployableSameSlotLimit> slotLimits = new Dictionary<DeployableSlot, GetDeployableSameSlotLimit>();

        public static DeployableSlot RegisterDeployableSlot(GetDeployableSameSlotLimit getDeployableSameSlotLimit)
        {
            var slot = (DeployableSlot)(FirstSlot + slotLimits.Count);
            slotLimits[slot] = getDeployableSameSlotLimit;
            return slot;
        }
    }

    public static class RecalculateStatsAPI
    {
        public delegate void StatHookEventHandler(CharacterBody sender, StatHookEventArgs args);

        public static event StatHookEventHandler GetStatCoefficients;

        /// <summary>
        /// Reset exists only in this stub and drops every stat handler at once; R2API has no such
        /// call.
        /// </summary>
        internal static void Reset() => GetStatCoefficients = null;

        internal static StatHookEventArgs GetArgs(CharacterBody body)
        {
            var args = new StatHookEventArgs();
            GetStatCoefficients?.Invoke(body, args);
            return args;
        }

        public class StatHookEventArgs
        {
            /// <summary>
            /// Only critAdd exists here, and RecalculateStats reads nothing else, while R2API's
            /// arguments carry many more stat fields.
            /// </summary>
            public float critAdd;
        }
    }
}

namespace R2API.Utils
{
    /// <summary>Whether every player needs the mod; the plug-in imports the namespace and sets none.</summary>
    public enum CompatibilityLevel
    {
        NoNeedForSync,
        EveryoneMustHaveMod,
    }
}

namespace R2API.Networking
{
    [Flags]
    public enum NetworkDestination : byte
    {
        Clients = 1,
        Server = 2,
    }

    public static class NetworkingAPI
    {
        internal static readonly HashSet<Type> messageTypes = new HashSet<Type>();

        public static bool RegisterMessageType<TMessage>() where TMessage : Interfaces.INetMessage, new() => messageTypes.Add(typeof(TMessage));
    }
}

namespace R2API.Networking.Interfaces
{
    public interface ISerializableObject
    {
        void Serialize(NetworkWriter writer);
        void Deserialize(NetworkReader reader);
    }

    public interface INetMessage : ISerializableObject
    {
        void OnReceived();
    }

    public static class NetMessageExtensions
    {
        /// <summary>
        /// The message is written, read into a new instance of its type and received. The host is
        /// the server and its only client, so a message reaches it once, whatever the destination.
        /// </summary>
        public static void Send(this INetMessage message, NetworkDestination destination)
        {
            Type type = message.GetType();
            if (!NetworkingAPI.messageTypes.Contains(type))
            {
                throw new InvalidOperationException(type.Name + " is not a registered message type");
            }
            var writer = new NetworkWriter();
            message.Serialize(writer);
            var received = (INetMessage)Activator.CreateInstance(type);
            received.Deserialize(new NetworkReader(writer.ToArray()));
            received.OnReceived();
        }
    }
}
