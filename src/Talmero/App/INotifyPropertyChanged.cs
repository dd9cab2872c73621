/*
 * Declares a PropertyChanged event passing the sender and a property name.
 */
using System;

namespace Talmero.App
{
    public interface INotifyPropertyChanged
    {
        event Action<object, string> PropertyChanged;
    }
}
