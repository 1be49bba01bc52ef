using UnityEngine;

using RoR2;
using RoR2.Items;
using RoR2.Orbs;
using static IL.RoR2.Stage;
using On;
using IL;
using R2API;

namespace SeekingTheVoid {
    /// <summary>
    /// Static holder for the Razor Penny item: its definition, the gold pickup effect, display
    /// placements, texts and the on-hit behaviour.
    /// </summary>
    public static class RazorPenny {
        /// <summary>
        /// Read by the stat hook and by the behaviour's item association, so it has to be set
        /// before either one runs.
        /// </summary>
        public static ItemDef RazorPennyDef;
        public static GameObject MoneyGainPrefab;

        /// <summary>
        /// Stat hook: owning the item adds a flat 7 to crit chance, and extra stacks add nothing
        /// more, so 1 penny and 5 pennies both give +7.
        /// </summary>
        private static void RecalculateStatsAPI_GetStatCoefficients(CharacterBody sender, RecalculateStatsAPI.StatHookEventArgs args) { // handles crit stat additions for Razor Penny
            // Bodies without an inventory carry no items, so they get nothing and are skipped.
            if (!sender.inventory) { // checks if the character has an inventory
                return;
            }

            //Razor Penny Check
            int RazorPennyCount = sender.inventory.GetItemCountEffective(RazorPennyDef.itemIndex);
            // A zero count adds nothing. Stacks only raise the gold paid, not the crit bonus.
            if (RazorPennyCount > 0) {
                args.critAdd += 7;
            }
        }

        /// <summary>
        /// Builds the per-character display rules. Each key is a model name, and a model missing
        /// from this list simply shows no penny on that character.
        /// </summary>
        public static ItemDisplayRuleDict ItemDisplayTransformations() {
            var IDR = new ItemDisplayRuleDict(null);

            // Every entry parents the same prefab to a named bone. localPos, localAngles and
            // localScale are relative to that bone, so a wrong childName hides the display.
            IDR.Add("mdlRailGunner", new ItemDisplayRule[] {
            new ItemDisplayRule()
            {
                ruleType = ItemDisplayRuleType.ParentedPrefab,
                followerPrefab = SeekingTheVoid.SeekingTheVoidAssets.LoadAsset<GameObject>("RazorPenny.prefab"),
                childName = "Backpack",
                localPos = new Vector3(-0.27356F, 0.22520F, -0.15400F),
                localAngles = new Vector3(34.11581F, 55.09098F, 51.73000F),
                localScale = new Vector3(0.3F, 0.3F, 0.3F)
                }
            });

            IDR.Add("mdlCommandoDualies", new ItemDisplayRule[] {
            new ItemDisplayRule()
            {
                ruleType = ItemDisplayRuleType.ParentedPrefab,
                followerPrefab = SeekingTheVoid.SeekingTheVoidAssets.LoadAsset<GameObject>("RazorPenny.prefab"),
                childName = "UpperArmL",
                localPos = new Vector3(0.07009F, 0.39950F, 0.02139F),
                localAngles = new Vector3(51.00508F, 227.09940F, 168.49320F),
                localScale = new Vector3(0.3F, 0.3F, 0.3F)
                }
            });

            IDR.Add("mdlHuntress", new ItemDisplayRule[] {
            new ItemDisplayRule()
            {
                ruleType = ItemDisplayRuleType.ParentedPrefab,
                followerPrefab = SeekingTheVoid.SeekingTheVoidAssets.LoadAsset<GameObject>("RazorPenny.prefab"),
                childName = "Pelvis",
                localPos = new Vector3(0.18543F, -0.04743F, 0.05304F),
                localAngles = new Vector3(17.80074F, 46.31346F, 263.49860F),
                localScale = new Vector3(0.3F, 0.3F, 0.3F)
                }
            });

            IDR.Add("mdlBandit2", new ItemDisplayRule[] {
            new ItemDisplayRule()
            {
                ruleType = ItemDisplayRuleType.ParentedPrefab,
                followerPrefab = SeekingTheVoid.SeekingTheVoidAssets.LoadAsset<GameObject>("RazorPenny.prefab"),
                childName = "Pelvis",
                localPos = new Vector3(0.18913F, -0.03552F, -0.06692F),
                localAngles = new Vector3(38.06308F, 52.30616F, 202.62070F),
                localScale = new Vector3(0.3F, 0.3F, 0.3F)
                }
            });

            // This model uses scale 3 instead of 0.3, so the prefab needs ten times the size to
            // look right on it.
            IDR.Add("mdlToolbot", new ItemDisplayRule[] {
            new ItemDisplayRule()
            {
                ruleType = ItemDisplayRuleType.ParentedPrefab,
                followerPrefab = SeekingTheVoid.SeekingTheVoidAssets.LoadAsset<GameObject>("RazorPenny.prefab"),
                childName = "Hip",
                localPos = new Vector3(-0.68692F, -0.12292F, -0.76982F),
                localAngles = new Vector3(300.73010F, 125.62110F, 331.60600F),
                localScale = new Vector3(3.00000F, 3.00000F, 3.00000F)
                }
            });

            IDR.Add("mdlEngi", new ItemDisplayRule[] {
            new ItemDisplayRule()
            {
                ruleType = ItemDisplayRuleType.ParentedPrefab,
                followerPrefab = SeekingTheVoid.SeekingTheVoidAssets.LoadAsset<GameObject>("RazorPenny.prefab"),
                childName = "Chest",
                localPos = new Vector3(0.00181F, 0.34032F, -0.27679F),
                localAngles = new Vector3(42.79879F, 8.28229F, 3.33728F),
                localScale = new Vector3(0.3F, 0.3F, 0.3F)
                }
            });

            IDR.Add("mdlMage", new ItemDisplayRule[] {
            new ItemDisplayRule()
            {
                ruleType = ItemDisplayRuleType.ParentedPrefab,
                followerPrefab = SeekingTheVoid.SeekingTheVoidAssets.LoadAsset<GameObject>("RazorPenny.prefab"),
                childName = "Chest",
                localPos = new Vector3(0.22407F, 0.05530F, -0.22967F),
                localAngles = new Vector3(312.21030F, 292.54660F, 0.61502F),
                localScale = new Vector3(0.3F, 0.3F, 0.3F)
                }
            });

            IDR.Add("mdlMerc", new ItemDisplayRule[] {
            new ItemDisplayRule()
            {
                ruleType = ItemDisplayRuleType.ParentedPrefab,
                followerPrefab = SeekingTheVoid.SeekingTheVoidAssets.LoadAsset<GameObject>("RazorPenny.prefab"),
                childName = "UpperArmL",
                localPos = new Vector3(0.05402F, -0.01413F, -0.05768F),
                localAngles = new Vector3(324.40290F, 216.53610F, 155.41750F),
                localScale = new Vector3(0.30000F, 0.30000F, 0.30000F)
                }
            });

            IDR.Add("mdlLoader", new ItemDisplayRule[] {
            new ItemDisplayRule()
            {
                ruleType = ItemDisplayRuleType.ParentedPrefab,
                followerPrefab = SeekingTheVoid.SeekingTheVoidAssets.LoadAsset<GameObject>("RazorPenny.prefab"),
                childName = "MechBase",
                localPos = new Vector3(-0.00482F, 0.48952F, -0.14050F),
                localAngles = new Vector3(20.56559F, 319.64100F, 31.04041F),
                localScale = new Vector3(0.30000F, 0.30000F, 0.30000F)
                }
            });

            IDR.Add("mdlCaptain", new ItemDisplayRule[] {
            new ItemDisplayRule()
            {
                ruleType = ItemDisplayRuleType.ParentedPrefab,
                followerPrefab = SeekingTheVoid.SeekingTheVoidAssets.LoadAsset<GameObject>("RazorPenny.prefab"),
                childName = "Stomach",
                localPos = new Vector3(-0.16847F, 0.12629F, 0.12408F),
                localAngles = new Vector3(285.86500F, 163.12900F, 53.06815F),
                localScale = new Vector3(0.30000F, 0.30000F, 0.30000F)
            }
        });

        IDR.Add("mdlVoidSurvivor", new ItemDisplayRule[] {
            new ItemDisplayRule()
            {
                ruleType = ItemDisplayRuleType.ParentedPrefab,
                followerPrefab = SeekingTheVoid.SeekingTheVoidAssets.LoadAsset<GameObject>("RazorPenny.prefab"),
                childName = "ForeArmL",
                localPos = new Vector3(0.08556F, -0.01749F, 0.01920F),
                localAngles = new Vector3(11.09823F, 241.81750F, 28.03457F),
                localScale = new Vector3(0.30000F, 0.30000F, 0.30000F)
            }
        });

        IDR.Add("mdlSeeker", new ItemDisplayRule[] {
            new ItemDisplayRule()
            {
                ruleType = ItemDisplayRuleType.ParentedPrefab,
                followerPrefab = SeekingTheVoid.SeekingTheVoidAssets.LoadAsset<GameObject>("RazorPenny.prefab"),
                childName = "LowerArmL",
                localPos = new Vector3(-0.07530F, 0.10456F, -0.02496F),
                localAngles = new Vector3(29.59687F, 87.57333F, 189.99380F),
                localScale = new Vector3(0.30000F, 0.30000F, 0.30000F)
            }
        });

        IDR.Add("mdlDroneTech", new ItemDisplayRule[] {
            new ItemDisplayRule()
            {
                ruleType = ItemDisplayRuleType.ParentedPrefab,
                followerPrefab = SeekingTheVoid.SeekingTheVoidAssets.LoadAsset<GameObject>("RazorPenny.prefab"),
                childName = "LowerArmL",
                localPos = new Vector3(-0.09707F, 0.06112F, -0.02210F),
                localAngles = new Vector3(37.58004F, 69.06066F, 341.66640F),
                localScale = new Vector3(0.30000F, 0.30000F, 0.30000F)
            }
        });

        // This model uses scale 0.075, a quarter of the usual 0.3.
        IDR.Add("mdlDrifter", new ItemDisplayRule[] {
            new ItemDisplayRule()
            {
                ruleType = ItemDisplayRuleType.ParentedPrefab,
                followerPrefab = SeekingTheVoid.SeekingTheVoidAssets.LoadAsset<GameObject>("RazorPenny.prefab"),
                childName = "UpperArmR",
                localPos = new Vector3(-0.11092F, 0.14737F, 0.00301F),
                localAngles = new Vector3(301.76560F, 344.27590F, 125.79510F),
                localScale = new Vector3(0.07500F, 0.07500F, 0.07500F)
            }
        });

        IDR.Add("mdlAcolyteUnion", new ItemDisplayRule[] {
            new ItemDisplayRule()
            {
                ruleType = ItemDisplayRuleType.ParentedPrefab,
                followerPrefab = SeekingTheVoid.SeekingTheVoidAssets.LoadAsset<GameObject>("RazorPenny.prefab"),
                childName = "HandR",
                localPos = new Vector3(0.13545F, 0.01318F, -0.10730F),
                localAngles = new Vector3(349.64600F, 283.44930F, 328.27840F),
                localScale = new Vector3(0.30000F, 0.30000F, 0.30000F)
            }
        });

        IDR.Add("mdlEnforcer", new ItemDisplayRule[] {
            new ItemDisplayRule()
            {
                ruleType = ItemDisplayRuleType.ParentedPrefab,
                followerPrefab = SeekingTheVoid.SeekingTheVoidAssets.LoadAsset<GameObject>("RazorPenny.prefab"),
                childName = "UpperArmL",
                localPos = new Vector3(-0.10996F, 0.00966F, 0.14652F),
                localAngles = new Vector3(24.57791F, 69.82506F, 32.16931F),
                localScale = new Vector3(0.30000F, 0.30000F, 0.30000F)
            }
        });

            // The dictionary holds one rule per model. Adding the same model key twice would throw
            // instead of replacing the first rule.
            return IDR;
        }

        /// <summary>
        /// Registers the item's texts. The token keys must match the tokens the item definition
        /// refers to, or the game shows the raw keys.
        /// </summary>
        public static void CreateLang() {
            LanguageAPI.Add("SEEKINTHEVOID_RAZORPENNY_NAME", "Razor Penny");
            LanguageAPI.Add("SEEKINTHEVOID_RAZORPENNY_LORE", $"<style=cMono>" +
                $"//--AUTO-TRANSCRIPTION FROM UES [Redacted]--//</style>\r\n\r\n" +
                $"\"Hey, doesn't this one look kinda familiar?\"\r\n\r\n" +
                $"\"What?\"\r\n\r\n" +
                $"\"I mean, I swear we've had coins like this before. In the past.\"\r\n\r\n" +
                $"\"It's a damn metal circle. Of course it's gonna look like a coin.\"\r\n\r\n" +
                $"\"Well yeah, but...\"\r\n\r\n" +
                $"\"And why the hell is it so sharp? You'll cut yourself on that.\"\r\n\r\n" +
                $"\"No I wont?\"\r\n\r\n" +
                $"\"...\"\r\n\r\n" +
                $"\"...Ah, shit...\"\r\n\r\n" +
                $"\"You cut yourself. Didn't you.\"");
            LanguageAPI.Add("SEEKINTHEVOID_RAZORPENNY_PICKUP", "Gain a small critical chance to strike. Critical strikes drop gold. <style=cIsVoid>Corrupts all Roll of Pennies</style>.");
            // The 7% figure here has to be kept in step with the critAdd value in the stat hook.
            LanguageAPI.Add("SEEKINTHEVOID_RAZORPENNY_DESC", $"Gain <style=cIsDamage>7%</style> <style=cIsDamage>critical strike</style> chance. Critical strikes drop <style=cIsUtility>1</style> <style=cStack>(+1 per stack)</style> gold. <style=cIsUtility>Scales over time.</style> <style=cIsVoid>Corrupts all Roll of Pennies</style>.");
        }

        /// <summary>
        /// Per-body item behaviour. It runs only on the server, as the ItemDefAssociation below
        /// sets, so the gold is always granted by the server.
        /// </summary>
        public class RazorPennyBehavior : BaseItemBodyBehavior, IOnDamageDealtServerReceiver {

            /// <summary>
            /// Tells the base behaviour which item it tracks. Its stack follows that item's count
            /// on the body.
            /// </summary>
            [ItemDefAssociation(useOnServer = true, useOnClient = false)]
            private static ItemDef GetItemDef() {
                return RazorPenny.RazorPennyDef;
            }

            public void OnDamageDealtServer(DamageReport damageReport) {
                // Skips hits that deal no damage and damage-over-time ticks, so bleeds and burns
                // never pay gold.
                if (stack <= 0 || damageReport.damageDealt <= 0f || damageReport.damageInfo.damageType.damageType.HasFlag(DamageType.DoT)) {
                    return;
                }

                // Only critical hits can pay out.
                if (!damageReport.damageInfo.crit) {
                    return;
                }

                // success check
                if (Util.CheckRoll(100f * damageReport.damageInfo.procCoefficient, damageReport.attackerMaster)) {
                    // Base gold per stack before difficulty scaling.
                    int moneyCount = 1;

                    GoldOrb goldOrb = new GoldOrb();
                    goldOrb.origin = damageReport.damageInfo.position;
                    // The orb flies to the item holder, so the holder collects the gold.
                    goldOrb.target = base.body.mainHurtBox;
                    // Gold equals stacks x 1 x difficultyCoefficient, truncated by the uint cast.
                    // For example, 3 stacks at a coefficient of 2.6 gives 7.8, which becomes 7.
                    // One stack with a coefficient under 1 gives 0.
                    goldOrb.goldAmount = (uint) ((GetStackCount() * moneyCount) * Run.instance.difficultyCoefficient);
                    OrbManager.instance.AddOrb(goldOrb);

                    // The final true argument sends the effect to clients, since this code runs on
                    // the server.
                    EffectManager.SimpleImpactEffect(RazorPenny.MoneyGainPrefab, damageReport.damageInfo.position, Vector3.up, true);
                }
            }

            private int GetStackCount() {
                return stack;
            }
        }
    }
}
