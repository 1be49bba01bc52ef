using R2API;
using R2API.Networking;
using R2API.Networking.Interfaces;
using RoR2;
using UnityEngine;

namespace SeekingTheVoid
{
    public static class CoastalCoral
    {
        public static ItemDef CoastalCoralDef;
        public static BuffDef coralJump;

        /// <summary>
        /// Set from the config before Init. A holder keeps up to baseJumps + stackJumps per extra
        /// stack charges, and an extra jump spends costToJump of them.
        /// </summary>
        public static int baseJumps, stackJumps, costToJump;

        public static GameObject CCPickupOrb, CCPickupVFX, CCSpawnVFX;

        public static void Init()
        {
            // The jump charges: one stack per charge.
            coralJump = ScriptableObject.CreateInstance<BuffDef>();
            coralJump.name = "Coastal Coral Charge";
            coralJump.iconSprite = SeekingTheVoidAssets.LoadAsset<Sprite>("CoastalCoralBuff.png");
            coralJump.canStack = true;
            coralJump.isCooldown = false;
            coralJump.buffColor = Color.white;
            coralJump.isHidden = false;
            coralJump.isDebuff = false;
            ContentAddition.AddBuffDef(coralJump);

            CoastalCoralDef = ScriptableObject.CreateInstance<ItemDef>();
            CoastalCoralDef.name = "CoastalCoral";
            CoastalCoralDef.nameToken = "SEEKINTHEVOID_COASTALCORAL_NAME";
            CoastalCoralDef.pickupToken = "SEEKINTHEVOID_COASTALCORAL_PICKUP";
            CoastalCoralDef.descriptionToken = "SEEKINTHEVOID_COASTALCORAL_DESC";
            CoastalCoralDef.deprecatedTier = ItemTier.VoidTier2;
            CoastalCoralDef.pickupIconSprite = SeekingTheVoidAssets.LoadAsset<Sprite>("CoastalCoralIcon.png");
            CoastalCoralDef.pickupModelPrefab = SeekingTheVoidAssets.LoadAsset<GameObject>("CoastalCoral.prefab");
            ItemAPI.Add(new CustomItem(CoastalCoralDef, ItemDisplayTransformations()));

            // The orb that a ground jump raises. It is registered for the network once it holds
            // all of its parts.
            CCPickupOrb = PrefabAPI.InstantiateClone(SeekingTheVoidAssets.LoadAsset<GameObject>("CoastalCoralOrb.prefab"), "CoastalCoralOrb", false);
            CCPickupOrb.AddComponent<CoastalCoralPickup>();
            CCPickupOrb.AddComponent<DestroyOnTimer>().duration = 60f;
            CCPickupOrb.AddComponent<SphereCollider>().isTrigger = true;
            PrefabAPI.RegisterNetworkPrefab(CCPickupOrb);

            CCPickupVFX = SeekingTheVoidAssets.LoadAsset<GameObject>("CoastalCoralPickupVFX.prefab");
            CCSpawnVFX = SeekingTheVoidAssets.LoadAsset<GameObject>("CoastalCoralSpawnVFX.prefab");
            ContentAddition.AddEffect(CCPickupVFX);
            ContentAddition.AddEffect(CCSpawnVFX);

            On.EntityStates.GenericCharacterMain.ProcessJump += GenericCharacterMain_ProcessJump;
            CreateLang();
        }

        /// <summary>
        /// Runs where the body has authority. A ground jump by a holder asks the server for an orb
        /// and then jumps as usual. A holder out of jumps with enough charges jumps once more and
        /// asks the server to take the charges. Anything else is the usual jump.
        /// </summary>
        private static void GenericCharacterMain_ProcessJump(On.EntityStates.GenericCharacterMain.orig_ProcessJump orig, EntityStates.GenericCharacterMain self)
        {
            CharacterBody body = self.characterBody;
            if (self.hasCharacterMotor && self.jumpInputReceived && body && body.inventory && body.inventory.GetItemCount(CoastalCoralDef) > 0)
            {
                int charges = body.GetBuffCount(coralJump);
                if (self.characterMotor.isGrounded)
                {
                    new SpawnShitMessage(body.transform.position, body.netId).Send(NetworkDestination.Server);
                }
                else if (self.characterMotor.jumpCount >= body.maxJumpCount && charges >= costToJump)
                {
                    EntityStates.GenericCharacterMain.ApplyJumpVelocity(self.characterMotor, body, 1f, 1f);
                    new ClientBuffMessage(body.netId, coralJump.buffIndex, charges - costToJump).Send(NetworkDestination.Server);
                    return;
                }
            }
            orig(self);
        }

        /// <summary>
        /// One default rule, so every body model shows the coral. Its CoastalCoralDisplayUpdater
        /// brightens the coral as the charges grow.
        /// </summary>
        public static ItemDisplayRuleDict ItemDisplayTransformations()
        {
            GameObject display = PrefabAPI.InstantiateClone(SeekingTheVoidAssets.LoadAsset<GameObject>("CoastalCoral.prefab"), "CoastalCoralDisplay", false);
            display.AddComponent<CoastalCoralDisplayUpdater>();
            return new ItemDisplayRuleDict(new ItemDisplayRule[]
            {
                new ItemDisplayRule
                {
                    ruleType = ItemDisplayRuleType.ParentedPrefab,
                    followerPrefab = display,
                    childName = "Chest",
                    localPos = new Vector3(0f, 0.2f, -0.2f),
                    localAngles = Vector3.zero,
                    localScale = new Vector3(0.2f, 0.2f, 0.2f)
                }
            });
        }

        /// <summary>
        /// The numbers are the config's defaults, as plain text.
        /// </summary>
        public static void CreateLang()
        {
            LanguageAPI.Add("SEEKINTHEVOID_COASTALCORAL_NAME", "Coastal Coral");
            LanguageAPI.Add("SEEKINTHEVOID_COASTALCORAL_PICKUP", "Jumping from the ground raises a coral orb that holds a jump charge. Spend charges to jump again in mid-air.");
            LanguageAPI.Add("SEEKINTHEVOID_COASTALCORAL_DESC", "Jumping from the ground raises a <style=cIsUtility>coral orb</style>. Touching it gives a <style=cIsUtility>jump charge</style>, holding up to <style=cIsUtility>2</style> <style=cStack>(+2 per stack)</style>. Out of jumps, spend <style=cIsUtility>2</style> charges to <style=cIsUtility>jump again</style>.");
        }
    }
}
