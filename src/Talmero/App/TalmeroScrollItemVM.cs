/*
 * Holds one item of a scroll list view model: a reference to its parent list, an untyped data
 * payload, and text and toggle child view models.
 */
using System;
using Talmero.Core;

namespace Talmero.App
{
	public class TalmeroScrollItemVM : TalmeroViewModel
	{
		protected Func<TalmeroScrollVM, TalmeroScrollItemVM, ICommand> _clickCommandFunc;
		protected TalmeroScrollVM _parent;


		protected object _referenceData;
		public readonly TalmeroTextVM text = new();
		public readonly TalmeroToggleVM toggle = new();

		public TalmeroScrollItemVM(TalmeroScrollVM parent)
		{
			if (parent is null) {
				throw new ArgumentNullException(nameof(parent));
			}

			_parent = parent;

		}



		public TalmeroScrollItemVM(TalmeroScrollVM parent, object data)
		{
			if (parent is null) {
				throw new ArgumentNullException(nameof(parent));
			}

			_parent = parent;
			_referenceData = data;
		}



		public void SetData(object data)
		{
			_referenceData = data;
		}

		/// <summary>
		/// Returns null both when no data is set and when the data is not a T.
		/// </summary>
		public T GetData<T>() where T : class
		{
			if (_referenceData is not T t) {
				return null;
			}

			return t;
		}

		/// <summary>
		/// Evaluated on every read. The item's own function wins; otherwise the parent's
		/// itemClickCommandFunc is used, and the result is null when neither is set.
		/// </summary>
		public ICommand ClickedCmd => _clickCommandFunc == null ? 
			_parent?.itemClickCommandFunc?.Invoke(_parent, this) : 
			_clickCommandFunc.Invoke(_parent, this);

		public void SetClickCommandFunc(
			Func<TalmeroScrollVM, TalmeroScrollItemVM, ICommand> func)
		{
			_clickCommandFunc = func;
		}



		
	}
}
