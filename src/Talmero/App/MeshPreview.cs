using System;
using Talmero.Core;
using Talmero.IData;
using Talmero.Render;

namespace Talmero.App
{
	/// <summary>
	/// Shows one mesh through a single reusable render object, scaled to the target size and
	/// centred on the origin. Dispose destroys the node; Hide only makes it invisible.
	/// </summary>
	public class MeshPreview : IDisposable
	{
		
		private readonly RenderHandler _renderHandler;
		private readonly int _layer;
		private readonly double _targetSize; // 원하는 출력 크기 (0이면 원본 크기 유지)
		private MeshRenderObject _render;


		public MeshPreview(RenderHandler renderHandler, int layer, double targetSize = 0)
		{
			_renderHandler = renderHandler;
			_layer = layer;
			_targetSize = targetSize;
		}

		public void Show(IMesh mesh)
		{
			if (mesh == null)
			{
				// A null mesh hides the preview rather than throwing.
				Hide();
				return;
			}

			// 2. Render Object 생성 또는 재사용
			if (_render == null)
			{
				_render = _renderHandler.CreateObject<MeshRenderObject>("mesh_preview");
				_render.AddMaterial(MaterialHandler.Instance.CreateOrFindMaterial("MeshBase"));
				_render.SetLayer(_layer);
			}

			_render.Visible = true;


			// 3. Mesh 설정 및 업데이트
			_render.SetMesh(mesh);
			// Scaling and position are applied after the mesh is set, using the new mesh's
			// bounding box.
			_render.MeshUpdate(true);

			// 4. 사이즈 계산 및 스케일 적용 (예: 가장 긴 축을 기준으로 정규화 or 특정 크기로 맞춤)
			var meshAABox = mesh.GetBoundingBox();
			var scale = 1.0;

			// 타겟 사이즈가 0보다 크면 모델의 최대 축 길이를 타겟에 맞게 스케일링
			if (_targetSize > 0 && meshAABox.MaxDim > 0)
			{
				// Example: targetSize 10 and MaxDim 40 give scale 0.25. A degenerate box (MaxDim
				// 0) keeps scale 1 to avoid dividing by zero.
				scale = _targetSize / meshAABox.MaxDim;
			}
			// Offset by the scaled centre so the mesh's centre lands at local (0,0,0). Example:
			// centre (4,0,0) at scale 0.25 gives position (-1,0,0).
			_render.LocalScale = Vector3d.One * scale;

			// 5. Pivot 보정 (메쉬의 중심을 (0,0,0)으로 이동)
			_render.SetLocalPositionAndRotation(-meshAABox.Center * scale, Quaterniond.Identity);
		}


		public void Hide()
		{
			if (_render != null) {
				_render.Visible = false;
			}
		}

		public void Dispose()
		{
			if (_render != null) {
				_render.DestroyNode();
				_render = null;
			}
		}
	}
}
