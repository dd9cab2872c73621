using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Collections;

namespace Talmero.Core
{   // 하나의 벡터 컨테이너에 인덱스(섹션)별 연결 리스트(LL)를 구성하는 리스트 셋 구조.
    // 고정 벡터를 통해 노드를 연속된 메모리에 두어 캐쉬 최적화를 노리며, 삭제된 노드의 자리는 재사용함.
    // big note => 모든 데이터 구조의 추가시 중복된 값이 있으면 추가하지 않아야 리스트 셋 구조가 유지됨.
    public class SmallListSet<T> where T : IEquatable<T>, IComparable<T>
    {
        /// <summary>
        /// Node in the shared pool: a value and the pool index of the next node, or -1 at the end
        /// of the list.
        /// </summary>
        private struct Data
        {
            public T value;
            public int next;
            public Data(T v, int n)
            {
                value = v;
                next = n;
            }
        }
      
        // 데이터 연결 리스트 LL을 통한 IEnumerable 순회 형식으로 LL 구조 생성.
        private CppVector<Data> _container;
        // 키 자체를 LL의 HeadNode의 Index로 설정
        private CppVector<int> _headIdx;
        // 삭제되어 재사용 가능한 컨테이너 인덱스
        private CppVector<int> _notAllocatedIdx;    

        // 초기 예약 용량은 최소 5000
        public SmallListSet(int initCapacity = 5000)
        {
            _container = new();
            _headIdx = new();
            _notAllocatedIdx = new();

            // The capacity is clamped to at least 5000; Reserve then makes room for four times
            // that many nodes.
            initCapacity = initCapacity > 5000 ? initCapacity : 5000;

            Reserve(initCapacity);
        }
        public SmallListSet(SmallListSet<T> other)
        {
            _container = new();
            _headIdx = new();
            _notAllocatedIdx = new();

            Copy(other);
        }

        // 깊은 복사 세팅 함수
        public void Copy(SmallListSet<T> other)
        {
           // Copies the three vectors; the Data values are copied as the T values they hold, so a
           // reference-type T is shared.
           _container = new CppVector<Data>(other._container);
           _headIdx = new CppVector<int>(other._headIdx);
           _notAllocatedIdx = new CppVector<int>(other._notAllocatedIdx);
        }

        // 중복 데이터가 없을 시 데이터 추가 후 true, 이미 존재한다면 false
        public bool Add(int idx, T value)
        {
            // 해당 컨테이너의 데이터가 추가될 idx가 없다면 초기값 -1 할당을 추가함.
            if (_headIdx.Size <= idx)
            {
                // New sections start at -1, meaning an empty list.
                _headIdx.Resize(idx + 1, -1);
            }

            // 미할당 된 링크라면 추가 후 반환
            if (_headIdx[idx] == -1)
            {
                // Freed pool slots are reused last-in first-out before the pool grows.
                if (_notAllocatedIdx.Empty)
                {
                    _headIdx[idx] = _container.Size;
                    _container.PushBack(new Data(value, -1));
                }
                else
                {
                    _headIdx[idx] = _notAllocatedIdx.Back();
                    _notAllocatedIdx.PopBack();
                    _container[_headIdx[idx]] = new Data(value, -1);
                }
                return true;
            }

            int cur_node_idx = _headIdx[idx];

            // 각 링크의 데이터에 추가하려는 데이터가 있는 지 검사 후 있으면 false, 없으면 마지막 노드에서 멈춤
            while (true)
            {
                // Walks the whole list to reject duplicates, so Add costs time in proportion to
                // the list length.
                Data node = _container[cur_node_idx];

                // 비교처리 Equals 등차비교 연산자 사용(=)
                if (node.value.Equals(value))
                {
                    // 중복된 데이터 리턴
                    return false;
                }

                // 마지막 노드라면 순회 종료
                if (_container[cur_node_idx].next == -1)
                    break;

                cur_node_idx = _container[cur_node_idx].next;
            }

            // 재사용 가능한 빈 블록이 없으면 뒤에 추가, 있으면 재사용
            if (_notAllocatedIdx.Empty)
            {   // 현재 링크에 있는 가장 마지막 데이터에 타깃 데이터 추가
                // The new node's index is the current Size, taken before PushBack appends it.
                _container.GetRef(cur_node_idx).next = _container.Size;
                // 설정한 타깃 메모리 블록에 데이터 쓰기
                _container.PushBack(new Data(value, -1));
            }
            else
            {   // 현재 링크에 있는 가장 마지막 데이터에 타깃 데이터 추가
                // The node must be written before the tail links to it; both read Back before the
                // slot is popped.
                _container[_notAllocatedIdx.Back()] = new Data(value, -1);
                _container.GetRef(cur_node_idx).next = _notAllocatedIdx.Back();
                // 할당로 전달했으니 pop 제거
                _notAllocatedIdx.PopBack();
            }
            return true;
        }

        // 삭제가 되었을 경우 true
        public bool Remove(int idx, T value)
        {
            if (idx >= _headIdx.Size || idx < 0)
            {
                return false;
            }

            // 섹션 데이터가 없을 경우 false, 즉 0 ~ n번째 가지는 링크에 데이터 여부
            if (_headIdx[idx] < 0)
            {
                return false;
            }

            int cur_idx = _headIdx[idx];
            int prev_idx = -1;

            Data cur_data = _container[cur_idx];

            // 해당 링크에 삭제할 값이 있을 때 까지 순환, 값이 탐색됬을 경우 break
            while (!cur_data.value.Equals(value))
            {
                // 찾는 값이 없이 순회가 끝났으니 LL 삭제 실패 리턴 
                if (_container[cur_idx].next == -1)
                    return false;

                // 찾는 값이 없으니 다음 노드로 이동
                prev_idx = cur_idx;
                cur_idx = _container[cur_idx].next;
                cur_data = _container[cur_idx];
            }

            // 지울 값이 섹션의 맨 앞 블록이면 섹션의 맨 앞을 뒷 블록
            if (cur_idx == _headIdx[idx])
            {
                // When the head is removed the next node, or -1, becomes the new head.
                _headIdx[idx] = _container[cur_idx].next;
            }
            else  // LL에서 삭제 블록 연결 해제 Prev => cur_node.next == Cur => next. <==> Prev => next
            {
                _container.GetRef(prev_idx).next = _container[cur_idx].next;
            }

            // 제거된 블록 인덱스를 재사용 목록에 추가하고 링크 해제
            _notAllocatedIdx.PushBack(cur_idx);
            // The freed slot keeps its old value until it is reused; only its link is cut.
            _container.GetRef(cur_idx).next = -1;

            return true;
        }

        // 리스트에 헤드 인덱스가 있는 곳에 value 가 있는지 리턴
        public bool Contains(int idx, T value)
        {
            if (idx >= _headIdx.Size || idx < 0)
            {
                return false;
            }

            // False if the section is empty.
            if (_headIdx[idx] < 0)
            {
                return false;
            }

            int cur_idx = _headIdx[idx];

            // 다음 링크가 없을 때 까지 순회(next != -1)
            while (cur_idx != -1)
            {
                Data cur_data = _container[cur_idx];
                // 찾으려는 데이터가 있다면 찾았다고 리턴함
                if (cur_data.value.Equals(value))
                {
                    return true;
                }

                cur_idx = _container[cur_idx].next;
            }
            // 없으면 못찾았다고 리턴
            return false;
        }

        // 해당 넘버의 링크 사이즈 리턴
        public int Size(int idx)
        {
            int cnt = 0;

            if (idx >= _headIdx.Size || idx < 0)
            {
                return cnt;
            }

            // LL이 비었으면 반환
            if (_headIdx[idx] < 0)
            {
                return cnt;
            }

            int cur_idx = _headIdx[idx];
            
            // 순회하며 카운트 추가
            while (cur_idx != -1)
            {
                ++cnt;
                cur_idx = _container[cur_idx].next;
            }

            return cnt;
        }

        // 초기화
        public void Clear()
        {
            _container.Clear();
            _headIdx.Clear();
            _notAllocatedIdx.Clear();
        }

        // 해당 Section(LL) 초기화
        public void Clear(int idx)
        {   // 해당 섹션(ID) 범위 검색
            if (idx >= _headIdx.Size || idx < 0)
            {
                return;
            }

            if (_headIdx[idx] < 0)
            {
                return;
            }

            // 해당 용량을 할당되지 않은 용량에 백업 후 섹션 링크 초기화(-1)!
            int cur_idx = _headIdx[idx];
            // The section is marked empty first, then every node of its chain is returned to the
            // free list.
            _headIdx[idx] = -1;

            int next_idx;
            // 백업
            while (cur_idx != -1)
            {
                next_idx = _container[cur_idx].next;
                _notAllocatedIdx.PushBack(cur_idx);

                cur_idx = next_idx;
            }
        }

        // 순회를 하는 ListSet 컨테이너
        public IEnumerable<T> Iter(int idx)
        {   // 존재하지 않는 섹션 호출할 경우 pass
            if (idx >= _headIdx.Size || idx < 0)
            {
                yield break;
            }

            // 섹션 헤드가 존재하지 않을 떄 pass;
            if (_headIdx[idx] < 0)
            {
                yield break;
            }

            int _idx = _headIdx[idx];

            // Section 탐색 시작
            while (_idx != -1)
            {
                yield return _container[_idx].value;
                _idx = _container[_idx].next;
            }
        }

        // 미할당된 메모리블록(컨테이너) 예약 시 스택 + 할당 된 컨테이너 까지 예약
        public void Reserve(int size)
        {
            // Nodes and free slots get four times the section count, assuming about four values
            // per section.
            _container.Reserve(size  * 4);
            _headIdx.Reserve(size);
            _notAllocatedIdx.Reserve(size * 4);
        }
     
        // 맨 앞 데이터 반환
        public T Front(int idx)
        {
            if (idx >= _headIdx.Size || idx < 0)
            {
                throw new ArgumentOutOfRangeException($"idx: {idx}");
            }

            if (_headIdx[idx] < 0)
            {
                throw new ArgumentOutOfRangeException($"idx: {idx}");
            }

            return _container[_headIdx[idx]].value;
        }

        // 리스트 세트 탬플릿배열로 컨테이너 어레이에 할당 후 반환
        public T[] ToArray(int idx)
        {
            if (idx >= _headIdx.Size || idx < 0)
            {
                return null;
            }

            if (_headIdx[idx] < 0)
            {
                return null;
            }

            // Walks the list twice, once to count and once to copy.
            int size = Size(idx);

            T[] array = new T[size];

            int _idx = _headIdx[idx];

            for (int i = 0; i < size; ++i)
            {
                array[i] = _container[_idx].value;
                _idx = _container[_idx].next;
            }

            return array;
        }
    }
}
