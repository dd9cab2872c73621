using System;
using System.Collections.Generic;
using Talmero.Core;

namespace Talmero.App
{
    /// <summary>
    /// 스크롤 영역 ViewModel
    /// </summary>
    public class TalmeroScrollVM : TalmeroViewModel
    {
        /// <summary>
        /// 스크롤 항목 목록
        /// </summary>
        public readonly TalmeroObservableList<TalmeroScrollItemVM> itemList = new TalmeroObservableList<TalmeroScrollItemVM>();

        /// <summary>
        /// 항목 목록 반환
        /// </summary>
        public IReadOnlyList<TalmeroScrollItemVM> ItemList => itemList;

        /// <summary>
        /// 항목 클릭 명령 생성 함수
        /// </summary>
        public Func<TalmeroScrollVM, TalmeroScrollItemVM, ICommand> itemClickCommandFunc { get; set; } = null;


        /// <summary>
        /// 스크롤 항목 추가
        /// </summary>
        /// <param name="text">텍스트</param>
        /// <param name="referenceData">참조 데이터</param>
        /// <returns>생성된 항목 ViewModel</returns>
        public TalmeroScrollItemVM AddItem(string text, object referenceData = null)
        {
            // The item keeps this scroll VM as its owner, so a click command built by
            // itemClickCommandFunc can reach back to the list.
            var itemVM = new TalmeroScrollItemVM(this, referenceData);
            itemVM.text.Text = text;
            itemList.Add(itemVM);
            return itemVM;
        }


        /// <summary>
        /// 사용자 정의 스크롤 항목 추가
        /// </summary>
        /// <typeparam name="T">스크롤 항목 타입</typeparam>
        /// <param name="text">텍스트</param>
        /// <param name="data">데이터</param>
        /// <returns>생성된 항목 ViewModel</returns>
        public T AddItem<T>(string text, object data = null) where T : TalmeroScrollItemVM
        {
            // T must have a public constructor taking (TalmeroScrollVM, object); otherwise
            // Activator throws at run time, not at compile time.
            T itemVM = (T)Activator.CreateInstance(typeof(T), this, data);
            itemVM.text.Text = text;
            itemList.Add(itemVM);

            return itemVM;
        }

        /// <summary>
        /// 스크롤 항목 제거
        /// </summary>
        /// <param name="item">제거할 항목</param>
        public void RemoveItem(TalmeroScrollItemVM item)
        {
            // Removing an item that is absent is a silent no-op, so callers may call this twice
            // without error.
            if (itemList.Contains(item))
            {
                itemList.Remove(item);
            }
        }

        /// <summary>
        /// 항목 인덱스 반환
        /// </summary>
        /// <param name="item">항목</param>
        /// <returns>항목 인덱스</returns>
        public int GetItemIndex(TalmeroScrollItemVM item)
        {
            // Returns -1 when the item is not in the list.
            return itemList.IndexOf(item);
        }

        /// <summary>
        /// 내부 종료 구현 메서드
        /// </summary>
        protected override void DisposeImpl()
        {
            // Only clears the list; the item view-models are not disposed here, so whoever keeps a
            // reference to one owns its disposal.
            itemList.Clear();
        }
    }
}
