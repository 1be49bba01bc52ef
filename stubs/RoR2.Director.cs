// Stand-in for the game's spawning and entity states: spawn cards, the director that places a
// card's master and its body near a target, the game's random numbers, and the states of a
// character's jump and of a Gup's split death, which MMHOOK's hooks wrap.
using System;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace RoR2
{
    public class SpawnCard : ScriptableObject
    {
        public GameObject prefab;

        public struct SpawnResult
        {
            public GameObject spawnedInstance;
        }
    }

    public class DirectorPlacementRule
    {
        public PlacementMode placementMode;
        public float minDistance, maxDistance;
        public Transform spawnOnTarget;

        public enum PlacementMode
        {
            Direct,
            Approximate,
        }
    }

    public class DirectorSpawnRequest
    {
        public SpawnCard spawnCard;
        public DirectorPlacementRule placementRule;
        public Xoroshiro128Plus rng;
        public GameObject summonerBodyObject;
        public TeamIndex? teamIndexOverride;
        public bool ignoreTeamMemberLimit;
        public Action<SpawnCard.SpawnResult> onSpawnedServer;

        public DirectorSpawnRequest(SpawnCard spawnCard, DirectorPlacementRule placementRule, Xoroshiro128Plus rng)
        {
            this.spawnCard = spawnCard;
            this.placementRule = placementRule;
            this.rng = rng;
        }
    }

    public class DirectorCore : MonoBehaviour
    {
        public static DirectorCore instance;

        private void Awake() => instance = this;

        /// <summary>
        /// Places the card's master between the rule's distances from its target, on the team of
        /// the override, else of the summoner, and spawns its body. The stand-in has no team
        /// limits, so ignoreTeamMemberLimit changes nothing.
        /// </summary>
        public GameObject TrySpawnObject(DirectorSpawnRequest directorSpawnRequest)
        {
            DirectorPlacementRule rule = directorSpawnRequest.placementRule;
            float distance = directorSpawnRequest.rng.RangeFloat(rule.minDistance, rule.maxDistance);
            float angle = directorSpawnRequest.rng.RangeFloat(0f, 2f * (float)Math.PI);
            Vector3 position = (rule.spawnOnTarget ? rule.spawnOnTarget.position : Vector3.zero) + new Vector3((float)Math.Cos(angle) * distance, 0f, (float)Math.Sin(angle) * distance);
            GameObject spawned = Instantiate(directorSpawnRequest.spawnCard.prefab, position, Quaternion.identity);
            CharacterMaster master = spawned.GetComponent<CharacterMaster>();
            master.teamIndex = directorSpawnRequest.teamIndexOverride ?? TeamComponent.GetObjectTeam(directorSpawnRequest.summonerBodyObject);
            NetworkServer.Spawn(spawned);
            master.SpawnBody(position, Quaternion.identity);
            directorSpawnRequest.onSpawnedServer?.Invoke(new SpawnCard.SpawnResult { spawnedInstance = spawned });
            return spawned;
        }
    }

    /// <summary>The game's random number generator, here over a seeded System.Random.</summary>
    public class Xoroshiro128Plus
    {
        private readonly System.Random random;

        public Xoroshiro128Plus(ulong seed)
        {
            random = new System.Random((int)seed);
        }

        public float RangeFloat(float minInclusive, float maxExclusive) => minInclusive + (float)random.NextDouble() * (maxExclusive - minInclusive);
    }

    public class RoR2Application : MonoBehaviour
    {
        public static Xoroshiro128Plus rng = new Xoroshiro128Plus(0UL);
    }
}

namespace EntityStates
{
    public class EntityState
    {
        public CharacterBody characterBody;
        public CharacterMotor characterMotor;

        public virtual void OnEnter()
        {
        }
    }

    public class GenericCharacterMain : EntityState
    {
        public bool jumpInputReceived;

        public bool hasCharacterMotor => characterMotor;

        /// <summary>Jumps on jump input while the body has jumps left; hooks run around it.</summary>
        public virtual void ProcessJump() => On.EntityStates.GenericCharacterMain.Invoke(this);

        internal void OrigProcessJump()
        {
            if (hasCharacterMotor && jumpInputReceived && characterBody && characterMotor.jumpCount < characterBody.maxJumpCount)
            {
                ApplyJumpVelocity(characterMotor, characterBody, 1f, 1f);
                characterMotor.jumpCount++;
            }
        }

        public static void ApplyJumpVelocity(CharacterMotor characterMotor, CharacterBody characterBody, float horizontalBonus, float verticalBonus, bool vault = false)
        {
            Vector3 velocity = characterMotor.velocity;
            characterMotor.velocity = new Vector3(velocity.x * horizontalBonus, characterBody.jumpPower * verticalBonus, velocity.z * horizontalBonus);
        }
    }
}

namespace EntityStates.Gup
{
    /// <summary>A Gup's death, which splits it into smaller ones; hooks run around OnEnter.</summary>
    public class BaseSplitDeath : EntityState
    {
        public int spawnCount;
        public SpawnCard characterSpawnCard;

        public override void OnEnter() => On.EntityStates.Gup.BaseSplitDeath.Invoke(this);

        /// <summary>As the game's Gup deaths do, sets two offspring from a card of the next size.</summary>
        internal void OrigOnEnter()
        {
            spawnCount = 2;
            characterSpawnCard = ScriptableObject.CreateInstance<SpawnCard>();
        }
    }
}
