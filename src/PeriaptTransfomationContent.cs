/*
 * Supplies a RoR2 content pack of crafting recipes built from item conversion pairs that other
 * content packs declare. Initialize subscribes to the content manager's provider collection, and
 * the game then drives the three async steps. The static load step puts whatever CraftableDefs sit
 * in the static craftables list into the pack. The generate step copies that pack to the output,
 * reads every peer pack's item relationship providers, and makes one recipe for each distinct pair
 * of the ConversionPeriapt void relationship type. Each recipe turns the pair's first item plus
 * the ConversionPeriapt item into the second item.
 */
using RoR2;
using RoR2.ContentManagement;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace SeekingTheVoid
{
    public class PeriaptTransfomationContent : IContentPackProvider
    {
        /// <summary>
        /// Fixed name the content manager knows this pack by; the static load step also writes it
        /// onto the pack.
        /// </summary>
        public string identifier
        {
            get
            {
                return "obtetro.SeekingTheVoid.PeriaptRecipes";
            }
        }

        /// <summary>
        /// Filled by LoadStaticContentAsync and copied out by GenerateContentPackAsync, so the
        /// static step has to come first.
        /// </summary>
        internal ContentPack content = new ContentPack();
        /// <summary>
        /// Shared by all instances and read once, when the static step copies it into an array;
        /// anything added after that step is not picked up.
        /// </summary>
        public static List<CraftableDef> craftables = new List<CraftableDef>();

        /// <summary>
        /// Without this call the provider is never offered to the content manager, and none of
        /// these recipes exist.
        /// </summary>
        public void Initialize()
        {
            ContentManager.collectContentPackProviders += AddSelf;
        }

        private void AddSelf(ContentManager.AddContentPackProviderDelegate add)
        {
            add(this);
        }

        public IEnumerator LoadStaticContentAsync(LoadStaticContentAsyncArgs args)
        {
            content.identifier = identifier;
            content.craftableDefs.Add(craftables.ToArray());
            args.ReportProgress(1f);
            yield break;
        }

        public IEnumerator FinalizeAsync(FinalizeAsyncArgs args)
        {
            args.ReportProgress(1f);
            yield break;
        }

        public IEnumerator GenerateContentPackAsync(GetContentPackAsyncArgs args)
        {
            // The output starts as a copy of the static pack, so the generated recipes are added
            // alongside the static ones rather than replacing them.
            ContentPack.Copy(this.content, args.output);
            List<CraftableDef> definitions = new List<CraftableDef>();
            // Holds conversion-type pairs gathered across all peers, each kept once so that each
            // gets exactly one recipe.
            List<ItemDef.Pair> list = new List<ItemDef.Pair>();
            foreach (ContentPackLoadInfo contentPackLoadInfo in args.peerLoadInfos)
            {
                // Both dictionaries are rebuilt for every peer, so grouping by relationship type
                // happens per pack and only the list carries results from one pack to the next.
                Dictionary<ItemRelationshipType, ItemDef.Pair[]> dictionary = new Dictionary<ItemRelationshipType, ItemDef.Pair[]>();
                ReadOnlyNamedAssetCollection<ItemRelationshipProvider> itemRelationshipProviders = contentPackLoadInfo.previousContentPack.itemRelationshipProviders;
                Dictionary<ItemRelationshipType, HashSet<ItemDef.Pair>> collection = new Dictionary<ItemRelationshipType, HashSet<ItemDef.Pair>>();
                foreach (ItemRelationshipProvider itemRelationshipProvider in itemRelationshipProviders)
                {
                    // Each relationship type gets its own set, so a pair repeated within one pack
                    // is stored once for that type.
                    if (!collection.ContainsKey(itemRelationshipProvider.relationshipType))
                    {
                        collection.Add(itemRelationshipProvider.relationshipType, new HashSet<ItemDef.Pair>());
                    }

                    // A provider that throws while its pairs are merged is logged and skipped, and
                    // the scan goes on with the rest.
                    try
                    {
                        HashSet<ItemDef.Pair> set;
                        if (itemRelationshipProvider.relationships != null && collection.TryGetValue(itemRelationshipProvider.relationshipType, out set))
                        {
                            set.UnionWith(itemRelationshipProvider.relationships);
                        }
                    }
                    catch (Exception e)
                    {
                        Log.Warning($"Error while adding relationships for type '{itemRelationshipProvider.relationshipType}': {e}");
                    }
                }
                dictionary.Clear();
                foreach (KeyValuePair<ItemRelationshipType, HashSet<ItemDef.Pair>> keyValuePair in collection)
                {
                    // This is a lazy query over the set. It is turned into a list before
                    // ExceptWith, because removing items from the set while the query is still
                    // enumerating it would throw.
                    IEnumerable<ItemDef.Pair> incompleteSets = from pair in keyValuePair.Value
                                                               where pair.itemDef1 == null || pair.itemDef2 == null
                                                               select pair;
                    foreach (ItemDef.Pair pair in incompleteSets)
                    {
                        Log.Warning("Trying to define a " + keyValuePair.Key.name + " relationship between " + pair.itemDef1?.name + " and " + pair.itemDef2?.name + ".");
                    }
                    keyValuePair.Value.ExceptWith(incompleteSets.ToList());
                    dictionary.Add(keyValuePair.Key, keyValuePair.Value.ToArray<ItemDef.Pair>());
                }
                ItemDef.Pair[] array2;
                // A pack that declares no pair of the conversion type adds nothing.
                if (!dictionary.TryGetValue(ConversionPeriapt.VoidItemRelationshipType, out array2))
                {
                    continue;
                }

                foreach (ItemDef.Pair pair2 in array2)
                {
                    // Contains relies on the pair's equality, so a pair found in more than one
                    // pack is listed only once.
                    if (!list.Contains(pair2))
                    {
                        list.Add(pair2);
                    }
                }
            }
            foreach (ItemDef.Pair pair3 in list)
            {
                // Unity's object truth test counts null or destroyed assets as false. A pair is
                // skipped with a warning if either of its items, or the periapt item, is missing.
                if (!(pair3.itemDef1 && pair3.itemDef2 && ConversionPeriapt.ConversionPeriaptDef))
                {
                    Log.Warning($"itemDef1 is null: {pair3.itemDef1 == null} itemDef2 is null: {pair3.itemDef2 == null} ConversionPeriaptDef is null: {ConversionPeriapt.ConversionPeriaptDef == null}");
                    continue;
                }
                // For items named X and Y, the name becomes PeriaptXToYCraftableDef.
                string name = "Periapt" + pair3.itemDef1.name + "To" + pair3.itemDef2.name + "CraftableDef";
                CraftableDef craftableDef = ScriptableObject.CreateInstance<CraftableDef>();
                // The recipe produces the pair's second item.
                craftableDef.pickup = pair3.itemDef2;
                craftableDef.name = name;
                // Two ingredients, the source item and the periapt, produce one result.
                Recipe recipe = new Recipe
                {
                    amountToDrop = 1,
                    ingredients = new RecipeIngredient[]
                    {
                        new RecipeIngredient
                        {
                            pickup = pair3.itemDef1,
                            type = IngredientTypeIndex.Common
                        },
                        new RecipeIngredient
                        {
                            pickup = ConversionPeriapt.ConversionPeriaptDef,
                            type = IngredientTypeIndex.Common
                        }
                    }
                };
                craftableDef.recipes = new Recipe[]
                {
                    recipe
                };
                definitions.Add(craftableDef);
                Log.Debug($"Added {pair3.itemDef1.name} + Corruption Periapt = {pair3.itemDef2.name}");
            }
            // The generated recipes are added after the copy of the static pack, so the output
            // holds both.
            args.output.craftableDefs.Add(definitions.ToArray<CraftableDef>());
            args.ReportProgress(1f);
            yield break;
        }
    }
}
