/*
 * Starts the plug-in with no config file or with a one-section config and checks which items reach
 * the item catalog and what is written back to the config file.
 */
using System.IO;
using RoR2;
using Xunit;

namespace SeekingTheVoid.Tests
{
    public class PluginTests
    {
        [Fact]
        public void DefaultConfigRegistersAllButStrawPairyAndWritesTheConfigFile()
        {
            string configFile = Game.Start();

            Assert.NotEqual(ItemIndex.None, ItemCatalog.FindItemIndex("CoastalCoral"));
            Assert.NotEqual(ItemIndex.None, ItemCatalog.FindItemIndex("ToxicodendronBrine"));
            Assert.NotEqual(ItemIndex.None, ItemCatalog.FindItemIndex("RazorPenny"));
            // Straw-Pair-y is the only item left out when no config exists.
            Assert.Equal(ItemIndex.None, ItemCatalog.FindItemIndex("StrawPairy"));
            // The item's internal name and its shown name differ.
            Assert.Equal("Drowning Ivy", Language.GetString(ItemCatalog.GetItemDef(ItemCatalog.FindItemIndex("ToxicodendronBrine")).nameToken));
            // With no config given, the plug-in writes its own file, sections included.
            Assert.Contains("[Straw-Pair-y]", File.ReadAllText(configFile));
        }

        [Theory]
        [InlineData(Game.StrawPairyEnabled, "StrawPairy", true)]
        [InlineData("[Razor Penny]\nEnabled = false\n", "RazorPenny", false)]
        public void ConfigChoosesWhichItemsLoad(string config, string item, bool registered)
        {
            Game.Start(config);

            // Each case flips one section's Enabled flag against its default.
            Assert.Equal(registered, ItemCatalog.FindItemIndex(item) != ItemIndex.None);
        }
    }
}
