/*
 * A view binds one or more view models, receives theme and locale changes, and returns bound view
 * models by index or type.
 */
namespace Talmero.App
{
    public interface IView
    {
        void Bind(IViewModel viewModel);

        void Unbind(IViewModel viewModel);

        void UnbindAll();

        void InitializeView(bool executeimmediately);

        void ApplyTheme(TalmeroTheme theme, bool forced = false);

        void ApplyLocale(string locale, bool forced = false);

        TalmeroViewModel GetViewModel(int index = 0);

        T GetViewModel<T>() where T : TalmeroViewModel;
    }
}
