using Talmero.Core;

namespace Talmero.App.Logic
{
    /// <summary>
    /// Feature switches read from the program's settings file (AppConfig); a switch not set there
    /// is off.
    /// </summary>
    public static class FeatureSettings
    {
        public static bool IsLabAppeared() => SingletonBase<AppData>.Instance.Config.labAppeared;

        public static bool IsConfirmComplete() => SingletonBase<AppData>.Instance.Config.confirmComplete;
    }
}
