namespace Talmero.Core
{
    /// <summary>
    /// Projects a point onto something: a mesh surface, a point set.
    /// </summary>
    public interface IProjection
    {
        Vector3d Project(Vector3d point);
    }

    /// <summary>
    /// A parametric 3D curve over t in 0..1, optionally projected as it is sampled.
    /// </summary>
    public interface ICurve3
    {
        Vector3f GetCurvePoint(float t, IProjection projection = null);
        Vector3f GetCurveTangent(float t, IProjection projection = null);
    }
}
