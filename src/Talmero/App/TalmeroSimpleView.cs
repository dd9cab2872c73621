/*
 * Generic view that follows only a TalmeroViewModel's Visible flag, activating or deactivating its
 * whole GameObject.
 */
using Talmero.Core;
using UnityEngine;

namespace Talmero.App
{
    public class TalmeroSimpleView : TalmeroView
    {
        protected override void InitializeViewImpl()
        {
            var model = GetViewModel<TalmeroViewModel>();
            if (model == null) return;

            gameObject.SetActive(model.Visible);
        }

        protected override bool BindImpl(IViewModel viewModel)
        {
            // Accepts a view model of any type, but only while _bindViewModels is empty.
            return _bindViewModels.Count == 0;
        }

        protected override void UnbindImpl(IViewModel viewModel)
        {
        }

        protected override void OnPropertyChangedImpl(IViewModel vm, string name)
        {
            // A view model that is not a TalmeroViewModel logs an error. Every property name other
            // than Visible is ignored.
            if (vm is not TalmeroViewModel viewModel)
            {
                TalmeroDebug.LogError("[TalmeroSimple] OnPropertyChangedImpl Failed: ViewModel is not of type TalmeroViewModel.");
                return;
            }

            switch (name)
            {
                case nameof(TalmeroViewModel.Visible):
                    gameObject.SetActive(viewModel.Visible);
                    break;
            }
        }
    }
}
