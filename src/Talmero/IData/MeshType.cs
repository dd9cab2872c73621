namespace Talmero.IData;

public enum MeshFileType
{
    /// <summary>
    /// Values are explicit from zero, so reordering members changes stored numbers.
    /// </summary>
    STL = 0, OBJ, VTM, PLY,
}

public enum MeshType
{
    /// <summary>
    /// DMesh is zero and is therefore the default MeshType.
    /// </summary>
    DMesh = 0,
    CMesh,
}

public enum RenderingMeshType
{
    SharedVertexMesh = 0,   //DMesh 시뮬 오브젝트
    SharedVertexNormalMesh, //DMesh 시뮬 오브젝트
    UniqueVertexMesh,       //CMesh 렌더링 오브젝트
    UniqueVertexNormalMesh, //CMesh 렌더링 오브젝트
}
