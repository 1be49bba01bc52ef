/*
 * Tests the Razor Penny item: a flat crit bonus, gold paid to the holder's master when a rolled
 * crit deals direct damage, and a Roll of Pennies given to a holder turning into another Razor
 * Penny.
 */
using RoR2;
using UnityEngine.AddressableAssets;
using Xunit;

namespace SeekingTheVoid.Tests
{
    public class RazorPennyTests
    {
        [Fact]
        public void HolderGainsSevenCritAndItsCritsPayStacksTimesDifficultyInGold()
        {
            CharacterBody holder = Game.Holder("RazorPenny", 1);
            // The bonus is a flat 7, and going from one stack to three leaves it unchanged.
            Assert.Equal(holder.baseCrit + 7f, holder.crit);
            holder.inventory.GiveItem(RazorPenny.RazorPennyDef, 2);
            Assert.Equal(holder.baseCrit + 7f, holder.crit);

            Run.instance.difficultyCoefficient = 2.6f;
            Game.Hit(holder, Game.Spawn(TeamIndex.Monster), 10f, crit: true);

            // Three stacks times a difficulty of 2.6 is 7.8, and the master gets 7, so the
            // fraction is dropped.
            Assert.Equal(7u, holder.master.money);
        }

        [Theory]
        [InlineData(false, DamageType.Generic, 10f, 1f)]
        [InlineData(true, DamageType.DoT, 10f, 1f)]
        [InlineData(true, DamageType.Generic, 0f, 1f)]
        [InlineData(true, DamageType.Generic, 10f, 0f)]
        public void OnlyARolledCritThatDealsDirectDamagePays(bool crit, DamageType damageType, float damage, float procCoefficient)
        {
            CharacterBody holder = Game.Holder("RazorPenny", 3);

            // Each case breaks exactly one condition: no crit, a DoT hit, zero damage or a zero
            // proc coefficient.
            Game.Hit(holder, Game.Spawn(TeamIndex.Monster), damage, crit, procCoefficient, damageType);

            Assert.Equal(0u, holder.master.money);
        }

        [Fact]
        public void ARollOfPenniesGivenToAHolderTurnsIntoARazorPenny()
        {
            CharacterBody holder = Game.Holder("RazorPenny", 1);

            holder.inventory.GiveItem(Addressables.LoadAssetAsync<ItemDef>("RoR2/DLC1/GoldOnHurt/GoldOnHurt.asset").WaitForCompletion(), 1);

            // The Roll of Pennies never stays in the inventory; it is replaced, so one Razor Penny
            // plus the converted item makes 2.
            Assert.Equal(0, holder.inventory.GetItemCount(ItemCatalog.FindItemIndex("GoldOnHurt")));
            Assert.Equal(2, holder.inventory.GetItemCount(RazorPenny.RazorPennyDef));
        }
    }
}
