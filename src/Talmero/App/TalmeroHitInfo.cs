using Talmero.Core;
using Talmero.Render;

namespace Talmero.App
{
    public struct TalmeroHitInfo
    {
        public Vector3d      localHit;    // 로컬 히트 위치
        public Vector3d      worldHit;    // 월드 히트 위치
        public double        distance;    // 카메라로부터 거리
        public FaceId        triangleIdx; // 히트된 삼각형 인덱스
        /// <summary>
        /// The weights locate the hit inside triangleIdx.
        /// </summary>
        public Vector3d      bary;        // 삼각형 내부 위치 weight {u, v, w}
        public Vector3d      normal;      // 히트 노멀 (Volume raycast)
        public RenderObject  renderObject;
        public TalmeroViewModel viewModel;   // 히트된 ViewModel
    }

    /// <summary>
    /// Result of a view-level raycast, which names only the view that was hit.
    /// </summary>
    public struct TalmeroViewHitInfo
    {
        public IView hitView;
    }
}
