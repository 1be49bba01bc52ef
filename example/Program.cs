// The host's part and no more: as BepInEx does, add the plug-in to a GameObject (which runs its
// Awake), then let the stand-in game load its content and run its system initializers, and print
// the items that the plug-in registered. Edit BepInEx/config/obtetro.SeekingTheVoid.cfg, written
// in the working folder by the first run, to choose which items load on the next.
using System;
using RoR2;
using RoR2.ContentManagement;
using StandIn;
using UnityEngine;

new GameObject("BepInEx_Manager").AddComponent<SeekingTheVoid.SeekingTheVoid>();
Host.LoadGame();
foreach (ContentPack pack in ContentManager.allLoadedContentPacks)
{
    if (pack.identifier != "R2API")
    {
        continue;
    }
    foreach (ItemDef item in pack.itemDefs)
    {
        if (!item.hidden)
        {
            Console.WriteLine($"{Language.GetString(item.nameToken)}: {Language.GetString(item.descriptionToken)}");
        }
    }
}
