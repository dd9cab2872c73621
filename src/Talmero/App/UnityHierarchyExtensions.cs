/*
 * Builds a slash-separated path from the root object down to a given object, such as
 * "Root/Arm/Hand", by walking parent links; the Component overload resolves to its GameObject.
 */
using System.Text;
using UnityEngine;

namespace Talmero.App {

    public static class UnityHierarchyExtensions {
        /// <summary>
        /// ヒエラルキーパスを取得する.
        /// </summary>
        public static string GetHierarchyPath(this GameObject go) {
            // The engine's overloaded equality also treats destroyed objects as null.
            if(go == null) {
                return "<null>";
            }

            Transform current = go.transform;
            StringBuilder sb = new StringBuilder(128);
            sb.Append(current.name);

            // Each parent's name and a '/' are inserted at the front, so the path reads root
            // first.
            while(current.parent != null) {
                current = current.parent;
                sb.Insert(0, '/');
                sb.Insert(0, current.name);
            }
            return sb.ToString();
        }

        /// <summary>
        /// ヒエラルキーパスを取得する.
        /// </summary>
        public static string GetHierarchyPath(this Component c) {
            if(c == null) {
                return "<null>";
            }

            return c.gameObject.GetHierarchyPath();
        }
    }
}
