/*
 * Exercises TooltipPlacement.Resolve on a 1000×1000 area with offset 12 and checks the chosen
 * corner, pivot and rounded position. Each case flips the tooltip away from an edge the default
 * right/below placement would cross.
 */
using Talmero.Core;
using NUnit.Framework;
using UnityEngine;
using UI = UnityEngine.UI;

namespace Talmero.App.Tests
{
    public class TooltipPlacementTests
    {
        [Test]
        public void FitsRightAndBelowWhenThereIsRoom()
        {
            // 100+12+80=192 fits the right side, and 500−12−40=448 stays above yMin, so the pivot
            // is (0,1) and the position is the anchor shifted by (+12,−12).
            var corner = TooltipPlacement.Resolve(new Vector2(100f, 500f), new Vector2(80f, 40f),
                new Rect(0f, 0f, 1000f, 1000f), new Vector2(12f, 12f), out var position, out var pivot);

            Assert.That(corner, Is.EqualTo(TooltipCorner.BottomRight));
            Assert.That(pivot, Is.EqualTo(new Vector2(0f, 1f)));
            Assert.That(position, Is.EqualTo(new Vector2(112f, 488f)));
        }

        [Test]
        public void FlipsToLeftWhenRightWouldOverflow()
        {
            // 950+12+80=1042 overflows, while 950−12−80=858 fits on the left, so x flips to pivot
            // 1 and position 950−12=938.
            var corner = TooltipPlacement.Resolve(new Vector2(950f, 500f), new Vector2(80f, 40f),
                new Rect(0f, 0f, 1000f, 1000f), new Vector2(12f, 12f), out var position, out var pivot);

            Assert.That(corner, Is.EqualTo(TooltipCorner.BottomLeft));
            Assert.That(pivot, Is.EqualTo(new Vector2(1f, 1f)));
            Assert.That(position, Is.EqualTo(new Vector2(938f, 488f)));
        }

        [Test]
        public void FlipsToTopWhenBelowWouldOverflow()
        {
            // 20−12−40=−32 drops below 0, while 20+12+40=72 fits above, so y flips to pivot 0 and
            // position 20+12=32.
            var corner = TooltipPlacement.Resolve(new Vector2(100f, 20f), new Vector2(80f, 40f),
                new Rect(0f, 0f, 1000f, 1000f), new Vector2(12f, 12f), out var position, out var pivot);

            Assert.That(corner, Is.EqualTo(TooltipCorner.TopRight));
            Assert.That(pivot, Is.EqualTo(new Vector2(0f, 0f)));
            Assert.That(position, Is.EqualTo(new Vector2(112f, 32f)));
        }

        [Test]
        public void FlipsToTopLeftWhenInTheCorner()
        {
            // Both axes flip as in the two previous cases, giving pivot (1,0) and position
            // (938,32).
            var corner = TooltipPlacement.Resolve(new Vector2(950f, 20f), new Vector2(80f, 40f),
                new Rect(0f, 0f, 1000f, 1000f), new Vector2(12f, 12f), out var position, out var pivot);

            Assert.That(corner, Is.EqualTo(TooltipCorner.TopLeft));
            Assert.That(pivot, Is.EqualTo(new Vector2(1f, 0f)));
            Assert.That(position, Is.EqualTo(new Vector2(938f, 32f)));
        }

        [Test]
        public void KeepsBelowWhenRightOverflowsButLeftFitsVertically()
        {
            // 960+12+120=1092 overflows, the left side gives 828, and the vertical check 448 still
            // fits, so the tooltip is placed left and below at (948,488).
            var corner = TooltipPlacement.Resolve(new Vector2(960f, 500f), new Vector2(120f, 40f),
                new Rect(0f, 0f, 1000f, 1000f), new Vector2(12f, 12f), out var position, out _);

            Assert.That(corner, Is.EqualTo(TooltipCorner.BottomLeft));
            Assert.That(position, Is.EqualTo(new Vector2(948f, 488f)));
        }
    }
}
