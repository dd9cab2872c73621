/*
 * Exposes screen-position, camera-ray, screen-direction and raycast queries as static calls, with
 * the actual work done by delegates registered through the Set...Func methods. Each query throws
 * InvalidOperationException when its delegate has not been set, so the host must register the
 * delegates before first use. Overloads without a camera id pass camera 0, and the mouse variants
 * first read the mouse position and then build a ray or direction from it. One Raycast overload
 * needs no delegate: it intersects a ray with a single MeshRenderObject's mesh in that object's
 * local space.
 */
using System;
using Talmero.Core;
using Talmero.IData;

namespace Talmero.App
{
	public static class TalmeroPhysics
	{
		/// <summary>
		/// Each field holds the registered implementation. Setting one again replaces it, and
		/// setting null leaves its queries throwing.
		/// </summary>
		private static Func<Vector2i> _getMouseScreenPosFunc;

		private static Func<int, Vector2i, Ray3f> _createRayFromCameraFunc;
		private static Func<int, Vector2i, Vector3d> _getScreenDirectionRightFunc;
		private static Func<int, Vector2i, Vector3d> _getScreenDirectionUpFunc;

		private static RaycastDelegate _raycastFunc;
		private static RaycastViewDelegate _raycastViewFunc;

		public static void SetMouseScreenPosFunc(Func<Vector2i> func)
		{
			_getMouseScreenPosFunc = func;
		}

		public static void SetCreateRayFromCameraFunc(Func<int, Vector2i, Ray3f> func)
		{
			_createRayFromCameraFunc = func;
		}

		public static void SetGetScreenDirectionRightFunc(Func<int, Vector2i, Vector3d> func)
		{
			_getScreenDirectionRightFunc = func;
		}

		public static void SetGetScreenDirectionUpFunc(Func<int, Vector2i, Vector3d> func)
		{
			_getScreenDirectionUpFunc = func;
		}

		public static void SetRaycastFunc(RaycastDelegate func)
		{
			_raycastFunc = func;
		}


		public static void SetRaycastViewFunc(RaycastViewDelegate func)
		{
			_raycastViewFunc = func;
		}

		#region Screen / Ray
		public static Vector2i GetMouseScreenPos()
		{
			// The throw inside the null-coalescing expression runs before Invoke, so an unset
			// delegate surfaces as InvalidOperationException rather than NullReferenceException.
			return (_getMouseScreenPosFunc ?? throw new InvalidOperationException($"{nameof(TalmeroPhysics)}: MouseScreenPosFunc is not set.")).Invoke();
		}

		/// <summary>
		/// Screen ray in view
		/// </summary>
		public static Ray3f GetScreenRay3(int camId, Vector2i screenPos)
		{
			return (_createRayFromCameraFunc ?? throw new InvalidOperationException($"{nameof(TalmeroPhysics)}: CreateRayFromCameraFunc is not set.")).Invoke(camId, screenPos);
		}

		/// <summary>
		/// Screen ray in view
		/// </summary>
		public static Ray3f GetScreenRay3(Vector2i screenPos)
		{
			return (_createRayFromCameraFunc ?? throw new InvalidOperationException($"{nameof(TalmeroPhysics)}: CreateRayFromCameraFunc is not set.")).Invoke(0, screenPos);
		}

		/// <summary>
		/// Mouse ray in view
		/// </summary>
		public static Ray3f GetMouseRay()
		{
			var mousePos = GetMouseScreenPos();
			// Always uses camera 0 with the current mouse position, so both the mouse delegate and
			// the ray delegate must be set.
			return GetScreenRay3(0, mousePos);
		}

		/// <summary>
		/// Screen Right direction in view
		/// </summary>
		public static Vector3d GetScreenDirectionRight(int camId, Vector2i screenPos)
		{
			return (_getScreenDirectionRightFunc ?? throw new InvalidOperationException($"{nameof(TalmeroPhysics)}: GetScreenDirectionRightFunc is not set.")).Invoke(camId, screenPos);
		}

		/// <summary>
		/// Screen Right direction in view
		/// </summary>
		public static Vector3d GetScreenDirectionRight(Vector2i screenPos)
		{
			return GetScreenDirectionRight(0, screenPos);
		}

		/// <summary>
		/// Mouse Right direction in view
		/// </summary>
		public static Vector3d GetScreenDirectionRight()
		{
			var mousePos = GetMouseScreenPos();
			return GetScreenDirectionRight(0, mousePos);
		}

		/// <summary>
		/// Screen Up direction in view
		/// </summary>
		public static Vector3d GetScreenDirectionUp(int camId, Vector2i screenPos)
		{
			return (_getScreenDirectionUpFunc ?? throw new InvalidOperationException($"{nameof(TalmeroPhysics)}: GetScreenDirectionUpFunc is not set.")).Invoke(camId, screenPos);
		}

		/// <summary>
		/// Screen Up direction in view
		/// </summary>
		public static Vector3d GetScreenDirectionUp(Vector2i screenPos)
		{
			return GetScreenDirectionUp(0, screenPos);
		}

		/// <summary>
		/// Mouse Up direction in view
		/// </summary>
		public static Vector3d GetScreenDirectionUp()
		{
			var mousePos = GetMouseScreenPos();
			return GetScreenDirectionUp(0, mousePos);
		}
		#endregion

		/// <summary>
		/// Here layerMask comes before maxDistance, but in the Raycast and RaycastView overloads it
		/// comes after; the delegate itself always receives ray, maxDistance, layerMask. The
		/// default -1 has every bit set and is passed through unchanged.
		/// </summary>
		public static bool RaycastObject(Vector3f origin, Vector3f direction, out TalmeroHitInfo hitInfo,
			int layerMask = -1, float maxDistance = float.MaxValue)
		{
			if (_raycastFunc == null) throw new InvalidOperationException($"{nameof(TalmeroPhysics)}: RaycastFunc is not set.");

			var ray = new Ray3f(origin, direction);
			return _raycastFunc(ray, maxDistance, layerMask, out hitInfo);
		}

		public static bool Raycast(Ray3f ray, out TalmeroHitInfo hitInfo, float maxDistance = float.MaxValue, int layerMask = -1)
		{
			if (_raycastFunc == null) throw new InvalidOperationException($"{nameof(TalmeroPhysics)}: RaycastFunc is not set.");

			return _raycastFunc(ray, maxDistance, layerMask, out hitInfo);
		}


		public static bool Raycast(out TalmeroHitInfo hitInfo, float maxDistance = float.MaxValue, int layerMask = -1)
		{
			// The raycast delegate is checked before GetMouseRay, so an unset mouse or ray
			// delegate throws from GetMouseRay instead.
			if (_raycastFunc == null) throw new InvalidOperationException($"{nameof(TalmeroPhysics)}: RaycastFunc is not set.");

			var ray = GetMouseRay();
			return _raycastFunc(ray, maxDistance, layerMask, out hitInfo);
		}

		public static bool Raycast(MeshRenderObject renderObject, Ray3d ray, out MeshRaycastInfo hitInfo)
		{
			// The world-space ray is moved into the object's local space so it can be tested
			// against the mesh data as stored.
			var localToLocal = renderObject.WorldToLocal;
			var r = ray.Transform(localToLocal);

			// Assigned before the null check so that the out parameter is also set on the path
			// that returns false for a missing mesh.
			hitInfo = default;
			if (renderObject.Mesh == null) return false;

			if (renderObject.Mesh.Raycast(r, out hitInfo))
			{
				var localToWorld = renderObject.LocalToWorld;
				// The hit point takes the full 3x4 transform, translation included. The normal
				// takes the transposed world-to-local matrix, which keeps it perpendicular to the
				// surface under a non-uniform scale, and is renormalized.
				hitInfo.hit = localToWorld.Multiply3x4(ref hitInfo.hit);
				hitInfo.normal = localToLocal.Transpose.MultiplyVector(ref hitInfo.normal).Normalized;
				return true;
			}

			return false;
		}

		/// <summary>
		/// Works like RaycastObject but returns view hit info through the separately registered
		/// view delegate.
		/// </summary>
		public static bool RaycastView(Vector3f origin, Vector3f direction, out TalmeroViewHitInfo hitInfo,
			int layerMask = -1, float maxDistance = float.MaxValue)
		{
			if (_raycastViewFunc == null) throw new InvalidOperationException($"{nameof(TalmeroPhysics)}: {nameof(_raycastViewFunc)} is not set.");

			var ray = new Ray3f(origin, direction);
			return _raycastViewFunc(ray, maxDistance, layerMask, out hitInfo);

		}

		public static bool RaycastView(Ray3f ray, out TalmeroViewHitInfo hitInfo, float maxDistance = float.MaxValue, int layerMask = -1)
		{
			if (_raycastViewFunc == null) throw new InvalidOperationException($"{nameof(TalmeroPhysics)}: {nameof(_raycastViewFunc)} is not set.");

			return _raycastViewFunc(ray, maxDistance, layerMask, out hitInfo);
		}


		public static bool RaycastView(out TalmeroViewHitInfo hitInfo, float maxDistance = float.MaxValue, int layerMask = -1)
		{
			if (_raycastViewFunc == null) throw new InvalidOperationException($"{nameof(TalmeroPhysics)}: {nameof(_raycastViewFunc)} is not set.");

			// Uses the camera 0 mouse ray, as Raycast(out hitInfo) does.
			var ray = GetMouseRay();
			return _raycastViewFunc(ray, maxDistance, layerMask, out hitInfo);
		}
	}
}
