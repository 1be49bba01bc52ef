// Stand-in for the game's sound engine (Wwise). The stand-in plays no sound.
using UnityEngine;

public static class AkSoundEngine
{
    public static uint PostEvent(string in_pszEventName, GameObject in_gameObjectID) => 0;
}
