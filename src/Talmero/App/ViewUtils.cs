using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Talmero.App
{
    /// <summary>
    /// One UI element's effect parameters in the layout the effect shader reads (UIEffectData).
    /// ViewUtils fills it on each mesh build; Release clears it when the element goes away.
    /// </summary>
    public class UIEffectSlot
    {
        public UIEffectData Data { get; internal set; }

        public void Release()
        {
            Data = default;
        }
    }

    public static class ViewUtils
    {
        private const int CornerSegments = 8;

        /// <summary>
        /// Replaces the image's quad with a rounded rectangle: a fan of the fill colour (the colour
        /// the image gave its vertices) and, with an outline, a ring of outlineWidth in
        /// outlineColor. Round corners use radius where their flag is set; Circle rounds every
        /// corner by half the shorter side; Maxilla and Mandible round only the top or the bottom
        /// corners; None keeps square corners.
        /// </summary>
        public static void BuildRoundedImageMesh(VertexHelper vh, Rect rect, UIEffectSlot slot, BorderType borderType,
            float radius, bool tl, bool tr, bool br, bool bl, bool outline, float outlineWidth, Color outlineColor,
            TalmeroUIEffectSettings effect)
        {
            Color32 fill = Color.white;
            if (vh.currentVertCount > 0)
            {
                UIVertex first = default;
                vh.PopulateUIVertex(ref first, 0);
                fill = first.color;
            }
            vh.Clear();

            float half = Mathf.Min(rect.width, rect.height) * 0.5f;
            float r = borderType switch
            {
                BorderType.Circle => half,
                BorderType.Round or BorderType.Maxilla or BorderType.Mandible => Mathf.Clamp(radius, 0f, half),
                _ => 0f,
            };
            bool[] round = { bl, tl, tr, br };
            if (borderType == BorderType.Circle) round = new[] { true, true, true, true };
            if (borderType == BorderType.Maxilla) round = new[] { false, tl, tr, false };
            if (borderType == BorderType.Mandible) round = new[] { bl, false, false, br };
            float width = outline ? Mathf.Clamp(outlineWidth, 0f, half) : 0f;

            var outer = Ring(rect, r, round);
            var innerRect = new Rect(rect.x + width, rect.y + width, rect.width - 2 * width, rect.height - 2 * width);
            var inner = width > 0f ? Ring(innerRect, Mathf.Max(0f, r - width), round) : outer;

            // Fill: a fan around the centre.
            vh.AddVert(rect.center, fill, Vector2.zero);
            foreach (var p in inner)
                vh.AddVert(p, fill, Vector2.zero);
            for (int i = 0; i < inner.Count; i++)
                vh.AddTriangle(0, 1 + i, 1 + (i + 1) % inner.Count);

            // Outline: quads between the outer and inner rings, which have the same point count.
            if (width > 0f)
            {
                int start = vh.currentVertCount;
                for (int i = 0; i < outer.Count; i++)
                {
                    vh.AddVert(outer[i], outlineColor, Vector2.zero);
                    vh.AddVert(inner[i], outlineColor, Vector2.zero);
                }
                for (int i = 0; i < outer.Count; i++)
                {
                    int o0 = start + 2 * i, i0 = o0 + 1;
                    int o1 = start + 2 * ((i + 1) % outer.Count), i1 = o1 + 1;
                    vh.AddTriangle(o0, o1, i1);
                    vh.AddTriangle(o0, i1, i0);
                }
            }

            slot.Data = new UIEffectData
            {
                shape = new Vector4(rect.width, rect.height, r, width),
                outlineColor = new Vector4(outlineColor.r, outlineColor.g, outlineColor.b, outlineColor.a),
                flags = new Vector4(effect.gradientEnabled ? 1 : 0, effect.dropShadowEnabled ? 1 : 0, effect.innerShadowEnabled ? 1 : 0, effect.gradientAngle),
                gradientColorA = Vec(effect.gradientColorA),
                gradientColorB = Vec(effect.gradientColorB),
                dropShadowColor = Vec(effect.dropShadowColor),
                dropShadowParams = new Vector4(effect.dropShadowOffset.x, effect.dropShadowOffset.y, effect.dropShadowBlur, effect.dropShadowSpread),
                innerShadowColor = Vec(effect.innerShadowColor),
                innerShadowParams = new Vector4(effect.innerShadowOffset.x, effect.innerShadowOffset.y, effect.innerShadowBlur, effect.innerShadowSpread),
            };
        }

        private static Vector4 Vec(Color c) => new Vector4(c.r, c.g, c.b, c.a);

        /// <summary>
        /// The rectangle's outline, clockwise from the bottom-left corner, with the same
        /// number of points whatever the radius: each corner is an arc, or its point repeated.
        /// </summary>
        private static List<Vector2> Ring(Rect rect, float r, bool[] round)
        {
            var points = new List<Vector2>(4 * (CornerSegments + 1));
            // Corners, the way to their arc centres, and the arc start angles: bottom-left,
            // top-left, top-right, bottom-right, going clockwise (y up), each arc a quarter turn.
            var corners = new[]
            {
                (new Vector2(rect.xMin, rect.yMin), new Vector2(1, 1), 270f),
                (new Vector2(rect.xMin, rect.yMax), new Vector2(1, -1), 180f),
                (new Vector2(rect.xMax, rect.yMax), new Vector2(-1, -1), 90f),
                (new Vector2(rect.xMax, rect.yMin), new Vector2(-1, 1), 0f),
            };
            for (int c = 0; c < 4; c++)
            {
                var (corner, inward, startAngle) = corners[c];
                float cr = round[c] ? r : 0f;
                var centre = corner + new Vector2(inward.x * cr, inward.y * cr);
                for (int s = 0; s <= CornerSegments; s++)
                {
                    float a = (startAngle - 90f * s / CornerSegments) * Mathf.Deg2Rad;
                    points.Add(centre + new Vector2(Mathf.Cos(a) * cr, Mathf.Sin(a) * cr));
                }
            }
            return points;
        }
    }
}
