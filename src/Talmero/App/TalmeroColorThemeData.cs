/*
 * Theme asset holding a single color, white unless set in the editor.
 */
using UnityEngine;

namespace Talmero.App
{
    [System.Serializable]
    [CreateAssetMenu(menuName = "Talmero/UI/Color")]
    public class TalmeroColorThemeData : TalmeroThemeDatabase
    {
        public Color color = Color.white;
    }
}
