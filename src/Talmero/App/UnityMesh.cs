/*
 * Plain container for mesh data as separate lists of vertex positions, triangle indices, UV
 * coordinates and normals; every list starts null.
 */
namespace Talmero.App
{
    using UnityEngine;

    using System.Collections.Generic;


    public class UnityMesh
    {
        public List<Vector3> vertices;
        public List<int> triangles;		        // 삼각형들
        public List<Vector2> uv;            // uv 좌표
        public List<Vector3> normals;       // 법선 벡터

        public UnityMesh()
        {
        }
    }
}
