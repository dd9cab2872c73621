/*
 * Model that wraps one value of type T and reports changes to it under a chosen property name
 * through TalmeroModel's event.
 */
using Talmero.Core;

namespace Talmero.App
{
    public class ValueTypeModel<T> : TalmeroModel
    {
        private string _propertyName;
        public string PropertyName => _propertyName;

        private T _value;
        public T Value
        {
            get => _value;
            // Raises PropertyChanged with the stored name, and only when the value really changes.
            set => SetProperty(ref _value, value, _propertyName);
        }

        public ValueTypeModel(string propertyName, T initialValue = default(T))
        {
            // The initial value is set straight into the field, so construction raises no event.
            _value = initialValue;
            _propertyName = propertyName;
            if (string.IsNullOrEmpty(_propertyName))
            {
                TalmeroDebug.LogWarning(GetType().FullName + " - Property name is null or empty, forced set Value");
                // A null or empty name is replaced by "Value" so events always carry a name.
                _propertyName = "Value";
            }
        }

        protected override void DisposeImpl()
        {

        }
    }
}
