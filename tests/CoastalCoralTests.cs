/*
 * Checks the Coastal Coral item end to end: a ground jump by the holder spawns a pickup orb above
 * it into the networked object table, touching the orb destroys it and adds a coralJump buff
 * charge, and an extra air jump spends those charges. The item's display material is also checked
 * as the charge count changes. Each test starts a fresh game through Game.Holder, then drives
 * jumps and triggers by hand rather than through physics.
 */
using System.Linq;
using EntityStates;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;
using Xunit;

namespace SeekingTheVoid.Tests
{
    public class CoastalCoralTests
    {
        /// <summary>A jump press; a body on the ground has landed, so its jumps are back.</summary>
        private static CharacterMotor Jump(CharacterBody body, bool grounded)
        {
            CharacterMotor motor = body.GetComponent<CharacterMotor>();
            motor.isGrounded = grounded;
            if (grounded)
            {
                motor.jumpCount = 0;
            }
            // Zeroing velocity first means the y velocity read back is only this press's push, so
            // a refused jump shows as exactly 0.
            motor.velocity = Vector3.zero;
            // Only jumpInputReceived is set, so ProcessJump decides from the motor's grounded
            // state, its jumpCount and the holder's buffs alone.
            new GenericCharacterMain { characterBody = body, characterMotor = motor, jumpInputReceived = true }.ProcessJump();
            return motor;
        }

        private static void Touch(GameObject orb, CharacterBody body)
        {
            // Start is sent ahead of OnTriggerStay so the pickup runs its own setup before it sees
            // the holder's collider.
            orb.SendMessage("Start");
            orb.SendMessage("OnTriggerStay", body.GetComponent<Collider>());
        }

        [Fact]
        public void HolderCollectsTheOrbsItsGroundJumpsRaiseAndSpendsThemOnAnExtraJump()
        {
            CharacterBody holder = Game.Holder("CoastalCoral", 1);

            for (int i = 0; i < 2; i++)
            {
                Assert.Equal(holder.jumpPower, Jump(holder, grounded: true).velocity.y);
                // Single also proves the previous round's orb is gone: destroying it runs
                // NetworkIdentity.OnDestroy, which drops it from NetworkServer.objects.
                GameObject orb = NetworkServer.objects.Values.Single(o => o.GetComponent<CoastalCoralPickup>()).gameObject;
                // The orb must appear between 3.5 and 5 units above the holder.
                Assert.InRange(orb.transform.position.y - holder.transform.position.y, 3.5f, 5f);
                Assert.Same(holder, orb.GetComponent<CoastalCoralPickup>().ownerBody);
                Touch(orb, holder);
                // Unity's overloaded bool conversion is false for a destroyed object, so this
                // checks the touch consumed the orb.
                Assert.False(orb);
            }
            // With one stack the two charges both fit.
            Assert.Equal(2, holder.GetBuffCount(CoastalCoral.coralJump));

            // The air press succeeds on charges alone and spends both, taking the count from 2 to
            // 0.
            Assert.Equal(holder.jumpPower, Jump(holder, grounded: false).velocity.y);
            Assert.Equal(0, holder.GetBuffCount(CoastalCoral.coralJump));
        }

        [Fact]
        public void AnOrbAddsOneChargeUpToTheStacksMaximum()
        {
            CharacterBody holder = Game.Holder("CoastalCoral", 2);
            holder.SetBuffCount(CoastalCoral.coralJump.buffIndex, 3);

            GameObject orb = Object.Instantiate(CoastalCoral.CCPickupOrb);
            Touch(orb, holder);
            // One orb adds one charge: 3 becomes 4, the cap for two stacks.
            Assert.Equal(4, holder.GetBuffCount(CoastalCoral.coralJump));
            Assert.False(orb);

            // At the cap, a further orb adds nothing and the count stays 4.
            Touch(Object.Instantiate(CoastalCoral.CCPickupOrb), holder);
            Assert.Equal(4, holder.GetBuffCount(CoastalCoral.coralJump));
        }

        [Fact]
        public void AnExtraJumpSpendsItsCostAndNeedsThatMany()
        {
            CharacterBody holder = Game.Holder("CoastalCoral", 2);
            holder.SetBuffCount(CoastalCoral.coralJump.buffIndex, 3);
            // jumpCount 1 marks the body's own air jump as already used, so the next press can
            // only be a charge-paid extra jump.
            holder.GetComponent<CharacterMotor>().jumpCount = 1;

            Assert.Equal(holder.jumpPower, Jump(holder, grounded: false).velocity.y);
            // The cost is two charges: 3 minus 2 leaves 1.
            Assert.Equal(1, holder.GetBuffCount(CoastalCoral.coralJump));

            // With 1 charge left, fewer than the cost of 2, the press is refused and the velocity
            // stays 0.
            Assert.Equal(0f, Jump(holder, grounded: false).velocity.y);
            Assert.Equal(1, holder.GetBuffCount(CoastalCoral.coralJump));
        }

        [Fact]
        public void TheDisplayBrightensAsTheChargesGrow()
        {
            CharacterBody holder = Game.Holder("CoastalCoral", 1);
            GameObject display = holder.GetComponent<ModelLocator>().modelTransform.GetComponent<CharacterModel>().parentedPrefabDisplays.Single().instance;
            // The second material of the display's first MeshRenderer carries the glow being
            // checked.
            Material material = display.GetComponentInChildren<MeshRenderer>().materials[1];

            display.SendMessage("Start");
            // With no charges the boost starts at 0; the display then reads the count on each
            // FixedUpdate, expecting 0.2 at one charge and 0.6 at two.
            Assert.Equal(0f, material.GetFloat("_AlphaBoost"));
            holder.SetBuffCount(CoastalCoral.coralJump.buffIndex, 1);
            display.SendMessage("FixedUpdate");
            Assert.Equal(0.2f, material.GetFloat("_AlphaBoost"));
            holder.SetBuffCount(CoastalCoral.coralJump.buffIndex, 2);
            display.SendMessage("FixedUpdate");
            Assert.Equal(0.6f, material.GetFloat("_AlphaBoost"));
        }
    }
}
