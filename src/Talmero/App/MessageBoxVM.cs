using Talmero.Core;
using Cysharp.Threading.Tasks;
using System;
using System.Collections.Generic;

namespace Talmero.App
{
    /// <summary>
    /// 메시지 박스 ViewModel
    /// </summary>
    public class MessageBoxVM : TalmeroViewModel
    {
        /// <summary>
        /// 메시지 박스 항목 목록
        /// </summary>
        private readonly TalmeroObservableList<MessageBoxItemVM> _boxItems = new TalmeroObservableList<MessageBoxItemVM>();


        /// <summary>
        /// 항목 목록 반환
        /// </summary>
        public IReadOnlyList<MessageBoxItemVM> BoxItems => _boxItems;


        /// <summary>
        /// 메시지 박스 항목 변경 이벤트
        /// </summary>
        public event EventHandler<CollectionChangedEventArgs<MessageBoxItemVM>> BoxItemsChanged { add => _boxItems.CollectionChanged += value; remove => _boxItems.CollectionChanged -= value; }

        /// <summary>
        /// 메시지 박스 항목 생성
        /// </summary>
        /// <returns>생성된 메시지 박스 항목</returns>
        public MessageBoxItemVM CreateBoxItem()
        {
            // EndBoxItem is passed as the end callback, so a button click removes the item from
            // this list.
            var boxItem = new MessageBoxItemVM(EndBoxItem);
            _boxItems.Add(boxItem);

            // 메시지 박스 생성 시 입력 막기
            TalmeroInput.AddWhiteList("Empty");

            return boxItem;
        }


        /// <summary>
        /// 메시지 박스 항목 종료
        /// </summary>
        /// <param name="item">메시지 박스 항목</param>
        private void EndBoxItem(MessageBoxItemVM item)
        {
            // Dispose is called only when the item was still in the list, which stops a double
            // dispose when the item ends twice.
            if (_boxItems.Remove(item))
            {
                item.Dispose();
            }

            // 메시지 박스가 없을 경우 입력 허용
            if (_boxItems.Count == 0)
            {
                TalmeroDebug.Log("MessageBoxVM: All box items removed. Removing 'Empty' from input whitelist.");
                TalmeroInput.RemoveWhiteList("Empty");

            }
        }
    }
}
