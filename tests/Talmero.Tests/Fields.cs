/*
 * Reads and writes instance fields by name through reflection, so tests can fill the fields an
 * inspector would set; Set and Get share one lookup that climbs the class chain.
 */
using System.Reflection;

namespace Talmero.Tests
{
    /// <summary>
    /// Sets and reads the private serialized fields the engine's inspector would fill.
    /// </summary>
    public static class Fields
    {
        private const BindingFlags Any = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        private static FieldInfo Find(object target, string name)
        {
            // Each class is asked in turn because GetField does not return a private field
            // declared on a base class.
            for (var type = target.GetType(); type != null; type = type.BaseType)
            {
                var field = type.GetField(name, Any);
                if (field != null) return field;
            }
            throw new System.MissingFieldException(target.GetType().Name, name);
        }

        public static void Set(object target, string name, object value) => Find(target, name).SetValue(target, value);

        public static T Get<T>(object target, string name) => (T)Find(target, name).GetValue(target);
    }
}
