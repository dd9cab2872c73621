using UnityEngine;

namespace Talmero.App
{
    /// <summary>
    /// Selectable that accepts no view model of its own; only TalmeroSelectableCommandVM bindings
    /// handled by the base class apply.
    /// </summary>
    public sealed class TalmeroSelectable : TalmeroSelectableView
    {
        protected override bool BindImplChild(IViewModel viewModle)
        {
            return false;
        }

        protected override void UnbindImplChild(IViewModel viewModel)
        {
        }

    }
}
