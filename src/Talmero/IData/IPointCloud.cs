/*
 * Interface for a disposable point cloud that reads and writes points and normals by integer
 * index, one at a time or as whole arrays.
 */
using System;
using Talmero.Core;

namespace Talmero.IData;

/// <summary>점/법선 쌍으로 이루어진 포인트 클라우드 인터페이스.</summary>
public interface IPointCloud : IDisposable
{
    int PointCount { get; }

    Vector3d GetPoint(int index);
    Vector3d GetNormal(int index);

    void SetPoint(int index, Vector3d point);
    void SetNormal(int index, Vector3d normal);

    /// <summary>
    /// This overload takes a points array and a normals array; the one-argument overload takes
    /// points alone.
    /// </summary>
    void SetPoints(Vector3d[] points, Vector3d[] normals);
    void SetPoints(Vector3d[] points);
}
