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
            despawnMinAge = 30;
            maxDistanceFromOwner = 80f;
        }

        private void FixedUpdate()
        {
            if (!((Object)ownerBody == (Object)null) && NetworkServer.active && ((Object)destroyOnTimerComponent != (Object)null && (double)destroyOnTimerComponent.GetAge() >= (double)despawnMinAge) && (double)Vector3.Magnitude(this.gameObject.transform.position - ownerBody.gameObject.transform.position) > (double)maxDistanceFromOwner)
            {
                destroyCondition = ElusiveAntlersPickup.ElusiveAntlersDestroyCondition.TooFarFromAttacker;
                UnityEngine.Object.Destroy((UnityEngine.Object)this.gameObject);
            }
        }

        private void OnTriggerStay(Collider other)
        {
            if (TeamComponent.GetObjectTeam(other.gameObject) != TeamIndex.Player)
            {
                return;
            }
            CharacterBody component = ((Component)other).GetComponent<CharacterBody>();
            if (!(bool)(Object)component)
            {
                return;
            }
            HealthComponent healthComponent = component.healthComponent;
            if (!(bool)(Object)healthComponent || !healthComponent.alive)
            {
                return;
            }
            if (component.localPlayerAuthority)
            {
                AkSoundEngine.PostEvent("Play_AntlerShield_Pickup", base.gameObject);
            }
            if (NetworkServer.active)
            {
                int num = (bool)(Object)component.inventory ? component.inventory.GetItemCount(CoastalCoral.CoastalCoralDef) : 1;
                int a = component.GetBuffCount(CoastalCoral.coralJump);
                var BuffStacksPerRandom = CoastalCoral.baseJumps + CoastalCoral.stackJumps * (num - 1);
                var startingBuffStacks = System.Math.Max(CoastalCoral.baseJumps, BuffStacksPerRandom);



                component.SetBuffCount(CoastalCoral.coralJump.buffIndex, Mathf.Min(a + 1, startingBuffStacks));

                EffectData effectData = new EffectData();
                effectData.SetNetworkedObjectReference(component.gameObject);
                effectData.origin = this.transform.position;

                component.OnPickup(CharacterBody.PickupClass.Buff);

                EffectManager.SpawnEffect(CoastalCoral.CCPickupVFX, effectData, true);

                destroyCondition = ElusiveAntlersPickup.ElusiveAntlersDestroyCondition.Consumed;
                UnityEngine.Object.Destroy((UnityEngine.Object)this.gameObject);
            }
        }
    }
}
