// Stand-in for the game's combat: damage and its report, damage over time, wards, pickups that
// time out, effects, orbs, the run's difficulty and the game's utility functions. Effects are
// recorded, not shown; orbs arrive at once.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;

namespace RoR2
{
    [Flags]
    public enum DamageType : ulong
    {
        Generic = 0,
        BypassBlock = 1 << 0,
        DoT = 1 << 1,
    }

    public struct DamageTypeCombo
    {
        public DamageType damageType;

        public static implicit operator DamageTypeCombo(DamageType damageType) => new DamageTypeCombo { damageType = damageType };
    }

    /// <summary>The game's kinds of proc, by number; the stand-in names none of them.</summary>
    public enum ProcType
    {
    }

    public struct ProcChainMask
    {
        private ulong mask;

        public void AddProc(ProcType procType) => mask |= 1UL << (int)procType;
    }

    public class DamageInfo
    {
        public GameObject attacker, inflictor;
        public float damage;
        public bool crit;
        public float procCoefficient = 1f;
        public Vector3 position;
        public DamageTypeCombo damageType;
        public ProcChainMask procChainMask;
    }

    public class DamageReport
    {
        public DamageInfo damageInfo;
        public HealthComponent victim;
        public CharacterBody victimBody, attackerBody;
        public CharacterMaster attackerMaster;
        public float damageDealt;

        public DamageReport(DamageInfo damageInfo, HealthComponent victim, float damageDealt)
        {
            this.damageInfo = damageInfo;
            this.victim = victim;
            this.damageDealt = damageDealt;
            victimBody = victim.body;
            attackerBody = damageInfo.attacker ? damageInfo.attacker.GetComponent<CharacterBody>() : null;
            attackerMaster = attackerBody ? attackerBody.master : null;
        }
    }

    public interface IOnDamageDealtServerReceiver
    {
        void OnDamageDealtServer(DamageReport damageReport);
    }

    public struct InflictDotInfo
    {
        public GameObject victimObject, attackerObject;
        public DotController.DotIndex dotIndex;
        public float duration, damageMultiplier;
        public uint? maxStacksFromAttacker;
    }

    /// <summary>Keeps the damage over time inflicted on its body; the ticks themselves are not dealt.</summary>
    public class DotController : MonoBehaviour
    {
        private static readonly Dictionary<DotIndex, DotDef> dotDefs = new Dictionary<DotIndex, DotDef>
        {
            [DotIndex.Fracture] = new DotDef { interval = 3f },
        };

        public List<InflictDotInfo> dotStackList = new List<InflictDotInfo>();

        public static DotDef GetDotDef(DotIndex dotIndex) => dotDefs[dotIndex];

        public static void InflictDot(GameObject victimObject, GameObject attackerObject, DotIndex dotIndex, float duration = 8f, float damageMultiplier = 1f, uint? maxStacksFromAttacker = null)
        {
            DotController controller = victimObject.GetComponent<DotController>() ?? victimObject.AddComponent<DotController>();
            controller.dotStackList.Add(new InflictDotInfo
            {
                victimObject = victimObject,
                attackerObject = attackerObject,
                dotIndex = dotIndex,
                duration = duration,
                damageMultiplier = damageMultiplier,
                maxStacksFromAttacker = maxStacksFromAttacker,
            });
        }

        public enum DotIndex
        {
            None = -1,
            Fracture,
        }

        public class DotDef
        {
            public float interval;
        }
    }

    public class BuffWard : MonoBehaviour
    {
        public BuffDef buffDef;
    }

    public class DestroyOnTimer : MonoBehaviour
    {
        public float duration;
        private float age;

        public float GetAge() => age;

        private void FixedUpdate()
        {
            age += Time.fixedDeltaTime;
            if (age >= duration)
            {
                Destroy(gameObject);
            }
        }
    }

    public class ElusiveAntlersPickup : NetworkBehaviour
    {
        public enum ElusiveAntlersDestroyCondition
        {
            None,
            Consumed,
            TooFarFromAttacker,
        }
    }

    public class EffectData
    {
        public Vector3 origin;

        public GameObject networkedObject { get; private set; }

        public void SetNetworkedObjectReference(GameObject networkedObject) => this.networkedObject = networkedObject;
    }

    public static class EffectManager
    {
        /// <summary>Every effect spawned, oldest first.</summary>
        public static readonly List<(GameObject effectPrefab, EffectData effectData)> spawnedEffects = new List<(GameObject, EffectData)>();

        /// <summary>
        /// The transmit flag is ignored here: the game's SpawnEffect also sends the effect to the
        /// clients when transmit is true, but this stub only records it.
        /// </summary>
        public static void SpawnEffect(GameObject effectPrefab, EffectData effectData, bool transmit) => spawnedEffects.Add((effectPrefab, effectData));

        /// <summary>
        /// The normal is ignored here, unlike the game, which turns it into the effect's rotation.
        /// </summary>
        public static void SimpleImpactEffect(GameObject effectPrefab, Vector3 hitPos, Vector3 normal, bool transmit) =>
            SpawnEffect(effectPrefab, new EffectData { origin = hitPos }, transmit);
    }

    public class Run : MonoBehaviour
    {
        public static Run instance;
        public float difficultyCoefficient = 1f;

        private void Awake() => instance = this;
    }

    public static class Util
    {
        /// <summary>
        /// This generator is seeded with 0 and reset by Host, so rolls repeat from run to run.
        /// CheckRoll ignores the master it is given, so luck plays no part, unlike the game's roll,
        /// which weighs the master's luck.
        /// </summary>
        internal static System.Random random = new System.Random(0);

        /// <summary>Rolls against a chance in percent: 100 always succeeds and 0 never does.</summary>
        public static bool CheckRoll(float percentChance, CharacterMaster effectOriginMaster = null) => random.NextDouble() * 100.0 < percentChance;

        /// <summary>
        /// Only the server's table is searched here. The game also looks the id up on the client
        /// when no server is active.
        /// </summary>
        public static GameObject FindNetworkObject(NetworkInstanceId networkInstanceId) =>
            NetworkServer.objects.TryGetValue(networkInstanceId, out NetworkIdentity identity) && identity ? identity.gameObject : null;

        /// <summary>The stand-in has no players who leave, so every master counts as connected.</summary>
        public static int GetTotalItemCountFromTeam(GetTotalItemCountFromTeamArgs args) =>
            CharacterMaster.instancesList
                .Where(m => m.teamIndex == args.requiredTeam && (!args.requiresAlive || (m.GetBody() && m.GetBody().healthComponent.alive)))
                .Sum(m => m.inventory.GetItemCount(args.itemIndex));

        public struct GetTotalItemCountFromTeamArgs
        {
            public ItemIndex itemIndex;
            public TeamIndex requiredTeam;
            public bool requiresAlive, requiresConnected;

            public GetTotalItemCountFromTeamArgs(ItemIndex itemIndex) : this()
            {
                this.itemIndex = itemIndex;
            }
        }
    }
}

namespace RoR2.Orbs
{
    public abstract class Orb
    {
        public Vector3 origin;
        public HurtBox target;

        public virtual void OnArrival()
        {
        }
    }

    public class GoldOrb : Orb
    {
        public uint goldAmount;

        /// <summary>Pays the gold to the master of the target's body.</summary>
        public override void OnArrival()
        {
            CharacterMaster master = target ? target.healthComponent.body.master : null;
            if (master)
            {
                master.GiveMoney(goldAmount);
            }
        }
    }

    public class OrbManager : MonoBehaviour
    {
        public static OrbManager instance;

        private void Awake() => instance = this;

        /// <summary>The orb arrives at once; the stand-in has no flight time.</summary>
        public void AddOrb(Orb orb) => orb.OnArrival();
    }
}

namespace RoR2.Projectile
{
    public class ProjectileDamage : MonoBehaviour
    {
        public bool useDotMaxStacksFromAttacker;
        public uint dotMaxStacksFromAttacker;
    }
}
