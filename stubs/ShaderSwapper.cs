// Stand-in for ShaderSwapper, which swaps the stubbed shaders of an asset bundle's materials for the
// game's own over several frames. The stand-in draws nothing and has no shaders to swap.
using System.Collections;
using UnityEngine;

namespace ShaderSwapper
{
    public static class ShaderSwapper
    {
        public static IEnumerator UpgradeStubbedShadersAsync(AssetBundle assetBundle)
        {
            yield break;
        }
    }
}
