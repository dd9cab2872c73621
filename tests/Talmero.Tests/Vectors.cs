using NUnit.Framework;
using Talmero.Core;
using UnityEngine;

namespace Talmero.Tests
{
    /// <summary>
    /// Asserts two points are closer than the tolerance, naming both when they are not.
    /// </summary>
    public static class Vectors
    {
        public static void AssertClose(Vector3d actual, Vector3d expected, double tolerance = 1e-9)
            => Assert.That(actual.Distance(expected), Is.LessThan(tolerance), $"{actual} != {expected}");

        public static void AssertClose(Vector3 actual, Vector3 expected, float tolerance = 1e-4f)
            => Assert.That(Vector3.Distance(actual, expected), Is.LessThan(tolerance), $"{actual} != {expected}");
    }
}
