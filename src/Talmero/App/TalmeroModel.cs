/*
 * Base class for models that raise a property-changed event and dispose only once. SetProperty
 * raises the event only when the value differs. Dispose first tells DisposedEvent listeners, then
 * clears both events, then runs the subclass's DisposeImpl, and sets Disposed last. Exceptions in
 * the listeners or in DisposeImpl are logged rather than rethrown.
 */
using System;
using System.Collections.Generic;
using Talmero.Core;

namespace Talmero.App
{
    public abstract class TalmeroModel : IModel, INotifyPropertyChanged, IDisposable
    {
        public bool Disposed { get; private set; } = false;

        public event Action<IModel> DisposedEvent;

        public event Action<object, string> PropertyChanged;

        protected virtual void DisposeImpl() { }

        protected void SetProperty<T>(ref T field, T value, string propertyName)
        {
            // Uses the default equality comparer, so assigning an equal value raises no event.
            if (EqualityComparer<T>.Default.Equals(field, value)) return;

            field = value;
            PropertyChanged?.Invoke(this, propertyName);
        }

        protected void InvokePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, propertyName);
        }

        public void Dispose()
        {
            // A second call only logs a warning and returns.
            if (Disposed)
            {
                TalmeroDebug.LogWarning(GetType().FullName + " - Already disposed");
                return;
            }

            try
            {
                // Listeners run before the events are cleared, so they are still attached here;
                // Disposed still reads false during this call.
                DisposedEvent?.Invoke(this);
            }
            catch (Exception ex)
            {
                TalmeroDebug.LogError($"Exception in DisposedEvent: {ex}");
            }

            // Clearing both events before DisposeImpl means nothing the subclass does there
            // reaches old listeners.
            PropertyChanged = null;
            DisposedEvent = null;

            try
            {
                DisposeImpl();
            }
            catch (NotImplementedException)
            {
                TalmeroDebug.LogWarning(GetType().FullName + " - DisposeImpl does not  implemented");
            }
            catch (Exception ex)
            {
                TalmeroDebug.LogError($"Exception in DisposeImpl: {ex}");
            }

            // Set even when DisposeImpl threw, so a failed dispose is not retried.
            Disposed = true;
        }
    }

}
