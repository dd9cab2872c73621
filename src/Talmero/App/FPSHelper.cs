/*
 * Applies the Inspector frame-rate cap and background-run flag to Application whenever OnValidate
 * runs.
 */
using UnityEngine;

namespace Talmero.App
{
    public class FPSHelper : MonoBehaviour
    {
        [SerializeField, Range(1, 300)]
        private int frameRate = 60;
        [SerializeField]
        private bool runInBackground = false;
        /// <summary>
        /// OnValidate is only called in the editor, on load or when a field changes.
        /// </summary>
        void OnValidate()
        {
            Application.targetFrameRate = frameRate;
            Application.runInBackground = runInBackground;
        }
        void Start()
        {
        }
    }
}
