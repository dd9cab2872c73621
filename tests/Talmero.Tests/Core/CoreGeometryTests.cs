/*
 * Checks the core geometry types against hand-worked values: a TRS matrix and its inverse, plane
 * distance and ray hits, triangle area, normal and barycentric weights, nearest-point search on a
 * regular grid, and cubic Bezier fitting and sampling. Each test builds its inputs inline and
 * compares with AssertClose or an NUnit tolerance, so the numbers below are the ones to work out
 * again when a formula changes.
 */
using System;
using System.Collections.Generic;
using NUnit.Framework;
using Talmero.Core;
using static Talmero.Tests.Vectors;

namespace Talmero.Tests.Core
{
    /// <summary>
    /// Part 013's geometry: matrices, planes, triangles, the point grid and Bezier sampling.
    /// </summary>
    public class CoreGeometryTests
    {
        [Test]
        public void MatrixComposesAndInverts()
        {
            // 90 degrees about z, then scale 2, then move by (1, 2, 3).
            var rotation = new Quaterniond(0, 0, Math.Sqrt(0.5), Math.Sqrt(0.5));
            var trs = Matrix4x4d.TRS(new Vector3d(1, 2, 3), rotation, new Vector3d(2, 2, 2));

            // Worked: (1, 0, 0) turns to (0, 1, 0), the scale of 2 makes it (0, 2, 0), and the
            // move by (1, 2, 3) gives (1, 4, 3); the inverse maps it back.
            var moved = trs.Multiply3x4(new Vector3d(1, 0, 0));
            AssertClose(moved, new Vector3d(1, 4, 3));
            AssertClose(trs.Inverse.Multiply3x4(moved), new Vector3d(1, 0, 0));
            AssertClose(trs.ExtractPosition(), new Vector3d(1, 2, 3));
        }

        [Test]
        public void PlaneAndTriangleMeasurePoints()
        {
            // The normal comes first and a point second, as the results require: the plane is z =
            // 2, so (5, 5, 5) lies 3 above it and a ray from the origin along +z meets it after 2.
            var plane = new Plane3d(new Vector3d(0, 0, 1), new Vector3d(0, 0, 2));
            Assert.That(plane.Distance(new Vector3d(5, 5, 5)), Is.EqualTo(3).Within(1e-9));
            Assert.That(plane.Raycast(new Ray3d(Vector3d.Zero, new Vector3d(0, 0, 1)), out var dist), Is.True);
            Assert.That(dist, Is.EqualTo(2).Within(1e-9));

            var a = new Vector3d(0, 0, 0);
            var b = new Vector3d(2, 0, 0);
            var c = new Vector3d(0, 2, 0);
            // A right triangle with legs 2 has area 2, and its counter-clockwise order in the xy
            // plane gives the normal +z; (1, 1, 0) is the midpoint of b and c, so the weights are
            // 0, 0.5, 0.5.
            Assert.That(Triangle3.Area(a, b, c), Is.EqualTo(2).Within(1e-9));
            AssertClose(Triangle3.Normal(a, b, c), new Vector3d(0, 0, 1));
            AssertClose(Triangle3.BarycentricCoords(new Vector3d(1, 1, 0), a, b, c), new Vector3d(0, 0.5, 0.5));
        }

        [Test]
        public void PointLocatorFindsTheNearestPoint()
        {
            // A 10 by 10 grid of unit-spaced points in which point (i, j) sits at index i * 10 +
            // j.
            var points = new List<Vector3d>();
            for (int i = 0; i < 10; i++)
                for (int j = 0; j < 10; j++)
                    points.Add(new Vector3d(i, j, 0));
            var locator = new PointLocator();
            locator.SetPoints(points.ToArray());
            // The points are set first and the grid is built from them before any query.
            locator.BuildGrid();

            // (3.2, 6.9, 0.4) is nearest to (3, 7, 0), index 37; Project returns that nearest
            // point's position, so (8.8, 0.1, -1) gives (9, 0, 0).
            Assert.That(locator.FindClosestPoint(new Vector3d(3.2, 6.9, 0.4)), Is.EqualTo(3 * 10 + 7));
            AssertClose(locator.Project(new Vector3d(8.8, 0.1, -1)), new Vector3d(9, 0, 0));
        }

        [Test]
        public void BezierCurvesPassThroughTheirControlPoints()
        {
            // Four control points; the fit gives one cubic between each pair of neighbours, three
            // in all.
            var controls = new List<Vector3d> { new(0, 0, 0), new(1, 1, 0), new(2, 0, 0), new(3, 1, 0) };
            var curves = CurveUtils.ComputeCubicBezier(controls, 0.5);
            var samples = CurveUtils.ComputeBezierCurvePoints(curves, 10);

            Assert.That(curves, Has.Count.EqualTo(3));
            // Each curve takes 11 slots, so control point k lands at index 11k; indices 0, 11 and
            // 33 are checked, and 34 = 3 * 11 + 1 also counts the final endpoint.
            Assert.That(samples, Has.Length.EqualTo(34));
            AssertClose(samples[0], controls[0]);
            AssertClose(samples[11], controls[1]);
            AssertClose(samples[33], controls[3]);
        }
    }
}
