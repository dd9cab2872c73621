/*
 * Stores an immutable signed distance between two teeth; a negative value means they overlap.
 */
using Talmero.Core;

namespace Talmero.App
{
    public readonly struct InterproximalGapInfo
    {
        public readonly Talmero.Core.ToothId TNum1;
        public readonly Talmero.Core.ToothId TNum2;
        public readonly double SignedDistance;
        /// <summary>
        /// A distance of exactly zero reports false, so touching teeth are not treated as
        /// overlapping.
        /// </summary>
        public bool IsOverlapping { get { return SignedDistance < 0; } }
        
        public InterproximalGapInfo(Talmero.Core.ToothId tNum1, Talmero.Core.ToothId tNum2, double signedDistance)
        {
            TNum1 = tNum1;
            TNum2 = tNum2;
            SignedDistance = signedDistance;
        }
    }
}
