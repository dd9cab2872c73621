/*
 * Draws a VolumeRenderObject by ray-marching inside a cube with a "VolumeRaymarch" material.
 * Render object callbacks and the public transfer-function methods only set two dirty flags.
 * Update rebuilds the volume data first when the volume changed, which also forces the material
 * step, and then sets the textures, value window, render mode and lighting keywords on the
 * material bound to the render object's VolumeRaymarch entry. EnsureVolumeMaterial adds that entry
 * once both a provider and the renderer exist, either in Init or when the provider is assigned
 * later. The noise texture and a default transfer function are created on the first material pass
 * and freed with the item.
 */
using System;
using Talmero.Core;
using Talmero.Render;
using UnityEngine;
using UnityEngine.Rendering;

namespace Talmero.App.Render
{
    /// <summary>
    /// Unity render item for volumetric data. Owns the 3D texture lifetime and feeds
    /// the shader parameters.
    /// </summary>
    public partial class VolumeRenderItem : RenderItemBase
    {
        private MeshRenderer _renderer;
        private MeshFilter _filter;
        private RenderingVolumeData _renderData;
        private TransferFunction _transferFunction;
        private Texture2D _noiseTexture;
        /// <summary>
        /// Set by volume changes. Update rebuilds the volume data at most once per frame.
        /// </summary>
        private bool _volumeDirty;
        /// <summary>
        /// Set by changes that touch only shader parameters, and after every volume rebuild.
        /// </summary>
        private bool _materialDirty;

        /// <summary>
        /// Side length of the square noise texture: 512 by 512 texels of one byte each.
        /// </summary>
        private const int NoiseTextureSize = 512;

        private VolumeRenderObject VolumeObject => _renderObj as VolumeRenderObject;
        public TransferFunction TransferFunction => _transferFunction;
        public RenderingVolumeData RenderData => _renderData;

        public VolumeRenderItem(VolumeRenderObject renderNode, GameObject reference = null)
            : base(renderNode, reference)
        {
            Init(renderNode);
        }

        public VolumeRenderItem(VolumeRenderObject renderNode, EmptyItem replacedItem)
            : base(renderNode, replacedItem)
        {
            Init(renderNode);
        }

        private void Init(VolumeRenderObject node)
        {
            InitUnityComponent();
            SetNodeAction(node);
            EnsureVolumeMaterial();
            // A volume present at creation is uploaded on the first Update, not here.
            if (node.Volume != null)
            {
                _volumeDirty = true;
            }
        }

        /// <summary>
        /// When the provider is assigned after construction, as AddEvent does, this is where the
        /// material entry is first added.
        /// </summary>
        protected override void OnMaterialProviderAssigned()
        {
            EnsureVolumeMaterial();
        }

        private void EnsureVolumeMaterial()
        {
            var volumeObj = VolumeObject;
            // Both the provider and the renderer are needed, because adding the entry raises a
            // material-list change that the base class applies to the renderer through the
            // provider.
            if (volumeObj == null || MaterialProvider == null || _renderer == null)
            {
                return;
            }

            // The entry is added only when missing, so repeated calls add it once.
            if (volumeObj.FindMaterial("VolumeRaymarch") == null)
            {
                volumeObj.AddMaterial(MaterialHandler.Instance.CreateOrFindMaterial("VolumeRaymarch", -1));
            }
        }

        protected override GameObject CreateBaseObject()
        {
            var go = GameObject.CreatePrimitive(PrimitiveType.Cube);
            go.name = "VolumeRenderItem";
            // The primitive's collider is removed. Destroy takes effect at the end of the frame.
            var collider = go.GetComponent<Collider>();
            if (collider != null)
            {
                UnityEngine.Object.Destroy(collider);
            }
            return go;
        }

        private void InitUnityComponent()
        {
            _renderData = new RenderingVolumeData();

            _renderer = _gameObject.GetComponent<MeshRenderer>();
            if (_renderer == null)
            {
                _renderer = _gameObject.AddComponent<MeshRenderer>();
            }

            _filter = _gameObject.GetComponent<MeshFilter>();
            if (_filter == null)
            {
                _filter = _gameObject.AddComponent<MeshFilter>();
            }

            if (_filter.sharedMesh == null)
            {
                // A filter without a mesh gets Unity's built-in cube as the surface for the
                // ray-marcher.
                _filter.sharedMesh = Resources.GetBuiltinResource<Mesh>("Cube.fbx");
            }

            // The slots start empty so that they come only from the render object's material list.
            // Shadows are turned off for the volume cube.
            _renderer.sharedMaterials = Array.Empty<Material>();
            _renderer.shadowCastingMode = ShadowCastingMode.Off;
            _renderer.receiveShadows = false;
        }

        private void SetNodeAction(VolumeRenderObject node)
        {
            // Assigning replaces any handler an earlier item installed on the node.
            node.action = OnVolumeAction;
            node.renderModeCb = OnRenderModeChanged;
            node.visibleWindowCb = OnVisibleWindowChanged;
            node.lightingCb = OnLightingChanged;
        }

        /// <summary>
        /// UpdateVolumeForced and UpdateVolume both force a re-upload; other action types are
        /// ignored.
        /// </summary>
        private void OnVolumeAction(VolumeActionType type)
        {
            switch (type)
            {
                case VolumeActionType.UpdateVolumeForced:
                case VolumeActionType.UpdateVolume:
                    _volumeDirty = true;
                    break;
                case VolumeActionType.UpdateRender:
                    _materialDirty = true;
                    break;
            }
        }

        private void OnRenderModeChanged(VolumeRenderMode mode) => _materialDirty = true;
        private void OnLightingChanged(bool enabled) => _materialDirty = true;

        /// <summary>
        /// The window itself is read from the render object when the material is next applied.
        /// </summary>
        private void OnVisibleWindowChanged(double min, double max)
        {
            _materialDirty = true;
        }

        /// <summary>
        /// Assigns a transfer function whose texture drives the sampling colour table.
        /// </summary>
        public void SetTransferFunction(TransferFunction transferFunction)
        {
            // The previous function's texture is destroyed. The new function is handed over, and
            // this item later destroys its texture too.
            DestroyTransferFunction();
            _transferFunction = transferFunction;
            _materialDirty = true;
        }

        /// <summary>
        /// Regenerates the texture of the current transfer function.
        /// </summary>
        public void UpdateTransferFunction()
        {
            // Regenerates in place, so the material keeps the same texture object.
            _transferFunction?.GenerateTexture();
            _materialDirty = true;
        }

        internal override void Update()
        {
            if (Destroyed)
            {
                return;
            }

            // The volume step runs first because the material step reads the rebuilt data texture
            // and texture size.
            if (_volumeDirty)
            {
                _volumeDirty = false;
                UploadVolume();
                _materialDirty = true;
            }

            if (_materialDirty)
            {
                _materialDirty = false;
                ApplyMaterialProperties();
            }
        }

        /// <summary>
        /// With no volume, the data is released instead of rebuilt.
        /// </summary>
        private void UploadVolume()
        {
            var volume = VolumeObject?.Volume;
            if (volume == null)
            {
                _renderData.Release();
                return;
            }
            _renderData.Build(volume);
        }

        /// <summary>
        /// Returns early while the material entry or its binder is missing. The dirty flag was
        /// already cleared, so nothing is applied until the next change.
        /// </summary>
        private void ApplyMaterialProperties()
        {
            var volumeObj = VolumeObject;
            if (volumeObj == null)
            {
                return;
            }

            MaterialObject materialObject = volumeObj.FindMaterial("VolumeRaymarch");
            if (materialObject == null)
            {
                return;
            }

            MaterialBinder binder = MaterialProvider.FindMaterial(materialObject);
            if (binder == null || binder.UnityMaterial == null)
            {
                return;
            }

            Material material = binder.UnityMaterial;

            if (_noiseTexture == null)
            {
                _noiseTexture = NoiseVolumeGenerator.Generate(NoiseTextureSize, NoiseTextureSize);
            }
            if (_transferFunction == null)
            {
                // Falls back to the default CT preset when no function has been set.
                _transferFunction = TransferFunctionPresets.Default.Create();
            }

            material.SetTexture("_DataTex", _renderData.DataTexture);
            material.SetTexture("_NoiseTex", _noiseTexture);
            material.SetTexture("_TFTex", _transferFunction.GetTexture());

            material.SetVector("_TextureSize", _renderData.TextureSize);
            material.SetFloat("_MinVal", (float)volumeObj.VisibleMin);
            material.SetFloat("_MaxVal", (float)volumeObj.VisibleMax);

            SetModeKeywords(material, volumeObj.RenderMode);

            // Depth writing and early ray termination are always enabled; only lighting follows
            // the render object.
            material.EnableKeyword("DEPTHWRITE_ON");
            material.DisableKeyword("DEPTHWRITE_OFF");
            material.EnableKeyword("RAY_TERMINATE_ON");

            if (volumeObj.LightingEnabled)
            {
                material.EnableKeyword("LIGHTING_ON");
            }
            else
            {
                material.DisableKeyword("LIGHTING_ON");
            }
        }

        /// <summary>
        /// Every mode keyword is cleared first so that at most one is enabled. A mode outside the
        /// three leaves none enabled.
        /// </summary>
        private static void SetModeKeywords(Material material, VolumeRenderMode mode)
        {
            material.DisableKeyword("MODE_DVR");
            material.DisableKeyword("MODE_MIP");
            material.DisableKeyword("MODE_SURF");

            switch (mode)
            {
                case VolumeRenderMode.DirectVolumeRendering: material.EnableKeyword("MODE_DVR"); break;
                case VolumeRenderMode.MaximumIntensityProjection: material.EnableKeyword("MODE_MIP"); break;
                case VolumeRenderMode.IsosurfaceRendering: material.EnableKeyword("MODE_SURF"); break;
            }
        }

        private void DestroyTransferFunction()
        {
            if (_transferFunction != null)
            {
                _transferFunction.DestroyTexture();
                _transferFunction = null;
            }
        }

        protected override Renderer GetRender() => _renderer;

        /// <summary>
        /// Frees the volume data, the noise texture and the transfer function, then drops the
        /// delegates set in SetNodeAction.
        /// </summary>
        protected override void OnDestroyItem()
        {
            if (_renderData != null)
            {
                _renderData.Dispose();
                _renderData = null;
            }

            if (_noiseTexture != null)
            {
                UnityEngine.Object.Destroy(_noiseTexture);
                _noiseTexture = null;
            }

            DestroyTransferFunction();

            if (_renderObj is VolumeRenderObject volumeObj)
            {
                volumeObj.ClearRenderObjectCB();
            }
        }
    }
}
