/*
 * Base for a dropdown row that can be bound to two models at once: its own item model and the
 * parent dropdown model. Each is stored in its own field and passed to a subclass hook. The
 * dropdown supplies a select function through SetSelectCommand, and subclasses use it to build the
 * command for their item.
 */
using System;
using UnityEngine;

namespace Talmero.App
{
    public abstract class TalmeroDropdownItemBase<TParentVM, TItemVM> : TalmeroView
        where TParentVM : TalmeroDropdownBaseVM<TItemVM>
        where TItemVM : TalmeroDropdownItemBaseVM
    {
        protected TItemVM _vm;
        protected TParentVM _parentVM;

        protected Func<TItemVM, ICommand> _selectCommandFunc;

        protected abstract void BindItem();

        protected abstract void BindParent();

        protected abstract void UnbindItem();

        protected abstract void UnbindParent();

        public void SetSelectCommand(Func<TItemVM, ICommand> command)
        {
            _selectCommandFunc = command;
        }

        /// <summary>
        /// 바인딩 구현
        /// </summary>
        /// <param name="viewModel"></param>
        /// <returns></returns>
        protected override bool BindImpl(IViewModel viewModel)
        {
            if (viewModel is TItemVM itemVM)
            {
                _vm = itemVM;

                BindItem();

                return true;
            }
            // Any model that is neither the item type nor the parent type is rejected with false.
            if (viewModel is TParentVM parentVM)
            {
                _parentVM = parentVM;

                BindParent();

                return true;
            }
            return false;
        }

        /// <summary>
        /// 언바인딩 구현
        /// </summary>
        /// <param name="viewModel"></param>
        protected override void UnbindImpl(IViewModel viewModel)
        {
            // Both checks run, so whichever stored model matches is released; each hook runs
            // before its field is cleared so it can still read the model.
            if (_vm == viewModel)
            {
                UnbindItem();
                _vm = null;
            }
            if (_parentVM == viewModel)
            {
                UnbindParent();
                _parentVM = null;
            }
        }
    }
}
