/*
 * Tests Straw-Pair-y, which must be enabled through the config: a holder gets one Gup ally tracked
 * in its master's deployables, boosted and marked to decay, with a replacement some time after it
 * is gone. It also checks how an AI holder's ally dies without splitting while an ordinary Gup
 * splits, and that the decay marker becomes real health decay only on a Geep body.
 */
using System.Linq;
using EntityStates.Gup;
using RoR2;
using Xunit;

namespace SeekingTheVoid.Tests
{
    public class StrawPairyTests
    {
        /// <summary>
        /// Picks out the holder's allies by their deployable slot and returns their masters.
        /// </summary>
        private static CharacterMaster[] Allies(CharacterBody holder) =>
            holder.master.deployablesList.Where(d => d.slot == StrawPairy.GupDeployable).Select(d => d.deployable.GetComponent<CharacterMaster>()).ToArray();

        [Fact]
        public void APlayerHolderSummonsOneBoostedGup()
        {
            CharacterBody holder = Game.Holder("StrawPairy", 2, config: Game.StrawPairyEnabled);

            // A single fixed update is enough for the first summon.
            Game.Tick(holder, 1);

            CharacterMaster gup = Allies(holder).Single();
            // With two stacks the ally carries 20 BoostDamage, 10 BoostHp and 45 of the decay
            // marker item.
            Assert.Equal(20, gup.inventory.GetItemCount(RoR2Content.Items.BoostDamage));
            Assert.Equal(10, gup.inventory.GetItemCount(RoR2Content.Items.BoostHp));
            Assert.Equal(45, gup.inventory.GetItemCount(StrawPairy.GeepGipDecayDef));
            Assert.Equal(TeamIndex.Player, gup.GetBody().teamComponent.teamIndex);
            Assert.Equal(SeekingTheVoid.gupSizeModifier, gup.GetBody().GetComponent<ModelLocator>().modelTransform.localScale.x);
            // The ally's name token is changed from the stock guppy one.
            Assert.NotEqual("GUPPY_BODY_NAME", gup.GetBody().baseNameToken);

            Game.Tick(holder, 2000);
            // After 2000 more ticks the same ally is still the only one, so no second ally is
            // summoned while the first lives.
            Assert.Same(gup, Allies(holder).Single());
        }

        [Fact]
        public void ANewGupComesThirtySecondsAfterTheLastIsGone()
        {
            CharacterBody holder = Game.Holder("StrawPairy", 1, config: Game.StrawPairyEnabled);
            Game.Tick(holder, 1);
            Allies(holder).Single().TrueKill();

            // 1490 ticks fall short of the thirty seconds in the test's name and 1510 pass it,
            // which matches a fixed step of 0.02 seconds.
            Game.Tick(holder, 1490);
            Assert.Empty(Allies(holder));
            Game.Tick(holder, 20);
            Assert.Single(Allies(holder));
        }

        [Fact]
        public void AnAIHoldersGuppyDiesWithoutSplittingWhileAGupSplits()
        {
            // With player false the master has no PlayerCharacterMasterController, so the holder
            // is AI.
            CharacterBody holder = Game.Holder("StrawPairy", 1, player: false, config: Game.StrawPairyEnabled);
            Game.Tick(holder, 1);
            CharacterBody guppy = Allies(holder).Single().GetBody();
            CharacterBody gup = Game.Spawn(TeamIndex.Monster, player: false, bodyName: "GupBody");

            var guppyDeath = new BaseSplitDeath { characterBody = guppy };
            guppyDeath.OnEnter();
            var gupDeath = new BaseSplitDeath { characterBody = gup };
            gupDeath.OnEnter();

            // An AI holder's ally keeps the stock guppy name token, unlike a player holder's.
            Assert.Equal("GUPPY_BODY_NAME", guppy.baseNameToken);
            // Zero spawns and no spawn card mean the AI holder's guppy leaves nothing behind on
            // death.
            Assert.Equal(0, guppyDeath.spawnCount);
            Assert.Null(guppyDeath.characterSpawnCard);
            // A Gup not owned by a holder still splits as usual.
            Assert.True(gupDeath.spawnCount > 0);
        }

        [Fact]
        public void AGeepTurnsItsDecayMarkerIntoHealthDecayWhileOtherBodiesKeepIt()
        {
            Game.Start(Game.StrawPairyEnabled);
            CharacterBody geep = Game.Spawn(TeamIndex.Player, player: false, bodyName: "GeepBody");
            CharacterBody other = Game.Spawn(TeamIndex.Player, player: false);
            geep.inventory.GiveItem(StrawPairy.GeepGipDecayDef, 45);
            other.inventory.GiveItem(StrawPairy.GeepGipDecayDef, 45);

            // One tick on each body is enough for the swap to happen or not.
            Game.Tick(geep, 1);
            Game.Tick(other, 1);

            // On the Geep all 45 markers become 45 HealthDecay and none are left, while the
            // Commando body keeps its 45 markers and gets no decay.
            Assert.Equal(45, geep.inventory.GetItemCount(RoR2Content.Items.HealthDecay));
            Assert.Equal(0, geep.inventory.GetItemCount(StrawPairy.GeepGipDecayDef));
            Assert.Equal(0, other.inventory.GetItemCount(RoR2Content.Items.HealthDecay));
            Assert.Equal(45, other.inventory.GetItemCount(StrawPairy.GeepGipDecayDef));
        }
    }
}
