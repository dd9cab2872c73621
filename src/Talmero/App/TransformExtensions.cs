/*
 * Splits a 4x4 transform matrix into translation, rotation and scale, and applies such a matrix to
 * a Transform. It also has helpers that walk a Transform's hierarchy depth-first. FromMatrix reads
 * scale through ExtractScale and position through ExtractPosition. It builds the rotation from the
 * matrix's Z and Y columns with Quaternion.LookRotation. The recursive helpers visit an object
 * before its children.
 */
using UnityEngine;

namespace Talmero.App {

    public static class MatrixExtensions {
        /// <summary>
        /// Matrix4x4から回転情報のみを抽出する
        /// </summary>
        /// <param name="m"></param>
        /// <returns></returns>
        public static Quaternion ExtractRotation(this Matrix4x4 m) {
            float qx, qy, qz, qw;

            // s is the quaternion's w, taken from the trace: for the identity the trace is 3, so s
            // = 0.5 * sqrt(4) = 1 and the result is (0, 0, 0, 1).
            float s = 0.5f * Mathf.Sqrt(1.0f + m.m00 + m.m11 + m.m22);
            float recip;
            // Near 180 degrees s approaches zero and dividing by it would blow up, and a negative
            // 1 + trace makes Sqrt return NaN. The branches below take the root of the largest
            // diagonal term instead. For example, 180 degrees about X has diagonal (1, -1, -1), so
            // qx = sqrt(4) / 2 = 1, the other terms come out 0, and the result is (1, 0, 0, 0).
            if (Mathf.Approximately(s, 0.0f) || float.IsNaN(s)) {
                // Rotation is round 180 degrees (s = 0)
                if (m.m00 >= m.m11 && m.m00 >= m.m22) { // x diagonal index is greatest
                    qx = Mathf.Sqrt(1.0f + m.m00 - m.m11 - m.m22) / 2.0f;
                    recip = 1.0f / (4.0f * qx);
                    qy = (m.m01 + m.m10) * recip;
                    qz = (m.m02 + m.m20) * recip;
                    qw = (m.m21 - m.m12) * recip;
                } else if (m.m11 >= m.m00 && m.m11 >= m.m22) { // y diagonal index is greatest
                    qy = Mathf.Sqrt(1.0f - m.m00 + m.m11 - m.m22) / 2.0f;
                    recip = 1.0f / (4.0f * qy);
                    qx = (m.m01 + m.m10) * recip;
                    qz = (m.m12 + m.m21) * recip;
                    qw = (m.m02 - m.m20) * recip;
                } else if (m.m22 >= m.m00 && m.m22 >= m.m11) { // z diagonal index is greatest
                    qz = Mathf.Sqrt(1.0f - m.m00 - m.m11 + m.m22) / 2.0f;
                    recip = 1.0f / (4.0f * qz);
                    qx = (m.m02 + m.m20) * recip;
                    qy = (m.m12 + m.m21) * recip;
                    qw = (m.m10 - m.m01) * recip;
                } else {
                    var fwd = new Vector3(m.m02, m.m12, m.m22);
                    var up = new Vector3(m.m01, m.m11, m.m21);
                    return Quaternion.LookRotation(fwd, up);
                }
            } else {
                // Normal case
                recip = 1.0f / (4.0f * s);
                qx = (m.m21 - m.m12) * recip;
                qy = (m.m02 - m.m20) * recip;
                qz = (m.m10 - m.m01) * recip;
                qw = s;
            }
            return new Quaternion(qx, qy, qz, qw);
        }

        /// <summary>
        /// Matrix4x4から座標情報のみ抽出する
        /// </summary>
        /// <param name="matrix"></param>
        /// <returns></returns>
        public static Vector3 ExtractPosition(this Matrix4x4 matrix) {
            Vector3 v;
            // The translation sits in the last column.
            v.x = matrix.m03;
            v.y = matrix.m13;
            v.z = matrix.m23;
            return v;
        }

        /// <summary>
        /// Matrix4x4から拡大縮小情報を抽出する
        /// </summary>
        /// <param name="matrix"></param>
        /// <returns></returns>
        public static Vector3 ExtractScale(this Matrix4x4 matrix) {
            Vector3 v;
            // Each scale axis is the length of one basis column, so it is never negative; for
            // example, a column (0, 2, 0) gives 2.
            v.x = new Vector3(matrix.m00, matrix.m10, matrix.m20).magnitude;
            v.y = new Vector3(matrix.m01, matrix.m11, matrix.m21).magnitude;
            v.z = new Vector3(matrix.m02, matrix.m12, matrix.m22).magnitude;
            return v;
        }
    }

    public static class TransformExtensions {

        /// <summary>
        /// Matrix4x4の値を代入
        /// </summary>
        /// <param name="transform"></param>
        /// <param name="matrix"></param>
        /// <param name="setLocal">ローカル座標系に入力</param>
        public static void FromMatrix(this Transform transform, Matrix4x4 matrix, bool setLocal = false) {

            // Scale always goes to localScale, whatever setLocal says.
            transform.localScale = matrix.ExtractScale();
            // LookRotation normalises its inputs, so column lengths do not change the rotation.
            Quaternion rotation = Quaternion.LookRotation(matrix.GetColumn(2), matrix.GetColumn(1));
            if(setLocal) {
                transform.localRotation = rotation;
                transform.localPosition = matrix.ExtractPosition();
            } else {
                transform.rotation = rotation;
                transform.position = matrix.ExtractPosition();
            }
        }

        /// <summary>
        /// すべてのレイヤーをまとめて変更する
        /// </summary>
        /// <param name="transform"></param>
        /// <param name="layerMask"></param>
        public static void ChangeLayerRecursively(this Transform transform, int layerMask) {
            // The value is stored directly in GameObject.layer, which holds a layer number; every
            // descendant gets the same number, depth-first.
            transform.gameObject.layer = layerMask;
            foreach(Transform t in transform) {
                ChangeLayerRecursively(t, layerMask);
            }
        }

        /// <summary>
        /// 名前を検索し合致するものがあればtransformを返す
        /// </summary>
        /// <param name="target"></param>
        /// <param name="name"></param>
        /// <returns></returns>
        public static UnityEngine.Transform FindRecursively(this UnityEngine.Transform target, string name) {
            // The target itself is checked first, then each child subtree in turn; the first match
            // wins, and null means nothing in the subtree matched.
            if(target.name == name) {
                return target;
            }
            foreach(UnityEngine.Transform t in target) {
                var o = FindRecursively(t, name);
                // The engine's object truth test is false for null, so a null result moves on to
                // the next child.
                if(o) {
                    return o;
                }
            }
            return null;
        }
    }
}
