/*
 * Tests Toxicodendron Brine: a hit of at least four times the holder's damage applies a Fracture
 * DoT from the holder and starts a cooldown buff on the holder, and for Player or Monster victims
 * it parents a Weak ward to the victim, tracked as one of the victim master's deployables. The
 * tests then rule out small, block-bypassing and cooled-down hits, a second ward, and wards on
 * neutral victims. They also check that a projectile's DoT stack limit reaches the Fracture.
 */
using System.Linq;
using RoR2;
using RoR2.Projectile;
using UnityEngine;
using Xunit;

namespace SeekingTheVoid.Tests
{
    public class ToxicodendronBrineTests
    {
        /// <summary>
        /// A victim that has never taken a DoT may have no DotController, which gives an empty
        /// array instead of null.
        /// </summary>
        private static InflictDotInfo[] Dots(CharacterBody victim) =>
            victim.GetComponent<DotController>()?.dotStackList.ToArray() ?? new InflictDotInfo[0];

        /// <summary>
        /// Wards are counted through the victim master's deployables, so a second ward would show
        /// here.
        /// </summary>
        private static int Wards(CharacterBody victim) => victim.master.GetDeployableCount(ToxicodendronBrine.WeakWardDeployable);

        [Theory]
        [InlineData(1, 15f)]
        [InlineData(2, 12.75f)]
        public void ABigHitCollapsesTheVictimAndWardsIt(int stacks, float cooldown)
        {
            CharacterBody holder = Game.Holder("ToxicodendronBrine", stacks);
            CharacterBody victim = Game.Spawn(TeamIndex.Monster, player: false);

            // Four times the holder's damage is the smallest hit that triggers.
            Game.Hit(holder, victim, 4f * holder.damage);

            InflictDotInfo dot = Dots(victim).Single();
            Assert.Equal(DotController.DotIndex.Fracture, dot.dotIndex);
            Assert.Same(holder.gameObject, dot.attackerObject);
            // The cooldown is 15 seconds at one stack; 12.75 is 15 times 0.85, so a second stack
            // shortens it.
            Assert.Equal(cooldown, holder.timedBuffs.Single(b => b.buffIndex == ToxicodendronBrine.CrippleOnLargeHitCooldown.buffIndex).timer, 3);
            BuffWard ward = victim.GetComponentInChildren<BuffWard>();
            Assert.Same(RoR2Content.Buffs.Weak, ward.buffDef);
            // The ward carries the holder's team, so it weakens the other side.
            Assert.Equal(TeamIndex.Player, ward.GetComponent<TeamFilter>().teamIndex);
            Assert.Equal(1, Wards(victim));
        }

        [Theory]
        [InlineData(3.9f, DamageType.Generic, false)]
        [InlineData(4f, DamageType.BypassBlock, false)]
        [InlineData(4f, DamageType.Generic, true)]
        public void ASmallBypassingOrCooledDownHitDoesNothing(float multiple, DamageType damageType, bool onCooldown)
        {
            CharacterBody holder = Game.Holder("ToxicodendronBrine", 1);
            CharacterBody victim = Game.Spawn(TeamIndex.Monster, player: false);
            if (onCooldown)
            {
                // A triggering hit on a different victim first puts the holder on cooldown.
                Game.Hit(holder, Game.Spawn(TeamIndex.Monster, player: false), 4f * holder.damage);
            }

            // 3.9 times the damage falls below the threshold, and a BypassBlock hit does not count
            // even at 4 times.
            Game.Hit(holder, victim, multiple * holder.damage, damageType: damageType);

            Assert.Empty(Dots(victim));
            Assert.Equal(0, Wards(victim));
        }

        [Fact]
        public void AVictimKeepsOneWard()
        {
            CharacterBody holder = Game.Holder("ToxicodendronBrine", 1);
            CharacterBody other = Game.Spawn(TeamIndex.Player);
            other.inventory.GiveItem(ToxicodendronBrine.ToxicodendronBrineDef, 1);
            CharacterBody victim = Game.Spawn(TeamIndex.Monster, player: false);

            Game.Hit(holder, victim, 4f * holder.damage);
            Game.Hit(other, victim, 4f * other.damage);

            // A second holder's hit adds its own Fracture, but the victim still keeps a single
            // ward.
            Assert.Equal(2, Dots(victim).Length);
            Assert.Equal(1, Wards(victim));
        }

        [Fact]
        public void AVictimOutsideThePlayerAndMonsterTeamsGetsNoWard()
        {
            CharacterBody holder = Game.Holder("ToxicodendronBrine", 1);
            CharacterBody victim = Game.Spawn(TeamIndex.Neutral, player: false);

            Game.Hit(holder, victim, 4f * holder.damage);

            // A Neutral victim still gets the Fracture; only the ward is left out.
            Assert.Single(Dots(victim));
            Assert.Equal(0, Wards(victim));
        }

        [Fact]
        public void AProjectilesStackLimitReachesTheCollapse()
        {
            CharacterBody holder = Game.Holder("ToxicodendronBrine", 1);
            CharacterBody victim = Game.Spawn(TeamIndex.Monster, player: false);
            var projectile = new GameObject("Projectile");
            ProjectileDamage projectileDamage = projectile.AddComponent<ProjectileDamage>();
            // A projectile inflictor with its own stack limit set.
            projectileDamage.useDotMaxStacksFromAttacker = true;
            projectileDamage.dotMaxStacksFromAttacker = 3;

            Game.Hit(holder, victim, 4f * holder.damage, inflictor: projectile);

            // The limit of 3 set on the projectile is carried into the Fracture DoT.
            Assert.Equal(3u, Dots(victim).Single().maxStacksFromAttacker);
        }
    }
}
