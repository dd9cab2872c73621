/*
 * Holds one mesh face as three vertex indices whose order sets its winding, with the edges v1→v2,
 * v2→v3 and v3→v1. The edge queries step through those three edges with SamePairUnordered, so
 * callers may pass an edge in either order and get it back in the face's own order. Equality and
 * hashing compare the three slots in order, so a rotated copy of a face is a different value.
 */
using System;
using System.Collections.Generic;

namespace Talmero.Core
{

    /// <summary>
    /// Stores indices
    /// </summary>
    public struct Triangle
    {
        public int v1;
        public int v2;
        public int v3;

        public Triangle(int a, int b, int c) {
            v1 = a; v2 = b; v3 = c;
        }
        public void Set(int a, int b, int c) {
            v1 = a; v2 = b; v3 = c;
        }

        /// <summary>
        /// Any index other than 0 or 1, including negative ones, reads v3; there is no setter.
        /// </summary>
        public int this[int index] {
            get { if (index == 0) return v1; else if (index == 1) return v2; else return v3; }
        }

        /// <summary>
        /// Replaces only the first matching slot and returns its position 0–2, or -1 when oldId is
        /// absent.
        /// </summary>
        public int ChangeVertex(int oldId, int newId)
        {
            if (oldId == v1) {
                v1 = newId;
                return 0;
            } else if (oldId == v2) {
                v2 = newId;
                return 1;
            } else if (oldId == v3) {
                v3 = newId;
                return 2;
            } else {
                return -1;
            }

        }


        public bool HasVertex(int vid)
        {
            return (vid == v1 || vid == v2 || vid == v3);
        }

        /// <summary>
        /// For faces without repeated indices, this is true when other uses the same three indices
        /// in any order; e.g. (1,2,3) matches (3,2,1).
        /// </summary>
        public bool SameComponent(Triangle other)
        {
            if (v3 == other.OtherIndex(v1, v2))
                return true;
            return false;
        }

        /// <summary>
        /// The parameters hide the fields. For (4,7,9), OtherIndex(9,7) finds edge 7→9 and returns
        /// 4; a non-edge gives -1.
        /// </summary>
        public int OtherIndex(int v1, int v2)
        {
            for (int i = 0; i < 3; ++i) {
                if (TalmeroMath.SamePairUnordered(v1, v2, this[i], this[(i+1)%3]))
                    return this[(i + 2) % 3];
            }
            return -1;
        }

        /// <summary>
        /// Rewrites v1 and v2 into this face's winding and returns the slot of the third vertex;
        /// for (4,7,9) with (9,7) they become 7,9 and it returns 0.
        /// </summary>
        public int OrientingAB(ref int v1, ref int v2)
        {
            for (int i = 0; i < 3; ++i) {
                if (TalmeroMath.SamePairUnordered(v1, v2, this[i], this[(i + 1) % 3])) {
                    v1 = this[i];
                    v2 = this[(i + 1) % 3];
                    return (i + 2) % 3;
                }
            }
            return -1;
        }


        /// <summary>
        /// Same as OrientingAB, but it returns the third vertex index rather than its slot.
        /// </summary>
        public int OrientAndFindOtherV(ref int v1, ref int v2)
        {
            for (int i = 0; i < 3; ++i) {
                if (TalmeroMath.SamePairUnordered(v1, v2, this[i], this[(i + 1) % 3])) {
                    v1 = this[i];
                    v2 = this[(i + 1) % 3];
                    return this[(i + 2) % 3];
                }
            }
            return -1;
        }


        /// <summary>
        /// True only when v1→v2 runs along the winding; false for the reversed edge or a non-edge.
        /// </summary>
        public bool IsOrientingAB(int v1, int v2)
        {
            for (int i = 0; i < 3; ++i) {
                if (TalmeroMath.SamePairUnordered(v1, v2, this[i], this[(i + 1) % 3])) {
                    if (v1 == this[i])
                        return true;
                    else
                        return false;
                }
            }
            return false;
        }


        /// <summary>
        /// For (4,7,9) and one=7 this returns [9,4]; it returns null when one is absent.
        /// </summary>
        public int[] OtherOrientingAB(int one)
        {
            int[] pair = new int[2];
            if (v1 == one) {
                pair[0] = v2; pair[1] = v3;
            } else if (v2 == one) {
                pair[0] = v3; pair[1] = v1;
            } else if (v3 == one) {
                pair[0] = v1; pair[1] = v2;
            } else {
                pair = null;
            }
            return pair;
        }






        /// <summary>
        /// Edge numbers are 0 for slots 0–1, 1 for slots 1–2 and 2 for slots 2–0, in either
        /// argument order; the result is -1 for an absent or repeated vertex.
        /// </summary>
        public int GetEdgeOrder(int v1, int v2)
        {
            int i1 = GetTriangleOrder(v1);
            int i2 = GetTriangleOrder(v2);
            if (i1 == -1 || i2 == -1 || i1 == i2)
                return -1;
            if (i1 > i2) {
                // normalize ordering
                int tmp = i1; i1 = i2; i2 = tmp;
            }
            if (i1 == 0 && i2 == 2)
                return 2;
            if (i1 == 0 && i2 == 1)
                return 0;
            if (i1 == 1)
                return 1;
            return -1;
        }


        public int GetTriangleOrder(int v)
        {
            if (v1 == v)
                return 0;
            else if (v2 == v)
                return 1;
            else if (v3 == v)
                return 2;
            else
                return -1;
        }


        /// <summary>
        /// Yields lazily in winding order.
        /// </summary>
        public IEnumerable<int> Iterator() {
            yield return v1;
            yield return v2;
            yield return v3;
        }



        /// <summary>
        /// Checks only that the three indices differ, not their range.
        /// </summary>
        public bool isValid {
            get { return (v1 != v2 && v2 != v3 && v3 != v1); }
        }

        /// <summary>
        /// Slot-by-slot, so (1,2,3) != (2,3,1); SameComponent ignores rotation.
        /// </summary>
        public static bool operator ==(Triangle lhs, Triangle rhs)
        {
            return lhs.v1 == rhs.v1 &&
                   lhs.v2 == rhs.v2 &&
                   lhs.v3 == rhs.v3;
        }
        public static bool operator !=(Triangle lhs, Triangle rhs)
        {
            return lhs.v1 != rhs.v1 ||
                   lhs.v2 != rhs.v2 ||
                   lhs.v3 != rhs.v3;
        }

        public override bool Equals(System.Object obj)
        {
            return obj is Triangle && this == (Triangle)obj;
        }

        /// <summary>
        /// FNV-style mixing of the slots in order, consistent with ==.
        /// </summary>
        public override int GetHashCode()
        {
            return unchecked((((int)2166136261 * 16777619 ^ v1.GetHashCode()) * 16777619 ^
                   v2.GetHashCode()) * 16777619 ^ v3.GetHashCode());
        }

        public bool Equals(Triangle other)
        {
            return v1 == other.v1 && v2 == other.v2 && v3 == other.v3;
        }
        public override string ToString()
        {
            return string.Format("[p1:{0}, p2:{1}, p3:{2}]", v1, v2, v3);
        }





        /// <summary>
        /// Range is inclusive; with maxIndex 9, (0,9,5) passes and (0,10,5) fails.
        /// </summary>
        public static bool IsValid(int v1, int v2, int v3, int maxIndex)
        {
            bool bDegenerate = (v1 == v2 || v2 == v3 || v1 == v3);
            bool bInRange = (v1 >= 0 && v1 <= maxIndex && v2 >= 0 && v2 <= maxIndex && v3 >= 0 && v3 <= maxIndex);
            return bDegenerate == false && bInRange == true;
        }
    }
}
