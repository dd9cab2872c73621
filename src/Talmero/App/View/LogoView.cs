/*
 * Picks one of three logo images and binds a fresh image view model to it once the app config has
 * a logo path. InitializeComponentImpl starts the load without awaiting it, and the view accepts
 * no view model from outside.
 */
using System;
using Cysharp.Threading.Tasks;
using Talmero.App.Logic;
using Talmero.Core;
using UnityEngine;

namespace Talmero.App.View
{
    public class LogoView : TalmeroView
    {
        [SerializeField]
        private TalmeroImage _evroliaLogo;
        
        [SerializeField]
        private TalmeroImage _baseLogo;

        [SerializeField]
        private TalmeroRawImage _dynamicLogo;

        /// <summary>
        /// Polls once per frame until the path is non-null. Outside play mode the _evroliaLogo
        /// image is used, an empty path selects _baseLogo, and any other path is loaded from file
        /// into _dynamicLogo.
        /// </summary>
        private async UniTask ImageLoadTry()
        {
            while (AppData.Instance.Config.AppLogoFilePath == null)
            {
                await UniTask.Yield();
            }
            
            var vm = new TalmeroImageVM();

            if (Application.isPlaying)
            {
                if (AppData.Instance.Config.AppLogoFilePath is { Length: > 0 })
                {
                    _dynamicLogo.Bind(vm);
                    vm.SetImageFromFile(AppData.Instance.Config.AppLogoFilePath);
                }
                else
                {
                    _baseLogo.Bind(vm);
                }
            }
            else
            {
                _evroliaLogo.Bind(vm);
            }
        }

        #region Overrides of TalmeroView

        protected override bool BindImpl(IViewModel viewModel)
        { return false;
        }

        protected override void UnbindImpl(IViewModel viewModel)
        {
        }

        protected override void InitializeComponentImpl()
        {
            ImageLoadTry().Forget();
        }
        
        #endregion
    }
}
