/*
 * Shows one message box button in one of two visual variants, each a button with its own text, and
 * keeps the whole object's visibility in step with the bound button view model. A button model and
 * a text model are bound separately, and each goes to both variants at once. Switching the theme
 * therefore only toggles which variant is active, with no rebinding.
 */
using UnityEngine;

namespace Talmero.App
{
    public class MessageBoxItemButtonView : TalmeroView
    {
        [SerializeField] private TalmeroButton type1;
        [SerializeField] private TalmeroText type1Text;
        [SerializeField] private TalmeroButton type2;
        [SerializeField] private TalmeroText type2Text;

        public void SetTheme(MessageBoxButtonType theme)
        {
            // Any theme value other than Type1 or Type2 hides both variants, so the item shows no
            // button at all.
            if (theme == MessageBoxButtonType.Type1)
            {
                type1.gameObject.SetActive(true);
                type2.gameObject.SetActive(false);
            }
            else if (theme == MessageBoxButtonType.Type2)
            {
                type1.gameObject.SetActive(false);
                type2.gameObject.SetActive(true);
            }
            else
            {
                type1.gameObject.SetActive(false);
                type2.gameObject.SetActive(false);
            }
        }

        protected override bool BindImpl(IViewModel viewModel)
        {
            // The return value tells the base class whether the model was accepted; a model that
            // is neither a button nor a text model is rejected with false.
            if (viewModel is TalmeroButtonVM buttonVM)
            {
                type1.Bind(buttonVM);
                type2.Bind(buttonVM);
                return true;
            }
            if (viewModel is TalmeroTextVM textVM)
            {
                type1Text.Bind(textVM);
                type2Text.Bind(textVM);
                return true;
            }
            return false;
        }

        protected override void UnbindImpl(IViewModel viewModel)
        {
            if (viewModel is TalmeroButtonVM buttonVM)
            {
                type1.Unbind(buttonVM);
                type2.Unbind(buttonVM);
                return;
            }
            if (viewModel is TalmeroTextVM textVM)
            {
                type1Text.Unbind(textVM);
                type2Text.Unbind(textVM);
            }
        }

        protected override void InitializeViewImpl()
        {
            var btnVM = GetViewModel<TalmeroButtonVM>();
            if (btnVM != null)
            {
                // Only the button model decides the item's visibility; with no button model bound,
                // the active state is left as it is.
                gameObject.SetActive(btnVM.Visible);
            }
        }

        protected override void OnPropertyChangedImpl(IViewModel vm, string name)
        {
            // Other property names, and changes from the text model, are ignored here.
            if (vm is TalmeroButtonVM role && name == nameof(TalmeroViewModel.Visible))
            {
                gameObject.SetActive(role.Visible);
            }
        }
    }
}
