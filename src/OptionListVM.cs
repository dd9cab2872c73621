/*
 * Exposes option rows, each pairing a toggle with a text label, as a read-only view over an
 * observable list whose change notifications are forwarded.
 */
using System.Collections.Generic;
using Talmero.App;

public class OptionRowVM : TalmeroViewModel
{
    public readonly TalmeroToggleVM Toggle = new TalmeroToggleVM();
    public readonly TalmeroTextVM Label = new TalmeroTextVM();
}

public class OptionListVM : TalmeroViewModel
{
    /// <summary>
    /// 标签
    /// </summary>
    public System.Collections.Generic.IReadOnlyList<OptionRowVM> Options => _categories;
    public event System.EventHandler<Talmero.Core.CollectionChangedEventArgs<OptionRowVM>> OptionsChanged
    {
        // Subscribers attach directly to the backing list's event, so they see every change made
        // to it.
        add => _categories.CollectionChanged += value;
        remove => _categories.CollectionChanged -= value;
    }
    private readonly Talmero.Core.TalmeroObservableList<OptionRowVM> _categories=new Talmero.Core.TalmeroObservableList<OptionRowVM>();
}
