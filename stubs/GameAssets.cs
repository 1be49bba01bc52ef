// Stand-in for the game's own assets, as Addressables serves them by key: built plainly in code
// the first time a key is asked for, and the same object after that. Only the assets that the
// plug-in and the host ask for exist; any other key fails, as an unknown key does in the game.
using System;
using System.Collections.Generic;
using RoR2.CharacterAI;
using UnityEngine;
using UnityEngine.Networking;

namespace RoR2
{
    internal static class GameAssets
    {
        internal const string CommandoMaster = "RoR2/Base/Commando/CommandoMaster.prefab";
        internal const string GupMaster = "RoR2/DLC1/Gup/GupMaster.prefab";
        internal const string GoldOnHurt = "RoR2/DLC1/GoldOnHurt/GoldOnHurt.asset";
        internal const string TriggerEnemyDebuffs = "RoR2/DLC2/Items/TriggerEnemyDebuffs/TriggerEnemyDebuffs.asset";
        internal const string ContagiousItem = "RoR2/DLC1/Common/ContagiousItem.asset";

        /// <summary>The bodies in the game's content pack.</summary>
        internal static readonly string[] BodyKeys =
        {
            "RoR2/Base/Commando/CommandoBody.prefab",
            "RoR2/DLC1/Gup/GupBody.prefab",
            "RoR2/DLC1/Gup/GeepBody.prefab",
            "RoR2/DLC1/Gup/GipBody.prefab",
        };

        internal static readonly Dictionary<string, object> loaded = new Dictionary<string, object>();

        internal static T Load<T>(string key) where T : class => Load(key) as T;

        internal static object Load(string key)
        {
            if (!loaded.TryGetValue(key, out object asset))
            {
                loaded[key] = asset = Build(key);
            }
            return asset;
        }

        private static object Build(string key)
        {
            switch (key)
            {
                case CommandoMaster: return Character("Commando", "mdlCommandoDualies");
                case "RoR2/Base/Commando/CommandoBody.prefab": return BodyOf(Load<GameObject>(CommandoMaster));
                case GupMaster: return Gup();
                case "RoR2/DLC1/Gup/GupBody.prefab": return BodyOf(Load<GameObject>(GupMaster));
                case "RoR2/DLC1/Gup/GeepBody.prefab": return BodyOf(Character("Geep", "mdlGeep"));
                case "RoR2/DLC1/Gup/GipBody.prefab": return BodyOf(Character("Gip", "mdlGip"));
                // The card is a plain SpawnCard, while the game's csc assets are
                // CharacterSpawnCard objects.
                case "RoR2/Base/BeetleGland/cscBeetleGuardAlly.asset": return SpawnCardFor(Character("BeetleGuardAlly", "mdlBeetleGuard"));
                case "RoR2/Base/CrippleWard/CrippleWard.prefab": return CrippleWard();
                // The impact effect is an empty object here, without the EffectComponent that the
                // game's effect prefabs carry.
                case "RoR2/Base/Common/VFX/CoinImpact.prefab": return new GameObject("CoinImpact");
                case ContagiousItem: return Named(ScriptableObject.CreateInstance<ItemRelationshipType>(), "ContagiousItem");
                case GoldOnHurt: return Item("GoldOnHurt", ItemTier.Tier1);
                case TriggerEnemyDebuffs: return Item("TriggerEnemyDebuffs", ItemTier.Tier2);
                default: throw new ArgumentException("No asset has the key " + key);
            }
        }

        private static T Named<T>(T asset, string name) where T : UnityEngine.Object
        {
            asset.name = name;
            return asset;
        }

        private static ItemDef Item(string name, ItemTier tier)
        {
            ItemDef itemDef = Named(ScriptableObject.CreateInstance<ItemDef>(), name);
            itemDef.deprecatedTier = tier;
            return itemDef;
        }

        private static GameObject BodyOf(GameObject master) => master.GetComponent<CharacterMaster>().bodyPrefab;

        private static GameObject Child(GameObject parent, string name)
        {
            var child = new GameObject(name);
            child.transform.parent = parent.transform;
            return child;
        }

        /// <summary>A master prefab with an inventory, whose body prefab has a model under a ModelLocator.</summary>
        private static GameObject Character(string name, string modelName)
        {
            var body = new GameObject(name + "Body");
            body.AddComponent<NetworkIdentity>();
            body.AddComponent<TeamComponent>();
            body.AddComponent<HealthComponent>().health = 110f;
            body.AddComponent<CharacterMotor>();
            body.AddComponent<CapsuleCollider>();
            EntityStateMachine stateMachine = body.AddComponent<EntityStateMachine>();
            body.AddComponent<CharacterDeathBehavior>().deathStateMachine = stateMachine;
            body.AddComponent<NetworkStateMachine>().stateMachines = new[] { stateMachine };
            CharacterBody characterBody = body.AddComponent<CharacterBody>();
            characterBody.baseNameToken = name.ToUpperInvariant() + "_BODY_NAME";
            characterBody.mainHurtBox = body.AddComponent<HurtBox>();
            GameObject model = Child(body, modelName);
            model.AddComponent<CharacterModel>().body = characterBody;
            body.AddComponent<ModelLocator>().modelTransform = model.transform;

            var master = new GameObject(name + "Master");
            master.AddComponent<NetworkIdentity>();
            master.AddComponent<Inventory>();
            master.AddComponent<CharacterMaster>().bodyPrefab = body;
            return master;
        }

        private static GameObject Gup()
        {
            GameObject master = Character("Gup", "mdlGup");
            AISkillDriver slam = master.AddComponent<AISkillDriver>();
            slam.customName = "Slam";
            slam.skillSlot = SkillSlot.Primary;
            slam.maxDistance = 12f;
            AISkillDriver chase = master.AddComponent<AISkillDriver>();
            chase.customName = "Chase";
            chase.minDistance = 12f;
            chase.moveTargetType = AISkillDriver.TargetType.CurrentEnemy;
            return master;
        }

        private static SpawnCard SpawnCardFor(GameObject master)
        {
            SpawnCard card = Named(ScriptableObject.CreateInstance<SpawnCard>(), "csc" + master.name);
            card.prefab = master;
            return card;
        }

        private static GameObject CrippleWard()
        {
            var ward = new GameObject("CrippleWard");
            ward.AddComponent<NetworkIdentity>();
            ward.AddComponent<TeamFilter>();
            ward.AddComponent<BuffWard>();
            ward.AddComponent<Deployable>();
            Child(ward, "Totem");
            Child(ward, "Decal");
            GameObject sphere = Child(Child(ward, "Indicator"), "IndicatorSphere");
            sphere.AddComponent<MeshRenderer>().materials = new[] { new Material() };
            Child(sphere, "Drips");
            return ward;
        }
    }
}
