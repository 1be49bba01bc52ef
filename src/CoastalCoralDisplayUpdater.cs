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
            if ((bool)(UnityEngine.Object)component)
            {
                this.body = component.body;
                if ((bool)(UnityEngine.Object)this.body)
                {
                    this.coastalCoralBuffIndex = CoastalCoral.coralJump.buffIndex;
                }
                this.buffActiveDisplayMaterial = this.meshRenderer.materials[1];
                this.buffActiveDisplayMaterial.SetFloat("_AlphaBoost", 0.0f);
            }
        }

        

        private void OnDestroy()
        {
        }
        

        private void FixedUpdate()
        {
            if ((bool)(UnityEngine.Object)this.buffActiveDisplayMaterial && (bool)(UnityEngine.Object)this.meshRenderer && (bool)(UnityEngine.Object)this.body)
            {
                float num = 0.0f;
                if (this.body.GetBuffCount(CoastalCoral.coralJump) > 0
                    && (float)this.body.GetBuffCount(CoastalCoral.coralJump) < (float)CoastalCoral.costToJump)
                {
                    num = 0.2f;
                }
                else if ((float)this.body.GetBuffCount(CoastalCoral.coralJump) >= (float)CoastalCoral.costToJump)
                {
                    num = 0.6f;
                }
                this.buffActiveDisplayMaterial.GetFloat("_AlphaBoost");
                this.buffActiveDisplayMaterial.SetFloat("_AlphaBoost", num);
            }
        }
    }
}
