// Stand-in for the game's content: definitions, the content manager that loads the content packs,
// the catalogs that number what they hold, the [SystemInitializer] start-up, the language table
// and the item behaviours that follow a body's inventory.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using RoR2.ContentManagement;
using UnityEngine;
using UnityEngine.Networking;

namespace RoR2
{
    public enum ItemIndex
    {
        None = -1,
    }

    public enum BuffIndex
    {
        None = -1,
    }

    public enum BodyIndex
    {
        None = -1,
    }

    public enum ItemTier
    {
        Tier1,
        Tier2,
        Tier3,
        Lunar,
        Boss,
        NoTier,
        VoidTier1,
        VoidTier2,
        VoidTier3,
        VoidBoss,
    }

    public class ItemDef : ScriptableObject
    {
        public ItemIndex itemIndex = ItemIndex.None;
        public string nameToken, pickupToken, descriptionToken, loreToken;
        public ItemTier deprecatedTier;
        public bool hidden;
        public Sprite pickupIconSprite;
        public GameObject pickupModelPrefab;

        public struct Pair
        {
            public ItemDef itemDef1;
            public ItemDef itemDef2;
        }
    }

    public class BuffDef : ScriptableObject
    {
        public BuffIndex buffIndex = BuffIndex.None;
        public Sprite iconSprite;
        public bool canStack, isCooldown, isHidden, isDebuff;
        public Color buffColor;
    }

    public class ItemRelationshipType : ScriptableObject
    {
    }

    public class ItemRelationshipProvider : ScriptableObject
    {
        public ItemRelationshipType relationshipType;
        public ItemDef.Pair[] relationships;
    }

    public enum ItemDisplayRuleType
    {
        ParentedPrefab,
        LimbMask,
    }

    public struct ItemDisplayRule
    {
        public ItemDisplayRuleType ruleType;
        public GameObject followerPrefab;
        public string childName;
        public Vector3 localPos, localAngles, localScale;
    }

    /// <summary>Marks a static method that the game runs once its content is loaded, after the initializers of the types it names.</summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class SystemInitializerAttribute : Attribute
    {
        public SystemInitializerAttribute(params Type[] dependencies)
        {
            this.dependencies = dependencies;
        }

        public Type[] dependencies { get; }

        /// <summary>The types of the game and of every loaded assembly built against it.</summary>
        internal static IEnumerable<Type> LoadedTypes()
        {
            Assembly game = typeof(SystemInitializerAttribute).Assembly;
            return AppDomain.CurrentDomain.GetAssemblies()
                .Where(a => a == game || (!a.IsDynamic && a.GetReferencedAssemblies().Any(r => r.Name == game.GetName().Name)))
                .SelectMany(a => a.GetTypes());
        }

        internal static void Execute()
        {
            List<MethodInfo> pending = LoadedTypes()
                .SelectMany(t => t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                .Where(m => m.IsDefined(typeof(SystemInitializerAttribute)))
                .ToList();
            while (pending.Count > 0)
            {
                MethodInfo next = pending.FirstOrDefault(m => !m.GetCustomAttribute<SystemInitializerAttribute>().dependencies.Any(d => pending.Any(p => p.DeclaringType == d)));
                if (next == null)
                {
                    throw new InvalidOperationException("The system initializers depend on each other in a circle");
                }
                pending.Remove(next);
                next.Invoke(null, null);
            }
        }
    }

    public static class ItemCatalog
    {
        private static ItemDef[] itemDefs = new ItemDef[0];
        private static Dictionary<ItemRelationshipType, ItemDef.Pair[]> itemRelationships = new Dictionary<ItemRelationshipType, ItemDef.Pair[]>();

        [SystemInitializer]
        private static void Init()
        {
            itemDefs = ContentManager.allLoadedContentPacks.SelectMany(p => p.itemDefs).ToArray();
            for (int i = 0; i < itemDefs.Length; i++)
            {
                itemDefs[i].itemIndex = (ItemIndex)i;
            }
            itemRelationships = ContentManager.allLoadedContentPacks
                .SelectMany(p => p.itemRelationshipProviders)
                .GroupBy(p => p.relationshipType)
                .ToDictionary(g => g.Key, g => g.SelectMany(p => p.relationships).ToArray());
        }

        public static ItemDef GetItemDef(ItemIndex itemIndex) => itemIndex >= 0 && (int)itemIndex < itemDefs.Length ? itemDefs[(int)itemIndex] : null;

        public static ItemIndex FindItemIndex(string itemName) => (ItemIndex)Array.FindIndex(itemDefs, d => d.name == itemName);

        public static ItemDef.Pair[] GetItemPairsForRelationship(ItemRelationshipType relationshipType) =>
            itemRelationships.TryGetValue(relationshipType, out ItemDef.Pair[] pairs) ? pairs : new ItemDef.Pair[0];
    }

    public static class BuffCatalog
    {
        [SystemInitializer]
        private static void Init()
        {
            BuffDef[] buffDefs = ContentManager.allLoadedContentPacks.SelectMany(p => p.buffDefs).ToArray();
            for (int i = 0; i < buffDefs.Length; i++)
            {
                buffDefs[i].buffIndex = (BuffIndex)i;
            }
        }
    }

    public static class BodyCatalog
    {
        private static GameObject[] bodyPrefabs = new GameObject[0];

        [SystemInitializer]
        private static void Init()
        {
            bodyPrefabs = ContentManager.allLoadedContentPacks.SelectMany(p => p.bodyPrefabs).ToArray();
            for (int i = 0; i < bodyPrefabs.Length; i++)
            {
                bodyPrefabs[i].GetComponent<CharacterBody>().bodyIndex = (BodyIndex)i;
            }
        }

        public static BodyIndex FindBodyIndex(string bodyName) => (BodyIndex)Array.FindIndex(bodyPrefabs, b => b.name == bodyName);

        public static GameObject FindBodyPrefab(string bodyName) => bodyPrefabs.FirstOrDefault(b => b.name == bodyName);
    }

    public class Language
    {
        internal static readonly Dictionary<string, string> strings = new Dictionary<string, string>();

        public static string GetString(string token) => token != null && strings.TryGetValue(token, out string text) ? text : token;
    }

    public static class NetworkExtensions
    {
        public static void WriteBuffIndex(this NetworkWriter writer, BuffIndex buffIndex) => writer.Write((int)buffIndex);
        public static BuffIndex ReadBuffIndex(this NetworkReader reader) => (BuffIndex)reader.ReadInt32();
    }

    /// <summary>The game's own content pack, with the game's items, buffs and bodies that the plug-in and the host use.</summary>
    public class RoR2Content : IContentPackProvider
    {
        public string identifier => "RoR2.BaseContent";

        public IEnumerator LoadStaticContentAsync(LoadStaticContentAsyncArgs args)
        {
            Items.BoostDamage = HiddenItem("BoostDamage");
            Items.BoostHp = HiddenItem("BoostHp");
            Items.HealthDecay = HiddenItem("HealthDecay");
            Buffs.Weak = ScriptableObject.CreateInstance<BuffDef>();
            Buffs.Weak.name = "bdWeak";
            Buffs.Weak.isDebuff = true;
            yield break;
        }

        public IEnumerator GenerateContentPackAsync(GetContentPackAsyncArgs args)
        {
            args.output.itemDefs.AddRange(new[] { Items.BoostDamage, Items.BoostHp, Items.HealthDecay, GameAssets.Load<ItemDef>(GameAssets.GoldOnHurt), GameAssets.Load<ItemDef>(GameAssets.TriggerEnemyDebuffs) });
            args.output.buffDefs.Add(Buffs.Weak);
            args.output.bodyPrefabs.AddRange(GameAssets.BodyKeys.Select(GameAssets.Load<GameObject>));
            yield break;
        }

        private static ItemDef HiddenItem(string name)
        {
            ItemDef itemDef = ScriptableObject.CreateInstance<ItemDef>();
            itemDef.name = name;
            itemDef.deprecatedTier = ItemTier.NoTier;
            itemDef.hidden = true;
            return itemDef;
        }

        public static class Items
        {
            public static ItemDef BoostDamage, BoostHp, HealthDecay;
        }

        public static class Buffs
        {
            public static BuffDef Weak;
        }
    }
}

namespace RoR2.ContentManagement
{
    public class ContentPack
    {
        public string identifier;
        /// <summary>
        /// These are plain lists here, unlike the game's ContentPack, whose fields are
        /// NamedAssetCollection instances.
        /// </summary>
        public readonly List<ItemDef> itemDefs = new List<ItemDef>();
        public readonly List<BuffDef> buffDefs = new List<BuffDef>();
        public readonly List<GameObject> bodyPrefabs = new List<GameObject>();
        public readonly List<GameObject> effectPrefabs = new List<GameObject>();
        public readonly List<GameObject> networkedObjectPrefabs = new List<GameObject>();
        public readonly List<ItemRelationshipProvider> itemRelationshipProviders = new List<ItemRelationshipProvider>();
    }

    public interface IContentPackProvider
    {
        string identifier { get; }
        IEnumerator LoadStaticContentAsync(LoadStaticContentAsyncArgs args);
        IEnumerator GenerateContentPackAsync(GetContentPackAsyncArgs args);
    }

    public class LoadStaticContentAsyncArgs
    {
    }

    public class GetContentPackAsyncArgs
    {
        public ContentPack output = new ContentPack();
    }

    public static class ContentManager
    {
        public delegate void AddContentPackProviderDelegate(IContentPackProvider contentPackProvider);

        public static event Action<AddContentPackProviderDelegate> collectContentPackProviders;

        public static ContentPack[] allLoadedContentPacks { get; private set; } = new ContentPack[0];

        /// <summary>Collects the providers, the game's first, loads their packs, then runs the system initializers.</summary>
        internal static void LoadContentPacks()
        {
            var providers = new List<IContentPackProvider> { new RoR2Content() };
            collectContentPackProviders?.Invoke(providers.Add);
            allLoadedContentPacks = providers.Select(Load).ToArray();
            SystemInitializerAttribute.Execute();
        }

        private static ContentPack Load(IContentPackProvider provider)
        {
            // Both of the provider's coroutines run to their end at once. The game steps them
            // across frames while it reports loading progress.
            MonoBehaviour.RunToEnd(provider.LoadStaticContentAsync(new LoadStaticContentAsyncArgs()));
            var args = new GetContentPackAsyncArgs();
            MonoBehaviour.RunToEnd(provider.GenerateContentPackAsync(args));
            args.output.identifier = provider.identifier;
            return args.output;
        }
    }
}

namespace RoR2.Items
{
    /// <summary>An item's behaviour on a body that holds the item, with stack = how many it holds.</summary>
    public abstract class BaseItemBodyBehavior : MonoBehaviour
    {
        private static (ItemIndex itemIndex, Type behaviorType, ItemDefAssociationAttribute attribute)[] associations = new (ItemIndex, Type, ItemDefAssociationAttribute)[0];

        public CharacterBody body;
        public int stack;

        [SystemInitializer(typeof(ItemCatalog))]
        private static void Init()
        {
            associations = SystemInitializerAttribute.LoadedTypes()
                .Where(t => t.IsSubclassOf(typeof(BaseItemBodyBehavior)))
                .SelectMany(t => t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)
                    .Where(m => m.IsDefined(typeof(ItemDefAssociationAttribute)))
                    .Select(m => (itemDef: (ItemDef)m.Invoke(null, null), type: t, attribute: m.GetCustomAttribute<ItemDefAssociationAttribute>())))
                .Where(a => a.itemDef && ItemCatalog.GetItemDef(a.itemDef.itemIndex) == a.itemDef)
                .Select(a => (a.itemDef.itemIndex, a.type, a.attribute))
                .ToArray();
        }

        /// <summary>Gives the body one behaviour per held item, on the server or the client as the item's association says.</summary>
        internal static void UpdateBodyItemBehaviorStacks(CharacterBody body)
        {
            foreach ((ItemIndex itemIndex, Type behaviorType, ItemDefAssociationAttribute attribute) in associations)
            {
                if (!(attribute.useOnServer && NetworkServer.active) && !attribute.useOnClient)
                {
                    continue;
                }
                int count = body.inventory.GetItemCount(itemIndex);
                var behavior = (BaseItemBodyBehavior)body.GetComponent(behaviorType);
                if (count > 0 && !behavior)
                {
                    behavior = (BaseItemBodyBehavior)body.gameObject.AddComponent(behaviorType);
                    behavior.body = body;
                }
                if (behavior)
                {
                    behavior.stack = count;
                    if (count == 0)
                    {
                        Destroy(behavior);
                    }
                }
            }
        }

        [AttributeUsage(AttributeTargets.Method)]
        public class ItemDefAssociationAttribute : Attribute
        {
            public bool useOnServer = true;
            public bool useOnClient = true;
        }
    }
}

namespace HG
{
    /// <summary>The game's helper library; the plug-in imports its namespace and calls nothing in it.</summary>
    public static class ArrayUtils
    {
    }
}
