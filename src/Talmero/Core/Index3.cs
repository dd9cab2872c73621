using System;
using System.Collections;
using System.Collections.Generic;

namespace Talmero.Core
{
    /// <summary>
    /// Three ids: a face's vertices, edges or neighbours. Sequential: the native engine returns it
    /// by value.
    /// </summary>
    [Serializable]
    public struct Index3<T> : IEnumerable<T> where T : unmanaged
    {
        public T a;
        public T b;
        public T c;

        public Index3(T a, T b, T c)
        {
            this.a = a;
            this.b = b;
            this.c = c;
        }

        /// <summary>
        /// 0 is a, 1 is b, any other index is c.
        /// </summary>
        public T this[int index]
        {
            get => index == 0 ? a : index == 1 ? b : c;
            set
            {
                if (index == 0) a = value;
                else if (index == 1) b = value;
                else c = value;
            }
        }

        public IEnumerator<T> GetEnumerator()
        {
            yield return a;
            yield return b;
            yield return c;
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public override string ToString() => $"{a} {b} {c}";
    }

    /// <summary>
    /// Two ids: an edge's faces or vertices.
    /// </summary>
    [Serializable]
    public struct Index2<T> where T : unmanaged
    {
        public T a;
        public T b;

        public Index2(T a, T b)
        {
            this.a = a;
            this.b = b;
        }

        public override string ToString() => $"{a} {b}";
    }
}
