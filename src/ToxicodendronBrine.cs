/*
 * Adds a void-tier item that makes a heavy hit collapse its target and leaves a weakening ward
 * around it. Init builds and registers the item, its corruption of Noxious Thorns, the cooldown
 * buff, a one-per-master deployable slot and the text tokens. CreateWardPrefab runs separately,
 * once the buff catalog is ready, and builds the ward prefab from the game's cripple ward. On the
 * server, ToxicodendronBrineBehavior sees each hit its holder deals. A hit of at least four times
 * the holder's base damage inflicts Fracture, starts a cooldown that shrinks with stacks, and
 * calls ApplyWeakWard to attach the ward to the victim.
 */
using R2API;
using RoR2;
using RoR2.Items;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Networking;
using Utils = RoR2.Util;

namespace SeekingTheVoid
{
    /// <summary>
    /// Static holder for every piece of the item's state. Init must run before any hit is handled,
    /// because the behavior and ApplyWeakWard read ToxicodendronBrineDef, CrippleOnLargeHitCooldown
    /// and WeakWardDeployable.
    /// </summary>
    public static class ToxicodendronBrine
    {
        /// <summary>
        /// Set in Init. The behavior's item association returns it, and ApplyWeakWard uses its
        /// itemIndex to count holders on a team.
        /// </summary>
        public static ItemDef ToxicodendronBrineDef;

        /// <summary>
        /// Filled by CreateWardPrefab and only instantiated in ApplyWeakWard, so a ward can't be
        /// spawned before that initializer has run.
        /// </summary>
        private static GameObject WeakWardPrefab;

        /// <summary>
        /// Slot handle from DeployableAPI. Its limit comes from GetDeployableWardCount, and every
        /// spawned ward is added to the victim master under it.
        /// </summary>
        public static DeployableSlot WeakWardDeployable;

        /// <summary>
        /// The holder's cooldown buff. While the attacker has it, DoCollapseChance returns before
        /// any damage check.
        /// </summary>
        public static BuffDef CrippleOnLargeHitCooldown;

        /// <summary>
        /// Runs the registration steps in order. CreateBuff comes before the behavior can check the
        /// cooldown, and the deployable slot is registered before ApplyWeakWard can query or fill
        /// it.
        /// </summary>
        public static void Init()
        {
            // The item is built in code, and its tokens must match the keys that CreateLang adds,
            // or the name and text will not resolve.
            ToxicodendronBrineDef = ScriptableObject.CreateInstance<ItemDef>();
            ToxicodendronBrineDef.name = "ToxicodendronBrine";
            ToxicodendronBrineDef.nameToken = "SEEKINTHEVOID_TOXICODENDRONBRINE_NAME";
            ToxicodendronBrineDef.pickupToken = "SEEKINTHEVOID_TOXICODENDRONBRINE_PICKUP";
            ToxicodendronBrineDef.descriptionToken = "SEEKINTHEVOID_TOXICODENDRONBRINE_DESC";
            ToxicodendronBrineDef.loreToken = "SEEKINTHEVOID_TOXICODENDRONBRINE_LORE";
            // Sets the tier through deprecatedTier, which places the item in the void tier-2 pool.
            ToxicodendronBrineDef.deprecatedTier = ItemTier.VoidTier2;
            ToxicodendronBrineDef.pickupIconSprite = SeekingTheVoidAssets.LoadAsset<Sprite>("ToxicodendronBrineIcon.png");
            ToxicodendronBrineDef.pickupModelPrefab = SeekingTheVoidAssets.LoadAsset<GameObject>("ToxicodendronBrinePrefab.prefab");
            // Registers the item together with the per-character display rules that
            // ItemDisplayTransformations builds.
            ItemAPI.Add(new CustomItem(ToxicodendronBrineDef, ItemDisplayTransformations()));

            // "Corrupts all Noxious Thorns": the game turns held Noxious Thorns into this item.
            ItemRelationshipProvider corruption = ScriptableObject.CreateInstance<ItemRelationshipProvider>();
            // WaitForCompletion blocks until the Addressables load finishes, so Init stays
            // synchronous and the relationship type is set before registration.
            corruption.relationshipType = Addressables.LoadAssetAsync<ItemRelationshipType>("RoR2/DLC1/Common/ContagiousItem.asset").WaitForCompletion();
            // In the pair, itemDef1 is the existing item that gets converted and itemDef2 is this
            // item. Swapping them would reverse the corruption.
            corruption.relationships = new[] { new ItemDef.Pair { itemDef1 = Addressables.LoadAssetAsync<ItemDef>("RoR2/DLC2/Items/TriggerEnemyDebuffs/TriggerEnemyDebuffs.asset").WaitForCompletion(), itemDef2 = ToxicodendronBrineDef } };
            ContentAddition.AddItemRelationshipProvider(corruption);

            CreateBuff();
            // Passing the count callback sets the per-master cap for this slot.
            WeakWardDeployable = DeployableAPI.RegisterDeployableSlot(GetDeployableWardCount);
            CreateLang();
        }

        /// <summary>
        /// Limit callback for the ward slot. It ignores the master and the multiplier and returns
        /// 1, so each master can hold at most one weakening ward at a time.
        /// </summary>
        private static int GetDeployableWardCount(CharacterMaster master, int countMultiplier)
        {
            return 1;
        }

        /// <summary>
        /// Destroys every ward the body's master holds in the ward slot. The (CharacterBody,
        /// BuffDef) signature matches a buff-removal callback. Bodies without a master hold no
        /// deployables, so they are skipped.
        /// </summary>
        private static void RemoveWeakWard(CharacterBody body, BuffDef def)
        {
            if (!body.master)
                return;
            body.master.DestroyDeployablesInSlot(WeakWardDeployable);
        }

        /// <summary>
        /// Spawns a ward on the victim body that belongs to the opposing team. The ward is created
        /// only if the opposing side holds the item, the victim's master has no ward yet, and this
        /// is the server.
        /// </summary>
        private static void ApplyWeakWard(CharacterBody body)
        {
            // Deployables are tracked per master, so a body without one can't be given a ward.
            if (!body.master)
                return;

            TeamIndex TeamIndexToBuff;

            TeamIndex bodyTeam = body.teamComponent.teamIndex;

            // Only Player and Monster have a defined opposite here. Bodies on any other team
            // return without a ward.
            if (bodyTeam != TeamIndex.Player && bodyTeam != TeamIndex.Monster)
                return;

            if (bodyTeam == TeamIndex.Player)
                TeamIndexToBuff = TeamIndex.Monster;
            else
                TeamIndexToBuff = TeamIndex.Player;

            // Counts the item across the opposing team. requiresAlive false lets dead holders
            // count, and requiresConnected true limits the count to connected players.
            bool teamHasHolder = Utils.GetTotalItemCountFromTeam(new Utils.GetTotalItemCountFromTeamArgs(ToxicodendronBrineDef.itemIndex)
            {
                requiredTeam = TeamIndexToBuff,
                requiresAlive = false,
                requiresConnected = true
            }) > 0;

            // The slot limit is 1, so a victim that already carries a ward gets no second one
            // until the first is gone.
            bool deployableLimited = body.master.IsDeployableLimited(WeakWardDeployable);

            if (teamHasHolder && !deployableLimited && NetworkServer.active)
            {
                // The ward is parented to the victim with zero local offset, so it follows the
                // victim around.
                GameObject obj = Object.Instantiate(WeakWardPrefab);
                obj.transform.parent = body.transform;
                obj.transform.localPosition = Vector3.zero;
                TeamFilter teamFilter = obj.GetComponent<TeamFilter>();
                // The team filter is set before NetworkServer.Spawn so the spawned object already
                // carries the opposing team.
                teamFilter.teamIndex = TeamIndexToBuff;
                NetworkServer.Spawn(obj);
                Deployable deployable = obj.GetComponent<Deployable>();
                // Registering the ward under the victim's master makes it count toward
                // IsDeployableLimited, and lets DestroyDeployablesInSlot remove it later.
                body.master.AddDeployable(deployable, WeakWardDeployable);
            }
        }
        /// <summary>
        /// The SystemInitializer dependency on BuffCatalog makes this run after the buff catalog is
        /// set up. RoR2Content.Buffs.Weak is read below and must be loaded by then.
        /// </summary>
        [SystemInitializer(new[] { typeof(BuffCatalog) })]
        public static void CreateWardPrefab()
        {
            var originalprefab = Addressables.LoadAssetAsync<GameObject>("RoR2/Base/CrippleWard/CrippleWard.prefab").WaitForCompletion();

            // The clone is made with network registration off. It is registered once, on the last
            // line, after its children are stripped and restyled.
            WeakWardPrefab = R2API.PrefabAPI.InstantiateClone(originalprefab, "WeakWard", false);
            TeamFilter team = WeakWardPrefab.GetComponent<TeamFilter>();
            BuffWard ward = WeakWardPrefab.GetComponent<BuffWard>();
            // Swaps the cripple ward's buff for Weak, so bodies in range receive Weak instead of
            // the original effect.
            ward.buffDef = RoR2Content.Buffs.Weak;
            // Removes the totem, the ground decal and the drip effect, leaving only the indicator
            // sphere as the visible range.
            Object.Destroy(WeakWardPrefab.transform.Find("Totem").gameObject);
            Object.Destroy(WeakWardPrefab.transform.Find("Decal").gameObject);
            Object.Destroy(WeakWardPrefab.transform.Find("Indicator/IndicatorSphere/Drips").gameObject);
            GameObject indicatorsphere = WeakWardPrefab.transform.Find("Indicator/IndicatorSphere").gameObject;
            Renderer indicatorrenderer = indicatorsphere.GetComponent<MeshRenderer>();
            // Gives the sphere this mod's colour ramp, so it can be told apart from a normal
            // cripple ward.
            indicatorrenderer.material.SetTexture("_RemapTex", SeekingTheVoidAssets.LoadAsset<Texture>("texRampWeakWard.png"));
            PrefabAPI.RegisterNetworkPrefab(WeakWardPrefab);
        }

        /// <summary>
        /// Defines the cooldown marker that DoCollapseChance checks and applies. canStack false
        /// means only one instance is held, and isCooldown with isDebuff false marks it as a
        /// cooldown rather than a debuff.
        /// </summary>
        public static void CreateBuff()
        {
            CrippleOnLargeHitCooldown = ScriptableObject.CreateInstance<BuffDef>();
            CrippleOnLargeHitCooldown.name = "Drowning Ivy Cooldown";
            CrippleOnLargeHitCooldown.iconSprite = SeekingTheVoidAssets.LoadAsset<Sprite>("ToxicodendronBrineCooldownBuff.png");
            CrippleOnLargeHitCooldown.canStack = false;
            CrippleOnLargeHitCooldown.isCooldown = true;
            CrippleOnLargeHitCooldown.buffColor = Color.white;
            CrippleOnLargeHitCooldown.isHidden = false;
            CrippleOnLargeHitCooldown.isDebuff = false;
            ContentAddition.AddBuffDef(CrippleOnLargeHitCooldown);
        }

        /// <summary>
        /// Builds display rules keyed by body model name. Each rule parents the item prefab to a
        /// named child transform with its own offset, rotation and scale. Models not listed show
        /// nothing.
        /// </summary>
        public static ItemDisplayRuleDict ItemDisplayTransformations() {
            
            var rules = new ItemDisplayRuleDict(null);

            // Scale is per model. It ranges from 0.075 on the smaller survivors up to 0.5 on
            // mdlToolbot.
            rules.Add("mdlRailGunner", new ItemDisplayRule[]
                {
                    new ItemDisplayRule
                    {
                        ruleType = ItemDisplayRuleType.ParentedPrefab,
                        followerPrefab = SeekingTheVoidAssets.LoadAsset<GameObject>("ToxicodendronBrinePrefab.prefab"),
                        childName = "Backpack",
                        localPos = new Vector3(-0.25707F, 0.31195F, 0.01194F),
                        localAngles = new Vector3(2.22985F, 336.8586F, 60.84721F),
                        localScale = new Vector3(0.1F, 0.1F, 0.1F)
                    }
                });

            rules.Add("mdlCommandoDualies", new ItemDisplayRule[]
                {
                    new ItemDisplayRule
                    {
                        ruleType = ItemDisplayRuleType.ParentedPrefab,
                        followerPrefab = SeekingTheVoidAssets.LoadAsset<GameObject>("ToxicodendronBrinePrefab.prefab"),
                        childName = "UpperArmR",
                        localPos = new Vector3(-0.11092F, 0.14737F, 0.00301F),
                        localAngles = new Vector3(301.7656F, 344.2759F, 125.7951F),
                        localScale = new Vector3(0.075F, 0.075F, 0.075F)
                    }
                });

            rules.Add("mdlHuntress", new ItemDisplayRule[]
                {
                    new ItemDisplayRule
                    {
                        ruleType = ItemDisplayRuleType.ParentedPrefab,
                        followerPrefab = SeekingTheVoidAssets.LoadAsset<GameObject>("ToxicodendronBrinePrefab.prefab"),
                        childName = "UpperArmR",
                        localPos = new Vector3(0.07514F, 0.04589F, -0.00722F),
                        localAngles = new Vector3(17.80074F, 46.31346F, 263.4986F),
                        localScale = new Vector3(0.075F, 0.075F, 0.075F)
                    }
                });

            rules.Add("mdlBandit2", new ItemDisplayRule[]
                {
                    new ItemDisplayRule
                    {
                        ruleType = ItemDisplayRuleType.ParentedPrefab,
                        followerPrefab = SeekingTheVoidAssets.LoadAsset<GameObject>("ToxicodendronBrinePrefab.prefab"),
                        childName = "UpperArmR",
                        localPos = new Vector3(0.01174F, -0.09227F, -0.03401F),
                        localAngles = new Vector3(41.88752F, 346.7926F, 188.6386F),
                        localScale = new Vector3(0.075F, 0.075F, 0.075F)
                    }
                });

            rules.Add("mdlToolbot", new ItemDisplayRule[]
                {
                    new ItemDisplayRule
                    {
                        ruleType = ItemDisplayRuleType.ParentedPrefab,
                        followerPrefab = SeekingTheVoidAssets.LoadAsset<GameObject>("ToxicodendronBrinePrefab.prefab"),
                        childName = "Chest",
                        localPos = new Vector3(-1.57112F, 2.50909F, -1.35824F),
                        localAngles = new Vector3(349.3626F, 162.2677F, 359.8773F),
                        localScale = new Vector3(0.5F, 0.5F, 0.5F)
                    }
                });

            rules.Add("mdlEngi", new ItemDisplayRule[]
                {
                    new ItemDisplayRule
                    {
                        ruleType = ItemDisplayRuleType.ParentedPrefab,
                        followerPrefab = SeekingTheVoidAssets.LoadAsset<GameObject>("ToxicodendronBrinePrefab.prefab"),
                        childName = "Pelvis",
                        localPos = new Vector3(0.01168F, -0.1306F, 0.11178F),
                        localAngles = new Vector3(42.79879F, 8.28229F, 3.33728F),
                        localScale = new Vector3(0.25F, 0.25F, 0.25F)
                    }
                });

            rules.Add("mdlMage", new ItemDisplayRule[]
                {
                    new ItemDisplayRule
                    {
                        ruleType = ItemDisplayRuleType.ParentedPrefab,
                        followerPrefab = SeekingTheVoidAssets.LoadAsset<GameObject>("ToxicodendronBrinePrefab.prefab"),
                        childName = "UpperArmL",
                        localPos = new Vector3(0.03136F, 0.02517F, -0.01709F),
                        localAngles = new Vector3(357.0301F, 186.5576F, 102.8685F),
                        localScale = new Vector3(0.075F, 0.075F, 0.075F)
                    }
                });

            rules.Add("mdlMerc", new ItemDisplayRule[]
                {
                    new ItemDisplayRule
                    {
                        ruleType = ItemDisplayRuleType.ParentedPrefab,
                        followerPrefab = SeekingTheVoidAssets.LoadAsset<GameObject>("ToxicodendronBrinePrefab.prefab"),
                        childName = "UpperArmL",
                        localPos = new Vector3(-0.115F, -0.06178F, -0.13591F),
                        localAngles = new Vector3(354.9615F, 239.4609F, 108.8776F),
                        localScale = new Vector3(0.075F, 0.075F, 0.075F)
                    }
                });

            rules.Add("mdlLoader", new ItemDisplayRule[]
                {
                    new ItemDisplayRule
                    {
                        ruleType = ItemDisplayRuleType.ParentedPrefab,
                        followerPrefab = SeekingTheVoidAssets.LoadAsset<GameObject>("ToxicodendronBrinePrefab.prefab"),
                        childName = "UpperArmL",
                        localPos = new Vector3(-0.00534F, 0.29054F, -0.06207F),
                        localAngles = new Vector3(278.116F, 327.6296F, 65.14014F),
                        localScale = new Vector3(0.075F, 0.075F, 0.075F)
                    }
                });

            rules.Add("mdlCaptain", new ItemDisplayRule[]
                {
                    new ItemDisplayRule
                    {
                        ruleType = ItemDisplayRuleType.ParentedPrefab,
                        followerPrefab = SeekingTheVoidAssets.LoadAsset<GameObject>("ToxicodendronBrinePrefab.prefab"),
                        childName = "UpperArmL",
                        localPos = new Vector3(0.01884F, -0.08756F, -0.08912F),
                        localAngles = new Vector3(79.6609F, 52.18499F, 239.8321F),
                        localScale = new Vector3(0.075F, 0.075F, 0.075F)
                    }
                });

            // Uses the same child, position, angles and scale as the mdlCaptain rule above.
            rules.Add("mdlVoidSurvivor", new ItemDisplayRule[]
                {
                    new ItemDisplayRule
                    {
                        ruleType = ItemDisplayRuleType.ParentedPrefab,
                        followerPrefab = SeekingTheVoidAssets.LoadAsset<GameObject>("ToxicodendronBrinePrefab.prefab"),
                        childName = "UpperArmL",
                        localPos = new Vector3(0.01884F, -0.08756F, -0.08912F),
                        localAngles = new Vector3(79.6609F, 52.18499F, 239.8321F),
                        localScale = new Vector3(0.075F, 0.075F, 0.075F)
                    }
                });

            rules.Add("mdlSeeker", new ItemDisplayRule[]
                {
                    new ItemDisplayRule
                    {
                        ruleType = ItemDisplayRuleType.ParentedPrefab,
                        followerPrefab = SeekingTheVoidAssets.LoadAsset<GameObject>("ToxicodendronBrinePrefab.prefab"),
                        childName = "Pack",
                        localPos = new Vector3(0.10463F, -0.17017F, -0.24296F),
                        localAngles = new Vector3(44.65401F, 192.5473F, 39.30909F),
                        localScale = new Vector3(0.1F, 0.1F, 0.1F)
                    }
                });

            rules.Add("mdlDroneTech", new ItemDisplayRule[]
                {
                    new ItemDisplayRule
                    {
                        ruleType = ItemDisplayRuleType.ParentedPrefab,
                        followerPrefab = SeekingTheVoidAssets.LoadAsset<GameObject>("ToxicodendronBrinePrefab.prefab"),
                        childName = "Gun",
                        localPos = new Vector3(0.01745F, 0.0504F, 0.02779F),
                        localAngles = new Vector3(3.52946F, 123.2571F, 3.55935F),
                        localScale = new Vector3(0.075F, 0.075F, 0.075F)
                    }
                });

            // Uses the same child, position, angles and scale as the mdlCommandoDualies rule.
            rules.Add("mdlDrifter", new ItemDisplayRule[]
                {
                    new ItemDisplayRule
                    {
                        ruleType = ItemDisplayRuleType.ParentedPrefab,
                        followerPrefab = SeekingTheVoidAssets.LoadAsset<GameObject>("ToxicodendronBrinePrefab.prefab"),
                        childName = "UpperArmR",
                        localPos = new Vector3(-0.11092F, 0.14737F, 0.00301F),
                        localAngles = new Vector3(301.7656F, 344.2759F, 125.7951F),
                        localScale = new Vector3(0.075F, 0.075F, 0.075F)
                    }
                });

            // Sits at the origin of WeaponBladeBase and is placed only by rotation and scale.
            rules.Add("mdlAcolyteUnion", new ItemDisplayRule[]
                {
                    new ItemDisplayRule
                    {
                        ruleType = ItemDisplayRuleType.ParentedPrefab,
                        followerPrefab = SeekingTheVoidAssets.LoadAsset<GameObject>("ToxicodendronBrinePrefab.prefab"),
                        childName = "WeaponBladeBase",
                        localPos = new Vector3(0F, 0F, 0F),
                        localAngles = new Vector3(349.646F, 283.4493F, 328.2784F),
                        localScale = new Vector3(0.15F, 0.15F, 0.15F)
                    }
                });


            rules.Add("mdlEnforcer", new ItemDisplayRule[]
                {
                    new ItemDisplayRule
                    {
                        ruleType = ItemDisplayRuleType.ParentedPrefab,
                        followerPrefab = SeekingTheVoidAssets.LoadAsset<GameObject>("ToxicodendronBrinePrefab.prefab"),
                        childName = "Head",
                        localPos = new Vector3(-0.14845F, 0.02357F, -0.00543F),
                        localAngles = new Vector3(280.3427F, 309.9456F, 147.8965F),
                        localScale = new Vector3(0.1F, 0.1F, 0.1F)
                    }
                });

            // Returned to Init, which passes it into CustomItem when registering the item.
            return rules;
        }

        /// <summary>
        /// Registers English text for the four tokens set in Init. The description's figures are
        /// display text only and are not read by the code.
        /// </summary>
        public static void CreateLang()
        {
            LanguageAPI.Add("SEEKINTHEVOID_TOXICODENDRONBRINE_NAME", "Drowning Ivy");
            LanguageAPI.Add("SEEKINTHEVOID_TOXICODENDRONBRINE_LORE", "\"Life always finds a way. Much like time, evolution never ceases to move- when the world is hunting you, it is ever-changing, ever-moving. Never halting. Survival in this place is an arms race, and standing still for even a second means being phased out and left as fossils.\r\n\r\nThinking you've become insurmountably strong is another pitfall. The rush of feeling indestructible is a trap; all it means is you're blind to your own weakness. That arrogant feeling invariably leads to destruction one way or another. One step too leisurely, fingertips brushing one thing they shouldn't have, and it all ends.\r\n\r\nThe only way forward is to keep evolving, keep moving and adapt. To become change itself; to carry on faster and faster and faster, never letting up for even a moment. Wherever life finds a way to carry on, you must find another way to extinguish it.\"\r\n\r\n- Lost Journal, recovered from Petrichor V");
            LanguageAPI.Add("SEEKINTHEVOID_TOXICODENDRONBRINE_PICKUP", "High damage hits collapse enemies and give them a weakening ward. <style=cIsVoid>Corrupts all Noxious Thorns</style>.");
            LanguageAPI.Add("SEEKINTHEVOID_TOXICODENDRONBRINE_DESC", "Hits above <style=cIsDamage>400%</style> <style=cIsDamage>collapse</style> an enemy for <style=cIsDamage>400%</style> base damage and give it a <style=cIsUtility>weakening ward</style> over <style=cIsUtility>15m</style>, reducing armor by <style=cIsDamage>30%</style> movement speed by <style=cIsUtility>40%</style>, and damage by <style=cIsDamage>40%</style>. Recharges after <style=cIsUtility>15 seconds</style> <style=cStack>(-15% per stack)</style>. <style=cIsVoid>Corrupts all Noxious Thorns</style>.");
        }

        /// <summary>
        /// Per-body component for bodies that hold the item. As an IOnDamageDealtServerReceiver, it
        /// is called on the server for damage this body deals.
        /// </summary>
        public class ToxicodendronBrineBehavior : BaseItemBodyBehavior, IOnDamageDealtServerReceiver
        {
            /// <summary>
            /// With useOnServer true and useOnClient false, the behavior is attached only on the
            /// server, so collapse, cooldown and ward logic never run on clients.
            /// </summary>
            [ItemDefAssociation(useOnServer = true, useOnClient = false)]
            private static ItemDef GetItemDef()
            {
                return ToxicodendronBrineDef;
            }

            public void OnDamageDealtServer(DamageReport damageReport)
            {
                DoCollapseChance(damageReport);
            }

            private void DoCollapseChance(DamageReport damageReport)
            {
                // stack is the holder's item count from BaseItemBodyBehavior. Zero means nothing
                // to do.
                if (stack <= 0)
                    return;
                // Hits that dealt no damage, or that carry the BypassBlock flag, never trigger the
                // effect.
                if (damageReport.damageDealt <= 0 || damageReport.damageInfo.damageType.damageType.HasFlag(DamageType.BypassBlock))
                    return;
                if (damageReport.attackerBody && damageReport.victimBody)
                {
                    CharacterBody body = damageReport.attackerBody;
                    CharacterBody victim = damageReport.victimBody;
                    // A running cooldown blocks every trigger, however large the hit.
                    if (body.HasBuff(CrippleOnLargeHitCooldown))//cooldown
                        return;
                    // Stays null unless the hit came from a projectile set to use the attacker's
                    // dot stack cap. In that case the cap is passed to InflictDot.
                    uint? maxStacksFromAttacker = null;
                    if (damageReport.damageInfo?.inflictor) {
                        var projectileDamage = damageReport.damageInfo.inflictor.GetComponent<RoR2.Projectile.ProjectileDamage>();
                        if (projectileDamage && projectileDamage.useDotMaxStacksFromAttacker) {
                            maxStacksFromAttacker = projectileDamage.dotMaxStacksFromAttacker;
                        }
                    }
                    // Ratio of this hit's damage to the attacker's base damage stat; e.g. a 1200
                    // hit from a body with 300 damage gives 4, which triggers. It divides by zero
                    // if the body's damage is 0.
                    float damageRatio = damageReport.damageInfo.damage / base.body.damage;
                    // Uses greater-or-equal, so a hit of exactly four times base damage triggers.
                    if (damageRatio >= 4)
                    {
                        ProcChainMask procChainMask = damageReport.damageInfo.procChainMask;
                        procChainMask.AddProc((ProcType)19);
                        // Applies Fracture from the attacker to the victim. The duration is the
                        // Fracture dot's own tick interval, and the damage multiplier is 1.
                        DotController.InflictDot(victim.gameObject, body.gameObject, DotController.DotIndex.Fracture, DotController.GetDotDef(DotController.DotIndex.Fracture).interval, 1f, maxStacksFromAttacker);
                        // Cooldown is 15 × 0.85^(stacks − 1). For example, 1 stack gives 15 s, 2
                        // give 12.75 s and 3 give about 10.84 s.
                        body.AddTimedBuff(CrippleOnLargeHitCooldown, 15 * Mathf.Pow(0.85f, (GetStackCount()-1)));

                        // Runs after the cooldown is set, so even when ApplyWeakWard spawns
                        // nothing (wrong team, existing ward, no master), the trigger is still
                        // spent.
                        ApplyWeakWard(victim);
                    }
                }
            }

            /// <summary>
            /// Returns the same stack count that the guard at the top of DoCollapseChance checks,
            /// so it is at least 1 when the cooldown formula uses it.
            /// </summary>
            private int GetStackCount()
            {
                return stack;
            }

        }
    }
}
