/*
 * Defines a void tier-1 item: its stat bonus, its gold payout on critical hits, how it is shown on
 * survivors, and its text. Init builds the ItemDef, registers it with its display rules, declares
 * that Roll of Pennies turns into it, loads the coin effect, hooks stat recalculation and
 * registers the text. While the item is held, the stat hook adds flat crit chance, and a
 * server-only body behavior turns qualifying critical hits into gold orbs sent back to the holder.
 * The stat hook and the behavior both read the static RazorPennyDef that Init sets, so Init must
 * run before either can work.
 */
using RoR2;
using RoR2.Items;
using HG;
using UnityEngine;
using System.Runtime.CompilerServices;
using RoR2.Orbs;
using R2API;
using UnityEngine.AddressableAssets;

namespace SeekingTheVoid
{
    public static class RazorPenny
    {
        /// <summary>
        /// Created in Init and read by the stat hook, the behavior's item association and the
        /// corruption pair; it is null until Init runs.
        /// </summary>
        public static ItemDef RazorPennyDef;
        /// <summary>
        /// Coin impact effect, loaded once in Init and played at every hit that pays out gold.
        /// </summary>
        public static GameObject MoneyGainPrefab;

        public static void Init()
        {
            // The def must exist before the registration and the relationship pair below, because
            // both reference it.
            RazorPennyDef = ScriptableObject.CreateInstance<ItemDef>();
            RazorPennyDef.name = "RazorPenny";
            // These four tokens are the keys CreateLang fills in, so renaming one here needs the
            // same change there.
            RazorPennyDef.nameToken = "SEEKINTHEVOID_RAZORPENNY_NAME";
            RazorPennyDef.pickupToken = "SEEKINTHEVOID_RAZORPENNY_PICKUP";
            RazorPennyDef.descriptionToken = "SEEKINTHEVOID_RAZORPENNY_DESC";
            RazorPennyDef.loreToken = "SEEKINTHEVOID_RAZORPENNY_LORE";
            RazorPennyDef.deprecatedTier = ItemTier.VoidTier1;
            RazorPennyDef.pickupIconSprite = SeekingTheVoidAssets.LoadAsset<Sprite>("RazorPennyIcon.png");
            RazorPennyDef.pickupModelPrefab = SeekingTheVoidAssets.LoadAsset<GameObject>("RazorPenny.prefab");
            // Registers the item together with the per-model display rules built by
            // ItemDisplayTransformations.
            ItemAPI.Add(new CustomItem(RazorPennyDef, ItemDisplayTransformations()));

            // "Corrupts all Roll of Pennies": the game turns a held Roll of Pennies into this item.
            ItemRelationshipProvider corruption = ScriptableObject.CreateInstance<ItemRelationshipProvider>();
            // WaitForCompletion blocks until the asset has loaded, so Init returns with the
            // relationship fully built.
            corruption.relationshipType = Addressables.LoadAssetAsync<ItemRelationshipType>("RoR2/DLC1/Common/ContagiousItem.asset").WaitForCompletion();
            // In each pair, itemDef1 is the item that gets replaced and itemDef2 is the item it
            // becomes.
            corruption.relationships = new[] { new ItemDef.Pair { itemDef1 = Addressables.LoadAssetAsync<ItemDef>("RoR2/DLC1/GoldOnHurt/GoldOnHurt.asset").WaitForCompletion(), itemDef2 = RazorPennyDef } };
            ContentAddition.AddItemRelationshipProvider(corruption);

            // Loaded once here and reused for every payout effect, rather than looked up on each
            // hit.
            MoneyGainPrefab = Addressables.LoadAssetAsync<GameObject>("RoR2/Base/Common/VFX/CoinImpact.prefab").WaitForCompletion();
            // Runs each time a body's stats are recomputed.
            RecalculateStatsAPI.GetStatCoefficients += RecalculateStatsAPI_GetStatCoefficients;
            CreateLang();
        }

        /// <summary>
        /// Adds a flat 7 to crit chance whenever at least one effective stack is held. One stack
        /// and ten stacks both give 7, unlike the gold payout, which grows with stack count.
        /// </summary>
        private static void RecalculateStatsAPI_GetStatCoefficients(CharacterBody sender, RecalculateStatsAPI.StatHookEventArgs args)
        {
            // A body with no inventory cannot hold the item and gets no bonus.
            if (!sender.inventory)
            {
                return;
            }
            int itemCount = sender.inventory.GetItemCountEffective(RazorPennyDef.itemIndex);
            if (itemCount > 0)
            {
                args.critAdd += 7;
            }
        }
        /// <summary>
        /// The base class attaches this behavior to bodies that carry the item and keeps stack
        /// equal to the body's count of it.
        /// </summary>
        public class RazorPennyBehavior : BaseItemBodyBehavior, IOnDamageDealtServerReceiver
        {
            /// <summary>
            /// The association limits the behavior to the server, so no instance exists on clients
            /// and gold is paid only from the server.
            /// </summary>
            [ItemDefAssociation(useOnServer = true, useOnClient = false)]
            private static ItemDef GetItemDef()
            {
                return RazorPenny.RazorPennyDef;
            }

            /// <summary>
            /// Runs for each damage report this body deals.
            /// </summary>
            public void OnDamageDealtServer(DamageReport damageReport)
            {
                // Ignores hits that deal no damage and damage-over-time ticks, so ticking damage
                // never pays out.
                if (!(this.stack > 0 && damageReport.damageDealt > 0f && !damageReport.damageInfo.damageType.damageType.HasFlag(DamageType.DoT)))
                {
                    return;
                }

                // Only critical hits can pay gold; the crit chance added by the stat hook makes
                // them more frequent.
                if(!damageReport.damageInfo.crit)
                {
                    return;
                }

                // The roll chance is 100 times the proc coefficient. A hit with coefficient 0.5
                // rolls at 50 percent and one with 1 rolls at 100, with the attacker master's luck
                // applied by the roll.
                bool canDropGold = Util.CheckRoll(100f * damageReport.damageInfo.procCoefficient, damageReport.attackerMaster);
                if (canDropGold)
                {
                    // Gold per stack before difficulty scaling.
                    float singleItemGoldReward = 1;
                    GoldOrb singleItemBonusGoldOrb = new GoldOrb();
                    singleItemBonusGoldOrb.origin = damageReport.damageInfo.position;
                    // The orb flies to the holder's main hurt box, so the holder is the one who
                    // collects the gold.
                    singleItemBonusGoldOrb.target = body.mainHurtBox;
                    // The uint cast truncates the product. Three stacks at difficulty coefficient
                    // 2.5 give 3 * 1 * 2.5 = 7.5, paid as 7 gold; one stack at coefficient 0.9
                    // gives 0.
                    singleItemBonusGoldOrb.goldAmount = (uint)(GetStackCount() * singleItemGoldReward * Run.instance.difficultyCoefficient);
                    // The orb manager moves the orb and awards the gold when it arrives.
                    OrbManager.instance.AddOrb(singleItemBonusGoldOrb);
                    // The final true sends the effect over the network, so clients see it even
                    // though this code runs only on the server.
                    EffectManager.SimpleImpactEffect(MoneyGainPrefab, damageReport.damageInfo.position, Vector3.up, true);
                }
            }

            /// <summary>
            /// Gives the payout the base class's current stack count.
            /// </summary>
            private int GetStackCount()
            {
                return stack;
            }
        }
        /// <summary>
        /// Maps each body model name to one rule that parents the item's prefab to a named child
        /// transform with the given offset, rotation and scale. Models not listed here show no
        /// item.
        /// </summary>
        public static ItemDisplayRuleDict ItemDisplayTransformations()
        {
            // Built with null instead of a default rule array, so only the entries added below
            // carry rules.
            ItemDisplayRuleDict itemDisplayRuleDict = new ItemDisplayRuleDict(null);
            // Keys are body model names; each entry attaches one copy of the item's prefab to that
            // model.
            itemDisplayRuleDict.Add("mdlRailGunner", new ItemDisplayRule[]
            {
                    new ItemDisplayRule
                    {
                        followerPrefab = SeekingTheVoidAssets.LoadAsset<GameObject>("RazorPenny.prefab"),
                        childName = "Backpack",
                        localPos = new Vector3(-0.27356f, 0.2252f, -0.154f),
                        localAngles = new Vector3(34.11581f, 55.09098f, 51.73f),
                        localScale = new Vector3(0.3f, 0.3f, 0.3f),
                        ruleType = ItemDisplayRuleType.ParentedPrefab,
                    }
            });
            itemDisplayRuleDict.Add("mdlCommandoDualies", new ItemDisplayRule[]
            {
                    new ItemDisplayRule
                    {
                        followerPrefab = SeekingTheVoidAssets.LoadAsset<GameObject>("RazorPenny.prefab"),
                        childName = "UpperArmL",
                        localPos = new Vector3(0.07009f, 0.3995f, 0.02139f),
                        localAngles = new Vector3(51.00508f, 227.0994f, 168.4932f),
                        localScale = new Vector3(0.3f, 0.3f, 0.3f),
                        ruleType = ItemDisplayRuleType.ParentedPrefab,
                    }
            });
            itemDisplayRuleDict.Add("mdlHuntress", new ItemDisplayRule[]
            {
                    new ItemDisplayRule
                    {
                        followerPrefab = SeekingTheVoidAssets.LoadAsset<GameObject>("RazorPenny.prefab"),
                        childName = "Pelvis",
                        localPos = new Vector3(0.18543f, -0.04743f, 0.05304f),
                        localAngles = new Vector3(17.80074f, 46.31346f, 263.4986f),
                        localScale = new Vector3(0.3f, 0.3f, 0.3f),
                        ruleType = ItemDisplayRuleType.ParentedPrefab,
                    }
            });
            itemDisplayRuleDict.Add("mdlBandit2", new ItemDisplayRule[]
            {
                    new ItemDisplayRule
                    {
                        followerPrefab = SeekingTheVoidAssets.LoadAsset<GameObject>("RazorPenny.prefab"),
                        childName = "Pelvis",
                        localPos = new Vector3(0.18913f, -0.03552f, -0.06692f),
                        localAngles = new Vector3(38.06308f, 52.30616f, 202.6207f),
                        localScale = new Vector3(0.3f, 0.3f, 0.3f),
                        ruleType = ItemDisplayRuleType.ParentedPrefab,
                    }
            });
            // This model uses scale 3, where most entries use 0.3.
            itemDisplayRuleDict.Add("mdlToolbot", new ItemDisplayRule[]
            {
                    new ItemDisplayRule
                    {
                        followerPrefab = SeekingTheVoidAssets.LoadAsset<GameObject>("RazorPenny.prefab"),
                        childName = "Hip",
                        localPos = new Vector3(-0.68692f, -0.12292f, -0.76982f),
                        localAngles = new Vector3(300.7301f, 125.6211f, 331.606f),
                        localScale = new Vector3(3f, 3f, 3f),
                        ruleType = ItemDisplayRuleType.ParentedPrefab,
                    }
            });
            itemDisplayRuleDict.Add("mdlEngi", new ItemDisplayRule[]
            {
                    new ItemDisplayRule
                    {
                        followerPrefab = SeekingTheVoidAssets.LoadAsset<GameObject>("RazorPenny.prefab"),
                        childName = "Chest",
                        localPos = new Vector3(0.00181f, 0.34032f, -0.27679f),
                        localAngles = new Vector3(42.79879f, 8.28229f, 3.33728f),
                        localScale = new Vector3(0.3f, 0.3f, 0.3f),
                        ruleType = ItemDisplayRuleType.ParentedPrefab,
                    }
            });
            itemDisplayRuleDict.Add("mdlMage", new ItemDisplayRule[]
            {
                    new ItemDisplayRule
                    {
                        followerPrefab = SeekingTheVoidAssets.LoadAsset<GameObject>("RazorPenny.prefab"),
                        childName = "Chest",
                        localPos = new Vector3(0.22407f, 0.0553f, -0.22967f),
                        localAngles = new Vector3(312.2103f, 292.5466f, 0.61502f),
                        localScale = new Vector3(0.3f, 0.3f, 0.3f),
                        ruleType = ItemDisplayRuleType.ParentedPrefab,
                    }
            });
            itemDisplayRuleDict.Add("mdlMerc", new ItemDisplayRule[]
            {
                    new ItemDisplayRule
                    {
                        followerPrefab = SeekingTheVoidAssets.LoadAsset<GameObject>("RazorPenny.prefab"),
                        childName = "UpperArmL",
                        localPos = new Vector3(0.05402f, -0.01413f, -0.05768f),
                        localAngles = new Vector3(324.4029f, 216.5361f, 155.4175f),
                        localScale = new Vector3(0.3f, 0.3f, 0.3f),
                        ruleType = ItemDisplayRuleType.ParentedPrefab,
                    }
            });
            itemDisplayRuleDict.Add("mdlLoader", new ItemDisplayRule[]
            {
                    new ItemDisplayRule
                    {
                        followerPrefab = SeekingTheVoidAssets.LoadAsset<GameObject>("RazorPenny.prefab"),
                        childName = "MechBase",
                        localPos = new Vector3(-0.00482f, 0.48952f, -0.1405f),
                        localAngles = new Vector3(20.56559f, 319.641f, 31.04041f),
                        localScale = new Vector3(0.3f, 0.3f, 0.3f),
                        ruleType = ItemDisplayRuleType.ParentedPrefab,
                    }
            });
            itemDisplayRuleDict.Add("mdlCaptain", new ItemDisplayRule[]
            {
                    new ItemDisplayRule
                    {
                        followerPrefab = SeekingTheVoidAssets.LoadAsset<GameObject>("RazorPenny.prefab"),
                        childName = "Stomach",
                        localPos = new Vector3(-0.16847f, 0.12629f, 0.12408f),
                        localAngles = new Vector3(285.865f, 163.129f, 53.06815f),
                        localScale = new Vector3(0.3f, 0.3f, 0.3f),
                        ruleType = ItemDisplayRuleType.ParentedPrefab,
                    }
            });
            itemDisplayRuleDict.Add("mdlVoidSurvivor", new ItemDisplayRule[]
            {
                    new ItemDisplayRule
                    {
                        followerPrefab = SeekingTheVoidAssets.LoadAsset<GameObject>("RazorPenny.prefab"),
                        childName = "ForeArmL",
                        localPos = new Vector3(0.08556f, -0.01749f, 0.0192f),
                        localAngles = new Vector3(11.09823f, 241.8175f, 28.03457f),
                        localScale = new Vector3(0.3f, 0.3f, 0.3f),
                        ruleType = ItemDisplayRuleType.ParentedPrefab,
                    }
            });
            itemDisplayRuleDict.Add("mdlSeeker", new ItemDisplayRule[]
            {
                    new ItemDisplayRule
                    {
                        followerPrefab = SeekingTheVoidAssets.LoadAsset<GameObject>("RazorPenny.prefab"),
                        childName = "LowerArmL",
                        localPos = new Vector3(-0.0753f, 0.10456f, -0.02496f),
                        localAngles = new Vector3(29.59687f, 87.57333f, 189.9938f),
                        localScale = new Vector3(0.3f, 0.3f, 0.3f),
                        ruleType = ItemDisplayRuleType.ParentedPrefab,
                    }
            });
            itemDisplayRuleDict.Add("mdlDroneTech", new ItemDisplayRule[]
            {
                    new ItemDisplayRule
                    {
                        followerPrefab = SeekingTheVoidAssets.LoadAsset<GameObject>("RazorPenny.prefab"),
                        childName = "LowerArmL",
                        localPos = new Vector3(-0.09707f, 0.06112f, -0.0221f),
                        localAngles = new Vector3(37.58004f, 69.06066f, 341.6664f),
                        localScale = new Vector3(0.3f, 0.3f, 0.3f),
                        ruleType = ItemDisplayRuleType.ParentedPrefab,
                    }
            });
            // Scaled down to 0.075, the smallest scale among the entries.
            itemDisplayRuleDict.Add("mdlDrifter", new ItemDisplayRule[]
            {
                    new ItemDisplayRule
                    {
                        followerPrefab = SeekingTheVoidAssets.LoadAsset<GameObject>("RazorPenny.prefab"),
                        childName = "UpperArmR",
                        localPos = new Vector3(-0.11092f, 0.14737f, 0.00301f),
                        localAngles = new Vector3(301.7656f, 344.2759f, 125.7951f),
                        localScale = new Vector3(0.075f, 0.075f, 0.075f),
                        ruleType = ItemDisplayRuleType.ParentedPrefab,
                    }
            });
            itemDisplayRuleDict.Add("mdlAcolyteUnion", new ItemDisplayRule[]
            {
                    new ItemDisplayRule
                    {
                        followerPrefab = SeekingTheVoidAssets.LoadAsset<GameObject>("RazorPenny.prefab"),
                        childName = "HandR",
                        localPos = new Vector3(0.13545f, 0.01318f, -0.1073f),
                        localAngles = new Vector3(349.646f, 283.4493f, 328.2784f),
                        localScale = new Vector3(0.3f, 0.3f, 0.3f),
                        ruleType = ItemDisplayRuleType.ParentedPrefab,
                    }
            });
            itemDisplayRuleDict.Add("mdlEnforcer", new ItemDisplayRule[]
            {
                    new ItemDisplayRule
                    {
                        followerPrefab = SeekingTheVoidAssets.LoadAsset<GameObject>("RazorPenny.prefab"),
                        childName = "UpperArmL",
                        localPos = new Vector3(-0.10996f, 0.00966f, 0.14652f),
                        localAngles = new Vector3(24.57791f, 69.82506f, 32.16931f),
                        localScale = new Vector3(0.3f, 0.3f, 0.3f),
                        ruleType = ItemDisplayRuleType.ParentedPrefab,
                    }
            });
            // Init hands the returned dictionary to the CustomItem.
            return itemDisplayRuleDict;
        }
        /// <summary>
        /// Registers English text for the four tokens set on the ItemDef in Init.
        /// </summary>
        public static void CreateLang()
        {
            LanguageAPI.Add("SEEKINTHEVOID_RAZORPENNY_NAME", "Razor Penny");
            LanguageAPI.Add("SEEKINTHEVOID_RAZORPENNY_LORE", "<style=cMono>//--AUTO-TRANSCRIPTION FROM UES [Redacted]--//</style>\r\n\r\n\"Hey, doesn't this one look kinda familiar?\"\r\n\r\n\"What?\"\r\n\r\n\"I mean, I swear we've had coins like this before. In the past.\"\r\n\r\n\"It's a damn metal circle. Of course it's gonna look like a coin.\"\r\n\r\n\"Well yeah, but...\"\r\n\r\n\"And why the hell is it so sharp? You'll cut yourself on that.\"\r\n\r\n\"No I wont?\"\r\n\r\n\"...\"\r\n\r\n\"...Ah, shit...\"\r\n\r\n\"You cut yourself. Didn't you.\"");
            // The figures in this text have to match the code: 7 matches the stat hook, 1 per
            // stack matches the orb's per-stack gold, and the scaling over time comes from the
            // difficulty coefficient.
            LanguageAPI.Add("SEEKINTHEVOID_RAZORPENNY_PICKUP", "Gain a small critical chance to strike. Critical strikes drop gold. <style=cIsVoid>Corrupts all Roll of Pennies</style>.");
            LanguageAPI.Add("SEEKINTHEVOID_RAZORPENNY_DESC", "Gain <style=cIsDamage>7%</style> <style=cIsDamage>critical strike</style> chance. Critical strikes drop <style=cIsUtility>1</style> <style=cStack>(+1 per stack)</style> gold. <style=cIsUtility>Scales over time.</style> <style=cIsVoid>Corrupts all Roll of Pennies</style>.");
        }
    }
}
