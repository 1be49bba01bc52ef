/*
 * Tints an item display by the holder's coral charges. On start it finds the owning body and the
 * mesh's second material, and sets that material's _AlphaBoost to zero. After that, every physics
 * step sets _AlphaBoost from the coral buff count. If Start finds no CharacterModel, FixedUpdate
 * never does anything.
 */
using UnityEngine;
using RoR2;

namespace SeekingTheVoid
{
    public class CoastalCoralDisplayUpdater : MonoBehaviour
    {
        public MeshRenderer meshRenderer;
        private Material buffActiveDisplayMaterial;
        private CharacterBody body;
        private BuffIndex coastalCoralBuffIndex;

        private void Start()
        {
            CharacterModel component = base.GetComponentInParent<CharacterModel>();
            this.meshRenderer = base.GetComponentInChildren<MeshRenderer>();
            if (component)
            {
                this.body = component.body;
                if (this.body)
                {
                    this.coastalCoralBuffIndex = CoastalCoral.coralJump.buffIndex;
                }
                // Renderer.materials returns instanced copies, so tinting affects only this
                // renderer; the mesh must have at least two materials.
                this.buffActiveDisplayMaterial = this.meshRenderer.materials[1];
                this.buffActiveDisplayMaterial.SetFloat("_AlphaBoost", 0.0f);
            }
        }

        

        private void OnDestroy()
        {
        }
        

        private void FixedUpdate()
        {
            // Skips updates until Start has found all three references.
            if (this.buffActiveDisplayMaterial && this.meshRenderer && this.body)
            {
                // If costToJump were 3: a count of 0 keeps 0, a count of 1 or 2 gives 0.2, and a
                // count of 3 or more gives 0.6.
                float num = 0.0f;
                if (this.body.GetBuffCount(CoastalCoral.coralJump) > 0
                    && this.body.GetBuffCount(CoastalCoral.coralJump) < CoastalCoral.costToJump)
                {
                    num = 0.2f;
                }
                else if (this.body.GetBuffCount(CoastalCoral.coralJump) >= CoastalCoral.costToJump)
                {
                    num = 0.6f;
                }
                this.buffActiveDisplayMaterial.SetFloat("_AlphaBoost", num);
            }
        }
    }
}
