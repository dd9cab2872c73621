/*
 * Shows image bytes from a TalmeroImageVM in a RawImage. It builds a Texture2D when the view is
 * initialized and whenever the ImageData property changes, while Enabled and Visible toggle the
 * RawImage component and its GameObject. The view owns the texture it creates: each rebuild and
 * OnDestroy destroy the previous one.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Talmero.App
{
    [RequireComponent(typeof(RawImage))]
    public class TalmeroRawImage : TalmeroView
    {
        [SerializeField] private RawImage _image;

        private Texture2D _texture;

        public RawImage UnityImage => _image;

        protected override void OnValidate()
        {
            base.OnValidate();
            // Fills the reference in the editor when it was not set in the inspector.
            if (_image == null) _image = GetComponent<RawImage>();
        }

        protected override bool BindImpl(IViewModel viewModel)
        {
            return viewModel is TalmeroImageVM;
        }

        protected override void UnbindImpl(IViewModel viewModel)
        {
        }

        protected override void InitializeViewImpl()
        {
            var model = GetViewModel<TalmeroImageVM>();
            if (model == null) return;

            _image.enabled = model.Enabled;
            _image.gameObject.SetActive(model.Visible);
            ApplyData(model);
        }

        protected override void OnPropertyChangedImpl(IViewModel vm, string name)
        {
            if (vm is not TalmeroImageVM model) return;
            switch (name)
            {
                case nameof(TalmeroViewModel.Enabled):
                    _image.enabled = model.Enabled;
                    break;
                case nameof(TalmeroViewModel.Visible):
                    _image.gameObject.SetActive(model.Visible);
                    break;
                case nameof(TalmeroImageVM.ImageData):
                    ApplyData(model);
                    break;
            }
        }

        private void ApplyData(TalmeroImageVM vm)
        {
            // The previous texture is destroyed before a new one is built, so at most one texture
            // created by this view exists at a time.
            if (_texture != null)
            {
                Destroy(_texture);
            }
            _texture = null;

            // Null or empty data clears the displayed texture.
            if (vm.ImageData == null || vm.ImageData.Length == 0)
            {
                _image.texture = null;
                return;
            }

            switch (vm.CurrentImageSource)
            {
                case TalmeroImageVM.ImageSource.File:
                    // LoadImage decodes PNG or JPG bytes and resizes the texture to the image's
                    // own size, so the 2x2 start size is replaced.
                    _texture = new Texture2D(2, 2);
                    _texture.LoadImage(vm.ImageData);
                    break;

                case TalmeroImageVM.ImageSource.RawDataByte:
                    // Raw bytes are read as Width*Height pixels of four bytes each, with no mip
                    // levels. For example, 4x2 takes 32 bytes. Apply uploads the data to the GPU.
                    _texture = new Texture2D(vm.Width, vm.Height, TextureFormat.RGBA32, mipChain: false);
                    _texture.LoadRawTextureData(vm.ImageData);
                    _texture.Apply();
                    break;

                case TalmeroImageVM.ImageSource.RawDataFloat:
                    // Float data takes 16 bytes per pixel (four 32-bit floats) and is read as
                    // linear. For example, 4x2 takes 128 bytes.
                    _texture = new Texture2D(vm.Width, vm.Height, TextureFormat.RGBAFloat, mipChain: false, linear: true);
                    _texture.LoadRawTextureData(vm.ImageData);
                    _texture.Apply();
                    break;

                // An unknown source leaves _texture null and assigns no new texture.
                default:
                    return;
            }

            _image.texture = _texture;
        }

        private void OnDestroy()
        {
            if (_texture != null)
            {
                Destroy(_texture);
                _texture = null;
            }
        }
    }
}
