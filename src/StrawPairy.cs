/*
 * Adds a boss-tier item that summons a Gup ally for its holder, limited to one at a time, and a
 * hidden marker item carried by that ally. Init registers both items, a deployable slot with a
 * limit of one, the cloned Gup and smaller Guppy bodies and masters with their spawn cards, a
 * split-death hook and the language strings. On the server, StrawPairyBehavior counts down a
 * cooldown while its holder has no Gup, then requests a spawn: full-size for player masters, Guppy
 * for anything else. It buffs the spawned ally and enters it in the slot. GupChildDecayBehavior
 * swaps the marker for HealthDecay once it sits on a Geep or Gip body, and the hook stops Guppies
 * from splitting at all.
 */
using R2API;
using RoR2;
using UnityEngine;
using R2API.Utils;
using UnityEngine.AddressableAssets;
using RoR2.Projectile;
using RoR2.Items;
using RoR2.CharacterAI;

namespace SeekingTheVoid
{
    public static class StrawPairy
    {
        /// <summary>
        /// The summoning item. StrawPairyBehavior is attached to bodies that carry it, on the
        /// server only.
        /// </summary>
        public static ItemDef StrawPairyDef;
        /// <summary>
        /// Hidden marker item handed to each summoned Gup. It only has an effect once it is on a
        /// Geep or Gip body.
        /// </summary>
        public static ItemDef GeepGipDecayDef;

        /// <summary>
        /// Filled by FindGupChildBodies and compared against in GupChildDecayBehavior.FixedUpdate
        /// to recognise the Gup's split offspring.
        /// </summary>
        public static BodyIndex geepBodyIndex;
        public static BodyIndex gipBodyIndex;

        /// <summary>
        /// Slot shared by every holder's summoned Gup. Its limit comes from GetGupCount, so each
        /// master may have one Gup in it.
        /// </summary>
        public static DeployableSlot GupDeployable;

        /// <summary>
        /// Copies of the Queen's Gland ally card that point at the cloned masters. Player holders
        /// use GupAllySpawnCard and all other holders use GuppyAllySpawnCard.
        /// </summary>
        public static SpawnCard GupAllySpawnCard;
        public static SpawnCard GuppyAllySpawnCard;

        /// <summary>
        /// Must run during content loading. SetupSpawnCard needs the asset bundle and Addressables,
        /// and the defs must exist before any behavior's GetItemDef is queried.
        /// </summary>
        public static void Init()
        {
            // Boss tier: the summon is built on the Queen's Gland ally card.
            StrawPairyDef = ScriptableObject.CreateInstance<ItemDef>();
            // Internal name for the item definition. Players see the text behind the tokens below,
            // which CreateLang registers.
            StrawPairyDef.name = "StrawPairy";
            StrawPairyDef.nameToken = "SEEKINTHEVOID_STRAWPAIRY_NAME";
            StrawPairyDef.pickupToken = "SEEKINTHEVOID_STRAWPAIRY_PICKUP";
            StrawPairyDef.descriptionToken = "SEEKINTHEVOID_STRAWPAIRY_DESC";
            StrawPairyDef.loreToken = "SEEKINTHEVOID_STRAWPAIRY_LORE";
            // Boss tier, as the comment above says. The icon and model come from the mod's own
            // asset bundle.
            StrawPairyDef.deprecatedTier = ItemTier.Boss;
            StrawPairyDef.pickupIconSprite = SeekingTheVoidAssets.LoadAsset<Sprite>("StrawPairyIcon.png");
            StrawPairyDef.pickupModelPrefab = SeekingTheVoidAssets.LoadAsset<GameObject>("StrawPairy.prefab");
            // Registered with the per-survivor display rules, so the pickup model appears on the
            // listed character models.
            ItemAPI.Add(new CustomItem(StrawPairyDef, ItemDisplayTransformations()));

            // The hidden marker that the Gup's offspring inherit; GupChildDecayBehavior turns it
            // into HealthDecay on them.
            GeepGipDecayDef = ScriptableObject.CreateInstance<ItemDef>();
            GeepGipDecayDef.name = "GeepGipDecay";
            // NoTier plus hidden keeps the marker out of drop pools and out of the inventory
            // display. It gets an empty display dictionary for the same reason.
            GeepGipDecayDef.deprecatedTier = ItemTier.NoTier;
            GeepGipDecayDef.hidden = true;
            ItemAPI.Add(new CustomItem(GeepGipDecayDef, ItemDisplayTransformationsEmpty()));

            // The slot's limit callback is GetGupCount. It is registered before any behavior can
            // call AddDeployable with it.
            GupDeployable = DeployableAPI.RegisterDeployableSlot(GetGupCount);
            SetupSpawnCard();
            // The hook is global: it runs for every Gup split death, enemy or ally.
            // BaseSplitDeath_OnEnter itself filters for Guppies.
            On.EntityStates.Gup.BaseSplitDeath.OnEnter += BaseSplitDeath_OnEnter;
            CreateLang();
        }

        /// <summary>
        /// Runs once the body catalog is ready, so the offspring bodies have their indices.
        /// </summary>
        [SystemInitializer(typeof(BodyCatalog))]
        public static void FindGupChildBodies()
        {
            // Body indices exist only after the body catalog is built, which is why this runs from
            // a SystemInitializer and not from Init.
            geepBodyIndex = BodyCatalog.FindBodyIndex("GeepBody");
            gipBodyIndex = BodyCatalog.FindBodyIndex("GipBody");
        }

        /// <summary>
        /// Stops a dying Guppy from producing offspring. Other Gups, including the full-size ally,
        /// split as usual.
        /// </summary>
        private static void BaseSplitDeath_OnEnter(On.EntityStates.Gup.BaseSplitDeath.orig_OnEnter orig, EntityStates.Gup.BaseSplitDeath self)
        {
            // The original OnEnter runs first, and its values are overwritten afterwards. Any
            // split spawn set up from spawnCount and characterSpawnCard later in the state then
            // finds nothing to create.
            orig.Invoke(self);

            // Only the Guppy clone carries this name token (see SetupSpawnCard), so the comparison
            // singles it out among all Gup-family bodies.
            if(self.characterBody.baseNameToken == "GUPPY_BODY_NAME")
            {
                self.spawnCount = 0;
                self.characterSpawnCard = null;
            }
        }

        /// <summary>
        /// Builds two ally body and master pairs from the vanilla Gup and wraps each master in a
        /// spawn card. The bodies are registered before the masters that reference them. The Guppy
        /// master is cloned only after the Gup master has been fully edited.
        /// </summary>
        private static void SetupSpawnCard()
        {
            //Make a custom Gup and Guppy
            var gupBodyPrefab = Addressables.LoadAssetAsync<GameObject>("RoR2/DLC1/Gup/GupBody.prefab").WaitForCompletion();
            // Cloned with registerNetwork false. RegisterNetworkPrefab is called explicitly
            // further down, after the edits.
            var modifiedGupBody = PrefabAPI.InstantiateClone(gupBodyPrefab, "modifiedGupBody", false);

            var modelLocator = modifiedGupBody.GetComponent<ModelLocator>();
            var modelTransform = modelLocator.modelTransform;
            // Only the visual model is scaled. The AI ranges get the same factor in the skill
            // driver loop below.
            modelTransform.localScale *= SeekingTheVoid.gupSizeModifier;

            var CharBody = modifiedGupBody.GetComponent<CharacterBody>();
            CharBody.portraitIcon = SeekingTheVoidAssets.LoadAsset<Texture2D>("GupAlly.png");

            var defBehave = modifiedGupBody.GetComponent<CharacterDeathBehavior>();
            // Points death handling at the clone's own EntityStateMachine, the first one
            // GetComponent returns.
            defBehave.deathStateMachine = modifiedGupBody.GetComponent<EntityStateMachine>();
            var netState = modifiedGupBody.GetComponent<NetworkStateMachine>();
            // Slot 0 of the network state machine list gets the same machine, so both components
            // refer to that one state machine.
            netState.stateMachines[0] = modifiedGupBody.GetComponent<EntityStateMachine>();

            PrefabAPI.RegisterNetworkPrefab(modifiedGupBody);
            R2API.ContentAddition.AddBody(modifiedGupBody);

            // The Guppy is a second clone of the unmodified vanilla prefab, so it does not inherit
            // the gupSizeModifier scaling. Its model gets a quarter scale instead.
            var modifiedGuppyBody = PrefabAPI.InstantiateClone(gupBodyPrefab, "guppyBody", false);

            var modelLocatorV2 = modifiedGuppyBody.GetComponent<ModelLocator>();
            var modelTransformV2 = modelLocatorV2.modelTransform;
            modelTransformV2.localScale *= .25f;

            var CharBodyV2 = modifiedGuppyBody.GetComponent<CharacterBody>();
            CharBodyV2.portraitIcon = SeekingTheVoidAssets.LoadAsset<Texture2D>("GupAlly.png");

            var defBehaveV2 = modifiedGuppyBody.GetComponent<CharacterDeathBehavior>();
            defBehaveV2.deathStateMachine = modifiedGuppyBody.GetComponent<EntityStateMachine>();
            var netStateV2 = modifiedGuppyBody.GetComponent<NetworkStateMachine>();
            netStateV2.stateMachines[0] = modifiedGuppyBody.GetComponent<EntityStateMachine>();

            // This token is what BaseSplitDeath_OnEnter checks for, and CreateLang maps it to the
            // display name Guppy.
            modifiedGuppyBody.GetComponent<CharacterBody>().baseNameToken = "GUPPY_BODY_NAME";

            PrefabAPI.RegisterNetworkPrefab(modifiedGuppyBody);
            R2API.ContentAddition.AddBody(modifiedGuppyBody);

            var gupBaseMaster = Addressables.LoadAssetAsync<GameObject>("RoR2/DLC1/Gup/GupMaster.prefab").WaitForCompletion();
            var modifiedGupMaster = PrefabAPI.InstantiateClone(gupBaseMaster, "modifiedGupMaster", false);

            // Edits every vanilla skill driver on the cloned master. The Guppy master is copied
            // from this one later, so it gets the same driver edits.
            var cAI = modifiedGupMaster.GetComponents<AISkillDriver>();

            foreach(AISkillDriver aCAI in cAI)
            {
                // Every vanilla driver is limited to targets that are not flying.
                aCAI.selectionRequiresTargetNonFlier = true;

                // Only positive minimums are scaled. A zero minimum stays zero.
                if(aCAI.minDistance > 0)
                {
                    aCAI.minDistance *= SeekingTheVoid.gupSizeModifier;
                }

                // Finite positive maximums are scaled. For example, with a modifier of 2, a 60
                // range becomes 120.
                if (aCAI.maxDistance > 0 && aCAI.maxDistance < Mathf.Infinity)
                {
                    aCAI.maxDistance *= SeekingTheVoid.gupSizeModifier;
                }

                // This cap runs after the scaling and also catches ranges left at infinity.
                // Infinity is greater than 200, so an unbounded driver ends up limited to 200.
                if(aCAI.maxDistance > 200.0f)
                {
                    aCAI.maxDistance = 200.0f;
                }
            }

            // Deployable lets the holder's master track the summon in GupDeployable. AIOwnership
            // receives the holder's master in the spawn callback.
            modifiedGupMaster.AddComponent<Deployable>();
            modifiedGupMaster.AddComponent<AIOwnership>();

            // AddComponent appends this driver after the vanilla ones. It moves the ally toward
            // its leader when it is more than 20 units away, with no upper distance, no skill and
            // no line-of-sight requirement.
            var returnToLeaderSkill = modifiedGupMaster.AddComponent<AISkillDriver>();
            returnToLeaderSkill.customName = "ReturnToLeaderDefault";
            returnToLeaderSkill.skillSlot = SkillSlot.None;
            returnToLeaderSkill.requireSkillReady = false;
            returnToLeaderSkill.minDistance = 20f;
            returnToLeaderSkill.maxDistance = Mathf.Infinity;
            returnToLeaderSkill.selectionRequiresAimTarget = false;
            returnToLeaderSkill.selectionRequiresOnGround = false;
            returnToLeaderSkill.selectionRequiresTargetLoS = false;
            returnToLeaderSkill.selectionRequiresTargetNonFlier = false;
            // A value of -1 removes the selection count limit, and the -1 overrides below leave
            // the aim and update timing at their defaults.
            returnToLeaderSkill.maxTimesSelected = -1;
            returnToLeaderSkill.moveTargetType = AISkillDriver.TargetType.CurrentLeader;
            returnToLeaderSkill.moveInputScale = 1f;
            returnToLeaderSkill.aimVectorDampTimeOverride = -1f;
            returnToLeaderSkill.aimVectorMaxSpeedOverride = -1f;
            returnToLeaderSkill.aimType = AISkillDriver.AimType.MoveDirection;
            returnToLeaderSkill.ignoreNodeGraph = false;
            returnToLeaderSkill.shouldSprint = true;
            returnToLeaderSkill.shouldFireEquipment = false;
            returnToLeaderSkill.shouldTapButton = false;
            returnToLeaderSkill.buttonPressType = AISkillDriver.ButtonPressType.Hold;
            returnToLeaderSkill.driverUpdateTimerOverride = -1f;
            returnToLeaderSkill.resetCurrentEnemyOnNextDriverSelection = false;
            returnToLeaderSkill.noRepeat = false;

            // The master is pointed at the scaled clone before it is registered and before it is
            // copied for the Guppy.
            modifiedGupMaster.GetComponent<CharacterMaster>().bodyPrefab = modifiedGupBody;

            PrefabAPI.RegisterNetworkPrefab(modifiedGupMaster);

            // Copying the finished Gup master gives the Guppy the same Deployable, AIOwnership and
            // driver setup. Only bodyPrefab is changed to the Guppy body.
            var modifiedGuppyMaster = PrefabAPI.InstantiateClone(modifiedGupMaster, "guppyMaster", false);
            modifiedGuppyMaster.GetComponent<CharacterMaster>().bodyPrefab = modifiedGuppyBody;

            PrefabAPI.RegisterNetworkPrefab(modifiedGuppyMaster);

            var baseSpawnCard = Addressables.LoadAssetAsync<SpawnCard>("RoR2/Base/BeetleGland/cscBeetleGuardAlly.asset").WaitForCompletion();
            
            // Instantiate makes a separate card asset, so changing prefab here leaves the Queen's
            // Gland card untouched. The base card's other spawn settings carry over to both
            // copies.
            GupAllySpawnCard = GameObject.Instantiate(baseSpawnCard);
            GupAllySpawnCard.prefab = modifiedGupMaster;

            GuppyAllySpawnCard = GameObject.Instantiate(baseSpawnCard);
            GuppyAllySpawnCard.prefab = modifiedGuppyMaster;
        }

        /// <summary>
        /// Limit callback for GupDeployable. It returns 1 whatever the master and countMultiplier,
        /// so every master is capped at one Gup in the slot.
        /// </summary>
        private static int GetGupCount(CharacterMaster master, int countMultiplier)
        {
            return 1;
        }

        public static ItemDisplayRuleDict ItemDisplayTransformationsEmpty()
        {
            // A dictionary with no rules, used for the hidden marker so that it has nothing to
            // attach.
            ItemDisplayRuleDict itemDisplayRuleDictionary = new ItemDisplayRuleDict(null);
            return itemDisplayRuleDictionary;
        }

        /// <summary>
        /// Maps each character model name to one parented copy of the item prefab. The copy is
        /// placed on the named child transform with the given local position, rotation and scale.
        /// Models that are not listed show nothing.
        /// </summary>
        public static ItemDisplayRuleDict ItemDisplayTransformations()
        {
            ItemDisplayRuleDict itemDisplayRuleDictionary = new ItemDisplayRuleDict(null);
            // Each entry reloads the same prefab from the bundle. Changing the display model means
            // changing every followerPrefab here.
            itemDisplayRuleDictionary.Add("mdlRailGunner", new ItemDisplayRule[]
            {
                new ItemDisplayRule
                {
                    ruleType = ItemDisplayRuleType.ParentedPrefab,
                    followerPrefab = SeekingTheVoidAssets.LoadAsset<GameObject>("StrawPairy.prefab"),
                    childName = "Pelvis",
                    localPos = new Vector3(0.2431f, 0.13818f, 0.04886f),
                    localAngles = new Vector3(16.89807f, 48.65277f, 199.8044f),
                    localScale = new Vector3(0.35f, 0.35f, 0.35f),
                }
            });
            // The Commando, Engineer, DroneTech and Drifter entries use identical Pelvis placement
            // values.
            itemDisplayRuleDictionary.Add("mdlCommandoDualies", new ItemDisplayRule[]
            {
                new ItemDisplayRule
                {
                    ruleType = ItemDisplayRuleType.ParentedPrefab,
                    followerPrefab = SeekingTheVoidAssets.LoadAsset<GameObject>("StrawPairy.prefab"),
                    childName = "Pelvis",
                    localPos = new Vector3(0.11195f, -0.02541f, -0.16878f),
                    localAngles = new Vector3(33.70332f, 260.7876f, 191.66f),
                    localScale = new Vector3(0.25f, 0.25f, 0.25f),
                }
            });
            itemDisplayRuleDictionary.Add("mdlHuntress", new ItemDisplayRule[]
            {
                new ItemDisplayRule
                {
                    ruleType = ItemDisplayRuleType.ParentedPrefab,
                    followerPrefab = SeekingTheVoidAssets.LoadAsset<GameObject>("StrawPairy.prefab"),
                    childName = "Chest",
                    localPos = new Vector3(0.13092f, 0.09336f, 0.18086f),
                    localAngles = new Vector3(357.252f, 42.7274f, 9.73612f),
                    localScale = new Vector3(0.35f, 0.35f, 0.35f),
                }
            });
            itemDisplayRuleDictionary.Add("mdlBandit2", new ItemDisplayRule[]
            {
                new ItemDisplayRule
                {
                    ruleType = ItemDisplayRuleType.ParentedPrefab,
                    followerPrefab = SeekingTheVoidAssets.LoadAsset<GameObject>("StrawPairy.prefab"),
                    childName = "Head",
                    localPos = new Vector3(0.12111f, 0.1301f, -0.07137f),
                    localAngles = new Vector3(319.1881f, 357.8232f, 24.08452f),
                    localScale = new Vector3(0.25f, 0.25f, 0.25f),
                }
            });
            // The large scale and offset suit this model's much bigger rig compared with the 0.2
            // to 0.35 scales used elsewhere.
            itemDisplayRuleDictionary.Add("mdlToolbot", new ItemDisplayRule[]
            {
                new ItemDisplayRule
                {
                    ruleType = ItemDisplayRuleType.ParentedPrefab,
                    followerPrefab = SeekingTheVoidAssets.LoadAsset<GameObject>("StrawPairy.prefab"),
                    childName = "Chest",
                    localPos = new Vector3(2.28961f, 2.66646f, 2.4769f),
                    localAngles = new Vector3(320.192f, 35.66992f, 0.91258f),
                    localScale = new Vector3(2f, 2f, 2f),
                }
            });
            itemDisplayRuleDictionary.Add("mdlEngi", new ItemDisplayRule[]
            {
                new ItemDisplayRule
                {
                    ruleType = ItemDisplayRuleType.ParentedPrefab,
                    followerPrefab = SeekingTheVoidAssets.LoadAsset<GameObject>("StrawPairy.prefab"),
                    childName = "Pelvis",
                    localPos = new Vector3(0.11195f, -0.02541f, -0.16878f),
                    localAngles = new Vector3(33.70332f, 260.7876f, 191.66f),
                    localScale = new Vector3(0.25f, 0.25f, 0.25f),
                }
            });
            itemDisplayRuleDictionary.Add("mdlMage", new ItemDisplayRule[]
            {
                new ItemDisplayRule
                {
                    ruleType = ItemDisplayRuleType.ParentedPrefab,
                    followerPrefab = SeekingTheVoidAssets.LoadAsset<GameObject>("StrawPairy.prefab"),
                    childName = "Chest",
                    localPos = new Vector3(0.08819f, 0.14239f, 0.16317f),
                    localAngles = new Vector3( 354.4081f, 268.3398f, 353.9101f),
                    localScale = new Vector3(0.25f, 0.25f, 0.25f),
                }
            });
            itemDisplayRuleDictionary.Add("mdlMerc", new ItemDisplayRule[]
            {
                new ItemDisplayRule
                {
                    ruleType = ItemDisplayRuleType.ParentedPrefab,
                    followerPrefab = SeekingTheVoidAssets.LoadAsset<GameObject>("StrawPairy.prefab"),
                    childName = "Head",
                    localPos = new Vector3(0.00634f, 0.00334f, 0.18894f),
                    localAngles = new Vector3(351.389f, 309.4684f, 11.42171f),
                    localScale = new Vector3(0.2f, 0.2f, 0.2f),
                }
            });
            itemDisplayRuleDictionary.Add("mdlLoader", new ItemDisplayRule[]
            {
                new ItemDisplayRule
                {
                    ruleType = ItemDisplayRuleType.ParentedPrefab,
                    followerPrefab = SeekingTheVoidAssets.LoadAsset<GameObject>("StrawPairy.prefab"),
                    childName = "Chest",
                    localPos = new Vector3(0.14503f, 0.21651f, 0.24265f),
                    localAngles = new Vector3(359.8532f, 34.27069f, 359.8857f),
                    localScale = new Vector3(0.25f, 0.25f, 0.25f),
                }
            });
            itemDisplayRuleDictionary.Add("mdlCaptain", new ItemDisplayRule[]
            {
                new ItemDisplayRule
                {
                    ruleType = ItemDisplayRuleType.ParentedPrefab,
                    followerPrefab = SeekingTheVoidAssets.LoadAsset<GameObject>("StrawPairy.prefab"),
                    childName = "Pelvis",
                    localPos = new Vector3(0.04155f, -0.03521f, -0.22135f),
                    localAngles = new Vector3(27.20395f, 296.7981f, 187.8858f),
                    localScale = new Vector3(0.25f, 0.25f, 0.25f),
                }
            });
            itemDisplayRuleDictionary.Add("mdlVoidSurvivor", new ItemDisplayRule[]
            {
                new ItemDisplayRule
                {
                    ruleType = ItemDisplayRuleType.ParentedPrefab,
                    followerPrefab = SeekingTheVoidAssets.LoadAsset<GameObject>("StrawPairy.prefab"),
                    childName = "Chest",
                    localPos = new Vector3(0.02515f, 0.23371f, -0.18064f),
                    localAngles = new Vector3(322.1277f, 243.4333f, 79.9745f),
                    localScale = new Vector3(0.35f, 0.35f, 0.35f),
                }
            });
            itemDisplayRuleDictionary.Add("mdlSeeker", new ItemDisplayRule[]
            {
                new ItemDisplayRule
                {
                    ruleType = ItemDisplayRuleType.ParentedPrefab,
                    followerPrefab = SeekingTheVoidAssets.LoadAsset<GameObject>("StrawPairy.prefab"),
                    childName = "Pack",
                    localPos = new Vector3(-0.168f, 0.15328f, -0.21157f),
                    localAngles = new Vector3(325.4123f, 44.25535f, 1.24796f),
                    localScale = new Vector3(0.25f, 0.25f, 0.25f),
                }
            });
            itemDisplayRuleDictionary.Add("mdlChef", new ItemDisplayRule[]
            {
                new ItemDisplayRule
                {
                    ruleType = ItemDisplayRuleType.ParentedPrefab,
                    followerPrefab = SeekingTheVoidAssets.LoadAsset<GameObject>("StrawPairy.prefab"),
                    childName = "Chest",
                    localPos = new Vector3(-0.29829f, 0.09506f, -0.30026f),
                    localAngles = new Vector3(281.5359f, 342.4525f, 130.0393f),
                    localScale = new Vector3(0.25f, 0.25f, 0.25f),
                }
            });
            itemDisplayRuleDictionary.Add("mdlDroneTech", new ItemDisplayRule[]
            {
                new ItemDisplayRule
                {
                    ruleType = ItemDisplayRuleType.ParentedPrefab,
                    followerPrefab = SeekingTheVoidAssets.LoadAsset<GameObject>("StrawPairy.prefab"),
                    childName = "Pelvis",
                    localPos = new Vector3(0.11195f, -0.02541f, -0.16878f),
                    localAngles = new Vector3(33.70332f, 260.7876f, 191.66f),
                    localScale = new Vector3(0.25f, 0.25f, 0.25f),
                }
            });
            itemDisplayRuleDictionary.Add("mdlDrifter", new ItemDisplayRule[]
            {
                new ItemDisplayRule
                {
                    ruleType = ItemDisplayRuleType.ParentedPrefab,
                    followerPrefab = SeekingTheVoidAssets.LoadAsset<GameObject>("StrawPairy.prefab"),
                    childName = "Pelvis",
                    localPos = new Vector3(0.11195f, -0.02541f, -0.16878f),
                    localAngles = new Vector3(33.70332f, 260.7876f, 191.66f),
                    localScale = new Vector3(0.25f, 0.25f, 0.25f),
                }
            });
            // A rule for the Gup model itself. It places the prefab on the Gup's Head, raised and
            // tilted.
            itemDisplayRuleDictionary.Add("mdlGup", new ItemDisplayRule[]
            {
                new ItemDisplayRule
                {
                    ruleType = ItemDisplayRuleType.ParentedPrefab,
                    followerPrefab = SeekingTheVoidAssets.LoadAsset<GameObject>("StrawPairy.prefab"),
                    childName = "Head",
                    localPos = new Vector3(0f, 0.69f, 0f),
                    localAngles = new Vector3(0f, 0f, 32f),
                    localScale = new Vector3(0.5f, 0.5f, 0.5f),
                }
            });
            itemDisplayRuleDictionary.Add("mdlAcolyteUnion", new ItemDisplayRule[]
            {
                new ItemDisplayRule
                {
                    ruleType = ItemDisplayRuleType.ParentedPrefab,
                    followerPrefab = SeekingTheVoidAssets.LoadAsset<GameObject>("StrawPairy.prefab"),
                    childName = "Head",
                    localPos = new Vector3(-0.21342f, 0.1513f, -0.25464f),
                    localAngles = new Vector3(316.0691f, 306.0263f, 97.53938f),
                    localScale = new Vector3(0.5f, 0.5f, 0.5f),
                }
            });
            itemDisplayRuleDictionary.Add("mdlEnforcer", new ItemDisplayRule[]
            {
                new ItemDisplayRule
                {
                    ruleType = ItemDisplayRuleType.ParentedPrefab,
                    followerPrefab = SeekingTheVoidAssets.LoadAsset<GameObject>("StrawPairy.prefab"),
                    childName = "Chest",
                    localPos = new Vector3(-0.2011f, 0.31439f, -0.01609f),
                    localAngles = new Vector3(35.11585f, 279.0203f, 354.2285f),
                    localScale = new Vector3(0.25f, 0.25f, 0.25f),
                }
            });
            return itemDisplayRuleDictionary;
        }

        /// <summary>
        /// Registers the display strings for the tokens used above. The Guppy body name shown to
        /// players comes from the first entry.
        /// </summary>
        public static void CreateLang()
        {
            LanguageAPI.Add("GUPPY_BODY_NAME", "Guppy");

            //Straw'Pair'y
            LanguageAPI.Add("SEEKINTHEVOID_STRAWPAIRY_NAME", "Straw'Pair'y");
            // Flavour text only. It has no effect on behavior.
            LanguageAPI.Add("SEEKINTHEVOID_STRAWPAIRY_LORE", "Order: Strawberries, 2 Qty.\r\nTracking Number: 25***********\r\nEstimated Delivery: 01/19/2055\r\nShipping Method: Standard\r\nShipping Address: Fridge Lunch Pale, 305 Odysseus St., Casper Plaza, Venus\r\nShipping Details:\r\n\r\nA gift for my love! Together forever <3");
            LanguageAPI.Add("SEEKINTHEVOID_STRAWPAIRY_PICKUP", "Everybody's favorite friend!");
            // The figures here mirror the spawn callback. A Gup gets 10 BoostDamage per stack and
            // a fixed 10 BoostHp, the cap is one Gup, and the resummon timer is 30 seconds.
            LanguageAPI.Add("SEEKINTHEVOID_STRAWPAIRY_DESC", "Every 30 seconds, <style=cIsUtility>summon a Gup</style> with bonus <style=cIsDamage>100%</style> <style=cStack>(+100% per stack)</style> damage and <style=cIsHealing>100%</style> health. Can have up to <style=cIsUtility>1</style> Gup at a time.");
        }

        /// <summary>
        /// Server-side behavior for bodies that carry the marker. On the Gup itself the body-index
        /// check fails, so the marker just sits there. Once a Geep or Gip body has it, each stack
        /// is swapped one for one into HealthDecay.
        /// </summary>
        public class GupChildDecayBehavior : BaseItemBodyBehavior
        {
            /// <summary>
            /// With useOnClient false, this behavior exists only on the server, where inventory
            /// changes are made.
            /// </summary>
            [ItemDefAssociation(useOnServer = true, useOnClient = false)]
            private static ItemDef GetItemDef()
            {
                return StrawPairy.GeepGipDecayDef;
            }

            private int GetStackCount()
            {
                return this.stack;
            }

            public void FixedUpdate()
            {
                // Guards against running with no marker stacks.
                if (stack <= 0)
                {
                    return;
                }

                if(!this.body)
                {
                    return;
                }

                // Only the split offspring qualify. The summoned Gup, or anything else holding the
                // marker, is skipped every tick.
                if(this.body.bodyIndex == StrawPairy.geepBodyIndex || this.body.bodyIndex == StrawPairy.gipBodyIndex)
                {
                    // The inventory is read from the master's object, not the body, because items
                    // are granted and removed on the master.
                    Inventory component = this.body.master.gameObject.GetComponent<Inventory>();

                    if (!component)
                    {
                        return;
                    }

                    // Gives HealthDecay first and then removes exactly the same count of markers.
                    // For example, 45 markers become 45 HealthDecay and the marker count drops to
                    // 0, so later ticks stop at the stack check.
                    component.GiveItem(RoR2Content.Items.HealthDecay, stack);
                    component.RemoveItem(StrawPairy.GeepGipDecayDef.itemIndex, stack);
                }
            }
        }

        /// <summary>
        /// Server-side summoner on the holder's body. It waits out the cooldown, requests a spawn
        /// near the holder, then configures the spawned master.
        /// </summary>
        public class StrawPairyBehavior : BaseItemBodyBehavior
        {
            [ItemDefAssociation(useOnServer = true, useOnClient = false)]
            private static ItemDef GetItemDef()
            {
                return StrawPairy.StrawPairyDef;
            }

            /// <summary>
            /// Starts at 0, so a holder with no Gup gets one on the first tick. The countdown runs
            /// only while no Gup is deployed, because the early returns skip the decrement.
            /// </summary>
            private float gupResummonCooldown = 0f;

            /// <summary>
            /// Used when the spawned master has no body yet. The team filter is then applied once
            /// the body starts.
            /// </summary>
            private void SummonedMaster_onBodyStart(CharacterBody body)
            {
                SetTeamFilter(body.gameObject);
            }

            /// <summary>
            /// Copies the holder's team onto the summoned body's TeamFilter. Bodies without that
            /// component are left as they are.
            /// </summary>
            private void SetTeamFilter(GameObject bodyObject)
            {
                TeamFilter component = bodyObject.GetComponent<TeamFilter>();
                if (component)
                {
                    component.teamIndex = this.body.teamComponent.teamIndex;
                }
            }

            /// <summary>
            /// Both intervals are 30 seconds, so after a spawn attempt the next one waits 30
            /// seconds whichever branch sets the timer.
            /// </summary>
            private static float timeBetweenGupResummons = 30.0f;
            private static float timeBetweenGupRetryResummons = 30.0f;

            private int GetStackCount()
            {
                return this.stack;
            }

            /// <summary>
            /// Returns early with no master, when the slot is already at its limit of one, or when
            /// a Gup is already counted. Only after those checks does the cooldown tick down.
            /// </summary>
            public void FixedUpdate()
            {
                var bodyMaster = this.body.master;
                if (!bodyMaster)
                {
                    return;
                }

                // With GetGupCount returning 1, the slot counts as limited as soon as one Gup is
                // registered.
                if(bodyMaster.IsDeployableLimited(GupDeployable))
                {
                    return;
                }

                var deployCount = bodyMaster.GetDeployableCount(GupDeployable);
                
                if(deployCount >= 1)
                {
                    return;
                }

                // Time.fixedDeltaTime matches the FixedUpdate cadence, so the timer counts in
                // seconds.
                gupResummonCooldown -= Time.fixedDeltaTime;
                if(gupResummonCooldown <= 0.0f)
                {
                    SpawnCard newGupType;

                    // Masters with a PlayerCharacterMasterController get the full-size Gup. Any
                    // other master that holds the item, such as an AI, gets the quarter-scale
                    // Guppy.
                    if (bodyMaster.GetComponent<PlayerCharacterMasterController>())
                    {
                        newGupType = GupAllySpawnCard;
                    }
                    else
                    {
                        newGupType = GuppyAllySpawnCard;
                    }

                    // Approximate placement looks for a node between 10 and 45 units from the
                    // holder's transform. It uses the shared application RNG.
                    DirectorSpawnRequest directorSpawnRequest = new DirectorSpawnRequest(newGupType, new DirectorPlacementRule()
                    {
                        placementMode = DirectorPlacementRule.PlacementMode.Approximate,
                        minDistance = 10.0f,
                        maxDistance = 45.0f,
                        spawnOnTarget = this.transform
                    }, RoR2.RoR2Application.rng);

                    directorSpawnRequest.summonerBodyObject = base.gameObject;
                    // Setting summonerBodyObject ties the spawn to the holder.
                    // ignoreTeamMemberLimit lets the ally spawn even when its team is at its
                    // member cap.
                    directorSpawnRequest.ignoreTeamMemberLimit = true;
                    directorSpawnRequest.onSpawnedServer = delegate (SpawnCard.SpawnResult spawnResult)
                    {
                        GameObject spawnedInstance = spawnResult.spawnedInstance;
                        // Every configuration step is skipped if the spawn produced no instance or
                        // the instance has no CharacterMaster.
                        if (spawnedInstance)
                        {
                            CharacterMaster component = spawnedInstance.GetComponent<CharacterMaster>();
                            if (component)
                            {
                                GameObject bodyObject = component.GetBodyObject();
                                if (bodyObject)
                                {
                                    this.SetTeamFilter(bodyObject);
                                }
                                else
                                {
                                    // Subscribes so that SetTeamFilter runs when the body is
                                    // eventually created.
                                    component.onBodyStart += this.SummonedMaster_onBodyStart;
                                }
                                // The damage bonus scales with the holder's stack when the spawn
                                // happens: 3 stacks give 30 BoostDamage. A Gup keeps whatever it
                                // got at spawn. BoostHp is a flat 10.
                                component.inventory.GiveItem(RoR2Content.Items.BoostDamage, 10 * GetStackCount());
                                component.inventory.GiveItem(RoR2Content.Items.BoostHp, 10);
                                // 45 markers ride on the Gup, and GupChildDecayBehavior converts
                                // them on its Geep or Gip offspring.
                                component.inventory.GiveItem(GeepGipDecayDef, 45);

                                Deployable deployable = component.gameObject.GetComponent<Deployable>();
                                // Registering the Deployable is what makes GetDeployableCount
                                // report 1. That count is what stops further spawns until this Gup
                                // is gone from the slot.
                                bodyMaster.AddDeployable(deployable, GupDeployable);

                                // When the slot undeploys this Gup, its master is killed with
                                // TrueKill after a log line.
                                deployable.onUndeploy.AddListener(() => {
                                    Log.Message("Help Me...");
                                    component.TrueKill();
                                });


                                AIOwnership aiOwnership = spawnResult.spawnedInstance.GetComponent<AIOwnership>();
                                if (aiOwnership)
                                {
                                    // Ownership is the holder's master, the same master whose
                                    // deployable slot tracks the summon.
                                    aiOwnership.ownerMaster = base.body.master;
                                }
                            }
                        }
                    };
                    // The cooldown below is reset right after the request, whether or not a spawn
                    // actually happened. A failed placement therefore waits another 30 seconds
                    // before the next attempt.
                    DirectorCore.instance.TrySpawnObject(directorSpawnRequest);

                    if(deployCount < 1)
                    {
                        this.gupResummonCooldown = timeBetweenGupRetryResummons;
                    }
                    else
                    {
                        this.gupResummonCooldown = timeBetweenGupResummons;
                    }
                    
                }
            }
        }
    }
}
