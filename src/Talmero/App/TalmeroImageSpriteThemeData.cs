/*
 * Theme asset holding a single sprite, which stays empty until one is assigned in the editor.
 */
using UnityEngine;

namespace Talmero.App
{
    [System.Serializable]
    [CreateAssetMenu(menuName = "Talmero/UI/ImageSprite")]
    public class TalmeroImageSpriteThemeData : TalmeroThemeDatabase
    {
        public Sprite sprite;
    }
}
