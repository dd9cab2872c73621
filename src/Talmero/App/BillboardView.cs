/*
 * Copies an assigned camera's rotation onto this object every frame so it stays parallel to the
 * view; with no camera set, the rotation is left unchanged.
 */
using UnityEngine;

namespace Talmero.App
{
    public class BillboardView : MonoBehaviour
    {
        [SerializeField]
        Camera _targetCamera;

        public void UpdateBillboard()
        {
            if (_targetCamera == null)
                return;
            transform.rotation = _targetCamera.transform.rotation;
        }

        public void SetCamera(Camera camera)
        {
            _targetCamera = camera;
        }

        public void Update()
        {
            UpdateBillboard();
        }
    }
}
