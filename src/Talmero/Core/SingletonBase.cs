using System;

namespace Talmero.Core
{
    /// <summary>
    /// One lazily created instance per subclass. The subclass may keep its constructor private:
    /// the instance is built through reflection, then its Initialize runs once.
    /// </summary>
    public abstract class SingletonBase<T> where T : SingletonBase<T>
    {
        private static readonly Lazy<T> _instance = new Lazy<T>(Create);

        public static T Instance => _instance.Value;

        protected SingletonBase() { }

        protected abstract void Initialize();

        private static T Create()
        {
            var instance = (T)Activator.CreateInstance(typeof(T), nonPublic: true);
            instance.Initialize();
            return instance;
        }
    }
}
