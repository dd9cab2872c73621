using UnityEngine;

namespace Talmero.App
{
    /// <summary>
    /// 툴팁 네 방향.
    /// </summary>
    public enum TooltipCorner
    {
        /// <summary>
        /// The name gives the side of the cursor the tooltip sits on. BottomRight means below and
        /// to the right.
        /// </summary>
        BottomLeft,
        BottomRight,
        TopRight,
        TopLeft,
    }

    /// <summary>
    /// 커서 기준 툴팁 방향 선택.
    ///
    /// 방향은 Unity pivot으로 표현합니다 — 인접 방향으로 넘어갈 때 크기를 직접 계산하지 않도록.
    ///   x: 0 = 툴팁이 커서 오른쪽 / 1 = 왼쪽
    ///   y: 1 = 툴팁이 커서 아래쪽 / 0 = 위
    /// </summary>
    public static class TooltipPlacement
    {
        /// <summary>
        /// anchor, size and area share the layer's space with y pointing up. position is the pivot
        /// point, rounded to whole units.
        /// </summary>
        public static TooltipCorner Resolve(Vector2 anchor, Vector2 size, Rect area,
            Vector2 offset, out Vector2 position, out Vector2 pivot)
        {
            // If the tooltip overflows on both sides, it stays on the right and the clamp below
            // handles it.
            bool xFits = anchor.x + offset.x + size.x <= area.xMax;
            if (!xFits && anchor.x - offset.x - size.x < area.xMin)
                xFits = true;

            // Below is preferred. If it overflows both above and below, it stays below and is
            // clamped.
            bool yFits = anchor.y - offset.y - size.y >= area.yMin;
            if (!yFits && anchor.y + offset.y + size.y > area.yMax)
                yFits = true;

            int horizontal = xFits ? 0 : 1;
            int vertical = yFits ? 1 : 0;

            pivot = new Vector2(horizontal, vertical);
            position = new Vector2(
                anchor.x + (horizontal == 0 ? offset.x : -offset.x),
                anchor.y + (vertical == 1 ? -offset.y : offset.y));

            // 방향을 골라도 끝내 범위 밖이면 그 축만 붙잡습니다. (창이 툴팁보다 작을 때)
            float left = position.x - pivot.x * size.x;
            float bottom = position.y - pivot.y * size.y;

            // The inner Max keeps the range valid when the area is narrower than the tooltip,
            // pinning it to xMin. For example, area 0..100 with width 150 gives a left edge of 0.
            left = Mathf.Clamp(left, area.xMin, Mathf.Max(area.xMin, area.xMax - size.x));
            bottom = Mathf.Clamp(bottom, area.yMin, Mathf.Max(area.yMin, area.yMax - size.y));

            // 픽셀 격자에 맞추지 않으면 글자가 흐려집니다
            position = new Vector2(
                Mathf.Round(left + pivot.x * size.x),
                Mathf.Round(bottom + pivot.y * size.y));

            if (vertical == 1)
                return horizontal == 0 ? TooltipCorner.BottomRight : TooltipCorner.BottomLeft;

            return horizontal == 0 ? TooltipCorner.TopRight : TooltipCorner.TopLeft;
        }
    }
}
