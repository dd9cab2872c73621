using System;
using Talmero.Core;

namespace Talmero.IData;

/// <summary>
/// 편집 가능 메시 인터페이스.
/// IReadOnlyMesh의 모든 쿼리 메서드를 상속하며,
/// 정점/엣지/삼각형 추가·삭제·이동 등 편집 연산을 제공한다.
/// </summary>
public interface IMesh : IReadOnlyMesh, IDisposable
{
    // ── 구조 변경 – 기본 원소 ───────────────────────────────────────────────

    /// <summary>정점 추가.</summary>
    VertId AddVertex(Vector3d pos);

    /// <summary>삼각형 추가.</summary>
    FaceId AddFace(VertId v0, VertId v1, VertId v2);

    // SetVertexVertexColor, SetVertexVertexNormal 를 정의하지 않는 이유는
    // 색상 저장 방식과 법선 연산 방식이 메시 타입에 따라 다르다.

    /// <summary>정점 위치 설정.</summary>
    void SetVertexPosition(VertId vid, in Vector3d pos);


    // ── 구조 변경 ───────────────────────────────────────────────────────────

    /// <summary>
    /// Loop Collapse 기반 정점 제거.
    /// 양쪽 above/below 어디에 남길지는 구현에서 자동 판단 (구현체별로 다름).
    /// below(보라 버텍스 아래)에 남기기 위해서는 정점 id가 below측에 배치되게 한다.
    /// 구 Remove를 대체 (구 Remove는 remainBelow=false 성질).
    /// </summary>
    /// <returns>true: 성공, false: a Edge는 Collapse 불가능</returns>
    bool RemoveVertex(VertId vid);

    /// <summary>
    /// 엣지 제거.
    /// remainVertex=false (기본):  loop collapse — 한쪽 정점 포함 모두 제거. 쌍대 엣지도 포함 (구 Remove(eid, false))
    /// remainVertex=true:          쌍대 엣지 제거 단계(step=1)만 수행 (구 Remove(eid, true))
    /// </summary>
    int RemoveEdge(EdgeId eid, bool remainVertex = false);

    /// <summary>
    /// 삼각형 제거.
    /// remainVertex=false (기본): 세 변 모두 loop collapse
    /// remainVertex=true: 삼각형만 제거, 정점 유지
    /// </summary>
    bool RemoveFace(FaceId fid, bool remainVertex = false);

    /// <summary>
    /// 복수 삼각형 제거.
    /// 부분적으로 변을 공유한 삼각형 집합을 쪼개질 수 없는 서브셋으로 그룹화한 뒤,
    /// 그룹별로 EnableLazyUpdate()로 감싸 배치 처리한다.
    /// </summary>
    int RemoveFaces(FaceId[] fids, bool remainVertex = false);

    /// <summary>메시 전체에 좌표 변환 행렬 적용.</summary>
    void TransformMesh(in Matrix4x4d mat);

    /// <summary>빈 슬롯 제거 및 내부 배열 압축.</summary>
    void Compact();
}
