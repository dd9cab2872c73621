using System;

namespace Talmero.Core
{
    /// <summary>
    /// Attribute to control serialization of properties in MeshFormat.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, Inherited = true)]
    public sealed class TalmeroSerializableAttribute : Attribute
    {
        /// <summary>
        /// Creates a serialization attribute that uses the property name.
        /// </summary>
        public TalmeroSerializableAttribute()
        {
        }

        /// <summary>
        /// Creates a serialization attribute with a custom property name.
        /// </summary>
        /// <param name="propertyName">Custom name to use in JSON</param>
        public TalmeroSerializableAttribute(string propertyName)
        {
            // A null name here behaves like the parameterless constructor, so the C# member name
            // is used in JSON.
            PropertyName = propertyName;
        }

        /// <summary>
        /// Custom property name in JSON (null means use C# property name).
        /// </summary>
        public string PropertyName { get; set; }
    }

    /// <summary>
    /// Attribute to exclude properties from MeshFormat serialization.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, Inherited = true)]
    public sealed class TalmeroIgnoreAttribute : Attribute
    {
    }
}
