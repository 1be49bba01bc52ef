// Stand-in for the game's characters: masters with their inventory, money and deployables, bodies
// with stats, buffs, health and teams, and the model that shows held items. Bodies do not move or
// fight by themselves; the host drives them (FixedUpdate by SendMessage, damage by TakeDamage).
using System;
using System.Collections.Generic;
using System.Linq;
using R2API;
using RoR2.Items;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;

namespace RoR2
{
    public enum TeamIndex : sbyte
    {
        None = -1,
        Neutral,
        Player,
        Monster,
        Lunar,
        Void,
    }

    /// <summary>The game's own slots are not used here; R2API numbers new ones.</summary>
    public enum DeployableSlot
    {
    }

    public enum SkillSlot
    {
        None = -1,
        Primary,
        Secondary,
        Utility,
        Special,
    }

    public class Inventory : NetworkBehaviour
    {
        private Dictionary<ItemIndex, int> items = new Dictionary<ItemIndex, int>();

        public int GetItemCount(ItemIndex itemIndex) => items.TryGetValue(itemIndex, out int count) ? count : 0;
        public int GetItemCount(ItemDef itemDef) => GetItemCount(itemDef.itemIndex);
        public int GetItemCountEffective(ItemIndex itemIndex) => GetItemCount(itemIndex);

        public void GiveItem(ItemDef itemDef, int count = 1) => GiveItem(itemDef.itemIndex, count);

        public void GiveItem(ItemIndex itemIndex, int count = 1)
        {
            items[itemIndex] = GetItemCount(itemIndex) + count;
            // ContagiousItem: a held item turns into its void item while the void item is held.
            var contagious = GameAssets.Load<ItemRelationshipType>(GameAssets.ContagiousItem);
            foreach (ItemDef.Pair pair in ItemCatalog.GetItemPairsForRelationship(contagious))
            {
                int pure = GetItemCount(pair.itemDef1);
                if (pure > 0 && GetItemCount(pair.itemDef2) > 0)
                {
                    items[pair.itemDef1.itemIndex] = 0;
                    items[pair.itemDef2.itemIndex] += pure;
                }
            }
            OnInventoryChanged();
        }

        public void RemoveItem(ItemIndex itemIndex, int count = 1)
        {
            items[itemIndex] = Math.Max(0, GetItemCount(itemIndex) - count);
            OnInventoryChanged();
        }

        private void OnInventoryChanged()
        {
            CharacterMaster master = GetComponent<CharacterMaster>();
            if (master && master.GetBody())
            {
                master.GetBody().OnInventoryChanged();
            }
        }

        internal override void OnCloned() => items = new Dictionary<ItemIndex, int>(items);
    }

    public class CharacterMaster : NetworkBehaviour
    {
        internal static readonly List<CharacterMaster> instancesList = new List<CharacterMaster>();

        public GameObject bodyPrefab;
        public TeamIndex teamIndex;
        public uint money;
        public List<DeployableInfo> deployablesList = new List<DeployableInfo>();
        private CharacterBody body;

        public event Action<CharacterBody> onBodyStart;

        public Inventory inventory => GetComponent<Inventory>();

        public CharacterBody GetBody() => body;

        public GameObject GetBodyObject() => body ? body.gameObject : null;

        public CharacterBody SpawnBody(Vector3 position, Quaternion rotation)
        {
            body = Instantiate(bodyPrefab, position, rotation).GetComponent<CharacterBody>();
            body.master = this;
            body.teamComponent.teamIndex = teamIndex;
            NetworkServer.Spawn(body.gameObject);
            if (!instancesList.Contains(this))
            {
                instancesList.Add(this);
            }
            body.OnInventoryChanged();
            // onBodyStart is raised inside SpawnBody here, before the caller gets the body back;
            // in the game it comes from the body's own Start.
            onBodyStart?.Invoke(body);
            return body;
        }

        public void TrueKill()
        {
            if (body)
            {
                body.healthComponent.health = 0f;
                Destroy(body.gameObject);
            }
            Destroy(gameObject);
        }

        public void GiveMoney(uint amount) => money += amount;

        /// <summary>Past the slot's limit the oldest deployable in it is undeployed.</summary>
        public void AddDeployable(Deployable deployable, DeployableSlot slot)
        {
            deployable.ownerMaster = this;
            deployablesList.Add(new DeployableInfo { deployable = deployable, slot = slot });
            if (GetDeployableCount(slot) > GetDeployableSameSlotLimit(slot))
            {
                Undeploy(deployablesList.First(d => d.slot == slot).deployable);
            }
        }

        public int GetDeployableCount(DeployableSlot slot) => deployablesList.Count(d => d.slot == slot);

        public int GetDeployableSameSlotLimit(DeployableSlot slot) =>
            DeployableAPI.slotLimits.TryGetValue(slot, out DeployableAPI.GetDeployableSameSlotLimit limit) ? limit(this, 1) : 0;

        public bool IsDeployableLimited(DeployableSlot slot) => GetDeployableCount(slot) >= GetDeployableSameSlotLimit(slot);

        public void DestroyDeployablesInSlot(DeployableSlot slot)
        {
            foreach (DeployableInfo info in deployablesList.Where(d => d.slot == slot).ToArray())
            {
                Undeploy(info.deployable);
            }
        }

        private static void Undeploy(Deployable deployable)
        {
            deployable.onUndeploy.Invoke();
            Destroy(deployable.gameObject);
        }

        internal void RemoveDeployable(Deployable deployable) => deployablesList.RemoveAll(d => d.deployable == deployable);

        private void OnDestroy() => instancesList.Remove(this);

        internal override void OnCloned() => deployablesList = new List<DeployableInfo>();

        public struct DeployableInfo
        {
            public Deployable deployable;
            public DeployableSlot slot;
        }
    }

    public class Deployable : MonoBehaviour
    {
        public CharacterMaster ownerMaster;
        public UnityEvent onUndeploy = new UnityEvent();

        private void OnDestroy()
        {
            if (ownerMaster)
            {
                ownerMaster.RemoveDeployable(this);
            }
        }

        // Listeners added at run time are not copied, as in Unity.
        internal override void OnCloned() => onUndeploy = new UnityEvent();
    }

    public class CharacterBody : NetworkBehaviour
    {
        public string baseNameToken;
        public Texture portraitIcon;
        public BodyIndex bodyIndex = BodyIndex.None;
        public float baseDamage = 12f, baseCrit = 1f, jumpPower = 15f;
        public int maxJumpCount = 1;
        public float damage, crit;
        public CharacterMaster master;
        public HurtBox mainHurtBox;
        public List<TimedBuff> timedBuffs = new List<TimedBuff>();
        private Dictionary<BuffIndex, int> buffs = new Dictionary<BuffIndex, int>();

        public Inventory inventory => master ? master.inventory : null;
        public HealthComponent healthComponent => GetComponent<HealthComponent>();
        public TeamComponent teamComponent => GetComponent<TeamComponent>();

        public int GetBuffCount(BuffDef buffDef) => buffs.TryGetValue(buffDef.buffIndex, out int count) ? count : 0;

        public bool HasBuff(BuffDef buffDef) => GetBuffCount(buffDef) > 0;

        public void SetBuffCount(BuffIndex buffType, int newCount) => buffs[buffType] = newCount;

        /// <summary>A buff that cannot stack has its timer renewed instead of a second stack.</summary>
        public void AddTimedBuff(BuffDef buffDef, float duration)
        {
            TimedBuff running = buffDef.canStack ? null : timedBuffs.Find(t => t.buffIndex == buffDef.buffIndex);
            if (running != null)
            {
                running.timer = Math.Max(running.timer, duration);
                return;
            }
            timedBuffs.Add(new TimedBuff { buffIndex = buffDef.buffIndex, timer = duration });
            SetBuffCount(buffDef.buffIndex, GetBuffCount(buffDef) + 1);
        }

        public void RecalculateStats()
        {
            RecalculateStatsAPI.StatHookEventArgs args = RecalculateStatsAPI.GetArgs(this);
            // Only damage and crit are worked out here: damage is its base, with no items or
            // level, and crit is the base plus the critAdd of the stat hooks, so baseCrit 1 with
            // handlers adding 5 gives crit 6. The game recalculates every stat.
            damage = baseDamage;
            crit = baseCrit + args.critAdd;
        }

        /// <summary>Raises the game's pickup event, for effects that no part of the stand-in has.</summary>
        public void OnPickup(PickupClass pickupClass)
        {
        }

        internal void OnInventoryChanged()
        {
            RecalculateStats();
            BaseItemBodyBehavior.UpdateBodyItemBehaviorStacks(this);
            GetComponent<ModelLocator>().modelTransform.GetComponent<CharacterModel>().UpdateItemDisplays(inventory);
        }

        private void FixedUpdate()
        {
            foreach (TimedBuff timedBuff in timedBuffs.ToArray())
            {
                timedBuff.timer -= Time.fixedDeltaTime;
                if (timedBuff.timer <= 0f)
                {
                    timedBuffs.Remove(timedBuff);
                    buffs[timedBuff.buffIndex]--;
                }
            }
        }

        internal override void OnCloned()
        {
            timedBuffs = new List<TimedBuff>();
            buffs = new Dictionary<BuffIndex, int>();
        }

        public enum PickupClass
        {
            Minor,
            Major,
            Buff,
        }

        public class TimedBuff
        {
            public BuffIndex buffIndex;
            public float timer;
        }
    }

    public class HealthComponent : MonoBehaviour
    {
        public float health;

        public bool alive => health > 0f;
        public CharacterBody body => GetComponent<CharacterBody>();

        /// <summary>On the server: takes the damage and tells the attacker's body about it.</summary>
        public void TakeDamage(DamageInfo damageInfo)
        {
            if (!NetworkServer.active || !alive)
            {
                return;
            }
            // Damage is taken in full here, with none of the game's armor, shield, barrier or proc
            // handling. Health may go below zero, and reaching zero neither kills nor removes the
            // body; only the attacker's IOnDamageDealtServerReceiver components hear of the hit.
            health -= damageInfo.damage;
            var damageReport = new DamageReport(damageInfo, this, damageInfo.damage);
            if (damageInfo.attacker)
            {
                foreach (IOnDamageDealtServerReceiver receiver in damageInfo.attacker.GetComponents<IOnDamageDealtServerReceiver>())
                {
                    receiver.OnDamageDealtServer(damageReport);
                }
            }
        }
    }

    public class HurtBox : MonoBehaviour
    {
        public HealthComponent healthComponent => GetComponentInParent<HealthComponent>();
    }

    public class TeamComponent : MonoBehaviour
    {
        public TeamIndex teamIndex = TeamIndex.None;

        public static TeamIndex GetObjectTeam(GameObject gameObject)
        {
            TeamComponent teamComponent = gameObject ? gameObject.GetComponent<TeamComponent>() : null;
            return teamComponent ? teamComponent.teamIndex : TeamIndex.None;
        }
    }

    public class TeamFilter : MonoBehaviour
    {
        public TeamIndex teamIndex = TeamIndex.None;
    }

    public class CharacterMotor : MonoBehaviour
    {
        public int jumpCount;
        public bool isGrounded;
        public Vector3 velocity;
    }

    public class ModelLocator : MonoBehaviour
    {
        public Transform modelTransform;
    }

    /// <summary>Shows each held item's display-rule prefabs: the rules for this model's name, else the default rules.</summary>
    public class CharacterModel : MonoBehaviour
    {
        public CharacterBody body;
        public List<ParentedPrefabDisplay> parentedPrefabDisplays = new List<ParentedPrefabDisplay>();

        internal void UpdateItemDisplays(Inventory inventory)
        {
            // Only items added through ItemAPI get displays here; the game's own items never do.
            foreach (CustomItem item in ItemAPI.customItems)
            {
                ItemIndex itemIndex = item.ItemDef.itemIndex;
                bool shown = parentedPrefabDisplays.Any(d => d.itemIndex == itemIndex);
                if (shown == inventory.GetItemCount(itemIndex) > 0)
                {
                    continue;
                }
                if (shown)
                {
                    parentedPrefabDisplays.FindAll(d => d.itemIndex == itemIndex).ForEach(d => Destroy(d.instance));
                    parentedPrefabDisplays.RemoveAll(d => d.itemIndex == itemIndex);
                    continue;
                }
                // Only ParentedPrefab rules with a follower prefab are shown, and localAngles is
                // not applied. childName goes to transform.Find, which matches a direct child or a
                // slash path rather than the game's ChildLocator names, and the display falls back
                // to the model root when nothing matches.
                foreach (ItemDisplayRule rule in item.ItemDisplayRules.For(gameObject.name).Where(r => r.ruleType == ItemDisplayRuleType.ParentedPrefab && r.followerPrefab))
                {
                    GameObject instance = Instantiate(rule.followerPrefab);
                    instance.transform.parent = transform.Find(rule.childName) ?? transform;
                    instance.transform.localPosition = rule.localPos;
                    instance.transform.localScale = rule.localScale;
                    parentedPrefabDisplays.Add(new ParentedPrefabDisplay { itemIndex = itemIndex, instance = instance });
                }
            }
        }

        internal override void OnCloned() => parentedPrefabDisplays = new List<ParentedPrefabDisplay>();

        public struct ParentedPrefabDisplay
        {
            public ItemIndex itemIndex;
            public GameObject instance;
        }
    }

    public class EntityStateMachine : MonoBehaviour
    {
    }

    public class NetworkStateMachine : NetworkBehaviour
    {
        public EntityStateMachine[] stateMachines;
    }

    public class CharacterDeathBehavior : MonoBehaviour
    {
        public EntityStateMachine deathStateMachine;
    }

    public class PlayerCharacterMasterController : NetworkBehaviour
    {
    }

    public class AIOwnership : MonoBehaviour
    {
        public CharacterMaster ownerMaster;
    }
}

namespace RoR2.CharacterAI
{
    public class AISkillDriver : MonoBehaviour
    {
        public string customName;
        public SkillSlot skillSlot;
        public bool requireSkillReady;
        public float minDistance;
        public float maxDistance = float.PositiveInfinity;
        public bool selectionRequiresTargetLoS, selectionRequiresOnGround, selectionRequiresAimTarget, selectionRequiresTargetNonFlier;
        public int maxTimesSelected = -1;
        public TargetType moveTargetType;
        public float moveInputScale = 1f;
        public float aimVectorDampTimeOverride, aimVectorMaxSpeedOverride;
        public AimType aimType;
        public bool ignoreNodeGraph, shouldSprint, shouldFireEquipment, shouldTapButton;
        public ButtonPressType buttonPressType;
        public float driverUpdateTimerOverride = -1f;
        public bool resetCurrentEnemyOnNextDriverSelection, noRepeat;

        public enum TargetType
        {
            CurrentEnemy,
            NearestFriendlyInSkillRange,
            CurrentLeader,
            Custom,
        }

        public enum AimType
        {
            None,
            AtMoveTarget,
            AtCurrentEnemy,
            AtCurrentLeader,
            MoveDirection,
        }

        public enum ButtonPressType
        {
            Hold,
            Abstain,
            TapContinuous,
        }
    }
}
