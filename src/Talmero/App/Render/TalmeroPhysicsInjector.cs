/*
 * Connects the engine-neutral TalmeroPhysics facade to Unity: Inject gives it delegates for the
 * mouse position, camera rays, screen-space directions and two raycasts. Raycast casts against
 * Unity colliders, finds each hit object's render item through RenderItemComponent and fills a
 * TalmeroHitInfo, using MeshRenderItem's face map for mesh faces. Objects with an active
 * VolumeRaycaster are tested again by marching their volume, and the nearest hit is kept.
 * RaycastView reports only which TalmeroView the nearest collider belongs to.
 */
using Talmero.Core;
using UnityEngine;

namespace Talmero.App.Render
{
    public static partial class TalmeroPhysicsInjector
    {
        /// <summary>
        /// Wires the engine-independent physics facade to Unity input, cameras and colliders; must
        /// run before anything in TalmeroPhysics queries the mouse or casts rays.
        /// </summary>
        public static void Inject()
        {
            // Each lambda only forwards to the private methods below.
            TalmeroPhysics.SetMouseScreenPosFunc(() => GetMouseScreenPos());
            TalmeroPhysics.SetCreateRayFromCameraFunc((camId, screenPos) => CreateRayFromCamera(camId, screenPos));

            TalmeroPhysics.SetGetScreenDirectionRightFunc((camId, screenPos) => GetScreenDirectionRight(camId, screenPos));
            TalmeroPhysics.SetGetScreenDirectionUpFunc((camId, screenPos) => GetScreenDirectionUp(camId, screenPos));

            TalmeroPhysics.SetRaycastFunc(Raycast);
            TalmeroPhysics.SetRaycastViewFunc(RaycastView);
        }

        /// <summary>
        /// Truncates Unity's float mouse position to whole pixels, so (100.7, 50.2) gives (100,
        /// 50).
        /// </summary>
        private static Vector2i GetMouseScreenPos()
        {
            var mousePos = UnityEngine.Input.mousePosition;
            return new Vector2i((int)mousePos.x, (int)mousePos.y);
        }

        /// <summary>
        /// 카메라 아이디와 화면 좌표를 기반으로 Ray를 생성합니다.
        /// </summary>
        private static Ray3f CreateRayFromCamera(int camId, Vector2i screenPos)
        {
            return (Ray3f)SingletonBase<TalmeroCameraManager>.Instance.GetCamera(camId).ScreenPointToRay(screenPos);
        }

        /// <summary>
        /// 카메라 아이디와 화면 좌표를 기반으로 화면의 오른쪽 방향 벡터를 계산합니다.
        /// </summary>
        private static Vector3d GetScreenDirectionRight(int camId, Vector2i screenPos)
        {
            ITalmeroCamera cam = SingletonBase<TalmeroCameraManager>.Instance.GetCamera(camId);
            Vector3d forward = cam.ScreenPointToRay(screenPos).direction.Normalized;
            Vector3d up = cam.Up;

            return Vector3d.Cross(ref up, ref forward).Normalized;
        }

        /// <summary>
        /// 카메라 아이디와 화면 좌표를 기반으로 화면의 위쪽 방향 벡터를 계산합니다.
        /// 왼손 좌표계: Forward x Right = Up
        /// </summary>
        private static Vector3d GetScreenDirectionUp(int camId, Vector2i screenPos)
        {
            ITalmeroCamera cam = SingletonBase<TalmeroCameraManager>.Instance.GetCamera(camId);
            Vector3d forward = cam.ScreenPointToRay(screenPos).direction.Normalized;

            Vector3d up = cam.Up;
            Vector3d right = Vector3d.Cross(ref up, ref forward).Normalized;

            // Up is rebuilt from forward and right so it is perpendicular to the actual ray. With
            // forward (0,0,1) and right (1,0,0) it is (0,1,0).
            up = Vector3d.Cross(ref forward, ref right);
            return up.Normalized;
        }


        /// <summary>
        /// A shared static buffer, so calls must not overlap. At most 32 hits per cast are seen.
        /// </summary>
        private static readonly RaycastHit[] _hitBuffer = new RaycastHit[32];

        /// <summary>
        /// 주어진 Ray를 쏘아 레이어마스크에 맞는 오브젝트와의 충돌을 검사합니다.
        /// VolumeRaycaster 컴포넌트가 있으면 SDF 볼륨 레이캐스팅을 우선 시행합니다.
        /// </summary>
        private static bool Raycast(Ray3f ray, float maxDistance, int layerMask, out TalmeroHitInfo talmeroHit)
        {
            var unityRay = MathExtension.Convert(ray, true);
            talmeroHit = default;

            // With no collider hit there is no hit at all, because a volume can only be found
            // where a collider lies along the ray.
            if (!Physics.Raycast(unityRay, out var hit, maxDistance, layerMask))
            {
                return false;
            }

            // 히트된 오브젝트에 VolumeRaycaster가 없으면 일반 히트 결과를 사용
            var volumeRaycaster = hit.transform.GetComponent<VolumeRaycaster>();
            // Fast path: the nearest collider belongs to an ordinary render item, and its hit is
            // returned as it is.
            if (volumeRaycaster == null || !volumeRaycaster.isActiveAndEnabled)
            {
                var hitItem = hit.transform.GetComponent<RenderItemComponent>()?.Item;
                if (hitItem != null)
                {
                    talmeroHit = BuildRenderItemHit(hit, hitItem);
                    return true;
                }
            }

            // 그 외의 경우: 레이 방향의 모든 충돌을 검사하고, VolumeRaycaster가 있으면 SDF 정확 히트 테스트로 대체
            int count = Physics.RaycastNonAlloc(unityRay, _hitBuffer, maxDistance, layerMask);
            bool found = false;
            float nearest = float.MaxValue;

            // RaycastNonAlloc returns hits in no guaranteed order, so the nearest one is tracked
            // by distance.
            for (int i = 0; i < count; i++)
            {
                var h = _hitBuffer[i];
                var renderItem = h.transform.GetComponent<RenderItemComponent>()?.Item;
                if (renderItem == null) continue;

                var volRaycaster = h.transform.GetComponent<VolumeRaycaster>();
                if (volRaycaster != null && volRaycaster.isActiveAndEnabled)
                {
                    // A volume hit is measured from the ray origin to the marched surface, not to
                    // the collider, and counts only within maxDistance.
                    if (volRaycaster.Raycast(unityRay, out var volHit))
                    {
                        float d = Vector3.Distance(unityRay.origin, volHit.worldPoint);
                        if (d <= maxDistance && d < nearest)
                        {
                            nearest = d;
                            // A volume hit has no triangle, so its face id is -1 and no
                            // barycentric coordinate is set.
                            talmeroHit = new TalmeroHitInfo
                            {
                                localHit = h.transform.InverseTransformPoint(volHit.worldPoint).Convert3d(true),
                                worldHit = volHit.worldPoint.Convert3d(true),
                                distance = d,
                                renderObject = renderItem.RenderObject,
                                normal = volHit.worldNormal.Convert3d(true),
                                triangleIdx = new FaceId(-1)
                            };
                            found = true;
                        }
                    }
                }
                else if (h.distance < nearest)
                {
                    nearest = h.distance;
                    talmeroHit = BuildRenderItemHit(h, renderItem);
                    found = true;
                }
            }
            return found;
        }

        /// <summary>
        /// Unity's triangle index counts triangles of the Unity mesh. For a MeshRenderItem it is
        /// translated into the mesh's own face id, and other items keep the raw index.
        /// </summary>
        private static TalmeroHitInfo BuildRenderItemHit(RaycastHit hit, RenderItemBase renderItem)
        {
            var faceId = new FaceId(hit.triangleIndex);
            if (renderItem is MeshRenderItem meshRenderItem)
            {
                faceId = meshRenderItem.MappedFaceId(hit.triangleIndex);
            }

            return new TalmeroHitInfo
            {
                localHit = hit.transform.InverseTransformPoint(hit.point).Convert3d(true),
                worldHit = hit.point.Convert3d(true),
                distance = hit.distance,
                renderObject = renderItem.RenderObject,
                normal = hit.normal.Convert3d(true),
                bary = hit.barycentricCoordinate.Convert3d(false),
                triangleIdx = faceId
            };
        }

        /// <summary>
        /// RenderObject가 아닌 TalmeroView 객체에 대한 Raycast 로직을 구현합니다.
        /// </summary>
        private static bool RaycastView(Ray3f ray, float maxDistance, int layerMask, out TalmeroViewHitInfo viewHitInfo)
        {
            // Only the nearest collider is checked, so a TalmeroView behind another object is not
            // found.
            var unityRay = MathExtension.Convert(ray, true);
            if (Physics.Raycast(unityRay, out var hit, maxDistance, layerMask))
            {
                TalmeroView view = hit.transform.GetComponent<TalmeroView>();
                if (view == null)
                {
                    viewHitInfo = default;
                    return false;
                }
                viewHitInfo = new TalmeroViewHitInfo
                {
                    hitView = view
                };
                return true;
            }

            viewHitInfo = default;
            return false;
        }
    }
}
