/*
 * Gives a collectible coral orb its behaviour. On the server, a living player-team body that
 * touches the orb gains one coral jump charge, capped by its item stacks; the orb then plays
 * effects and is destroyed. Each physics step, the server also removes an orb that is at least
 * despawnMinAge seconds old and more than maxDistanceFromOwner from ownerBody.
 */
using UnityEngine;
using UnityEngine.Networking;
using R2API;
using RoR2;
using RoR2.Orbs;

namespace SeekingTheVoid
{
    public class CoastalCoralPickup : NetworkBehaviour
    {
        private ElusiveAntlersPickup.ElusiveAntlersDestroyCondition destroyCondition;
        public DestroyOnTimer destroyOnTimerComponent;
        public float despawnMinAge;
        public CharacterBody ownerBody;
        public float maxDistanceFromOwner;

        private void Start()
        {
            this.destroyOnTimerComponent = base.GetComponent<DestroyOnTimer>();
            AkSoundEngine.PostEvent("Play_AntlerShield_Spawn", base.gameObject);
            // These values overwrite anything assigned before Start: a minimum age of 30 seconds
            // and a range of 80 units.
            despawnMinAge = 30;
            maxDistanceFromOwner = 80f;
        }

        private void FixedUpdate()
        {
            // An orb with no ownerBody or no DestroyOnTimer is never removed for distance.
            if (ownerBody != null && NetworkServer.active && destroyOnTimerComponent != null && destroyOnTimerComponent.GetAge() >= despawnMinAge && Vector3.Magnitude(this.gameObject.transform.position - ownerBody.gameObject.transform.position) > maxDistanceFromOwner)
            {
                destroyCondition = ElusiveAntlersPickup.ElusiveAntlersDestroyCondition.TooFarFromAttacker;
                UnityEngine.Object.Destroy(this.gameObject);
            }
        }

        private void OnTriggerStay(Collider other)
        {
            // Anything whose team is not Player is ignored.
            if (TeamComponent.GetObjectTeam(other.gameObject) != TeamIndex.Player)
            {
                return;
            }
            CharacterBody component = other.GetComponent<CharacterBody>();
            if (!component)
            {
                return;
            }
            HealthComponent healthComponent = component.healthComponent;
            if (!healthComponent || !healthComponent.alive)
            {
                return;
            }
            // The sound is posted on any instance where this flag is set, independently of the
            // server check below.
            if (component.localPlayerAuthority)
            {
                AkSoundEngine.PostEvent("Play_AntlerShield_Pickup", base.gameObject);
            }
            if (NetworkServer.active)
            {
                // A body without an inventory counts as one stack.
                int itemCount = component.inventory ? component.inventory.GetItemCount(CoastalCoral.CoastalCoralDef) : 1;
                int charges = component.GetBuffCount(CoastalCoral.coralJump);
                // With baseJumps 2 and stackJumps 1, three stacks give 2 + 1 * 2 = 4. Zero stacks
                // give 1, which Max raises back to 2.
                var maxChargesFromStacks = CoastalCoral.baseJumps + CoastalCoral.stackJumps * (itemCount - 1);
                var maxCharges = System.Math.Max(CoastalCoral.baseJumps, maxChargesFromStacks);



                // Adds one charge per orb, never past the cap; a body already at the cap still
                // consumes the orb.
                component.SetBuffCount(CoastalCoral.coralJump.buffIndex, Mathf.Min(charges + 1, maxCharges));

                EffectData effectData = new EffectData();
                effectData.SetNetworkedObjectReference(component.gameObject);
                effectData.origin = this.transform.position;

                component.OnPickup(CharacterBody.PickupClass.Buff);

                EffectManager.SpawnEffect(CoastalCoral.CCPickupVFX, effectData, true);

                destroyCondition = ElusiveAntlersPickup.ElusiveAntlersDestroyCondition.Consumed;
                // Destroy takes effect at the end of the frame.
                UnityEngine.Object.Destroy(this.gameObject);
            }
        }
    }
}
