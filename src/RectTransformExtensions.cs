/*
 * Places a RectTransform by a named anchor preset. SetAnchor splits the preset into a horizontal
 * Align and a vertical Align. It then maps each Align through three small lookups to that axis's
 * anchorMin, anchorMax and pivot values, and finally sets anchoredPosition to the given offsets.
 */
using UnityEngine;

/// <summary>
/// RectTransform のアンカー位置のプリセット（Inspector のアンカープリセットと同じ並び）
/// </summary>
public enum AnchorPresets
{
    TopLeft,
    TopCenter,
    TopRight,

    MiddleLeft,
    MiddleCenter,
    MiddleRight,

    BottomLeft,
    BottomCenter,
    BottomRight,

    VertStretchLeft,
    VertStretchCenter,
    VertStretchRight,

    HorStretchTop,
    HorStretchMiddle,
    HorStretchBottom,

    StretchAll,
}

public static class RectTransformExtensions
{
    // 各軸の寄せ方
    private enum Align
    {
        Min,     // 左 / 下
        Center,
        Max,     // 右 / 上
        Stretch,
    }

    /// <summary>
    /// アンカーとピボットをプリセットの位置に合わせ、そこから offset だけずらして配置する
    /// </summary>
    public static void SetAnchor(this RectTransform source, AnchorPresets allign, int offsetX = 0, int offsetY = 0)
    {
        Align horizontal;
        Align vertical;
        // MiddleCenter has no case of its own and shares the default, so a value outside the enum
        // also centres the rectangle.
        switch (allign)
        {
            case AnchorPresets.TopLeft:           horizontal = Align.Min;     vertical = Align.Max;     break;
            case AnchorPresets.TopCenter:         horizontal = Align.Center;  vertical = Align.Max;     break;
            case AnchorPresets.TopRight:          horizontal = Align.Max;     vertical = Align.Max;     break;
            case AnchorPresets.MiddleLeft:        horizontal = Align.Min;     vertical = Align.Center;  break;
            case AnchorPresets.MiddleRight:       horizontal = Align.Max;     vertical = Align.Center;  break;
            case AnchorPresets.BottomLeft:        horizontal = Align.Min;     vertical = Align.Min;     break;
            case AnchorPresets.BottomCenter:      horizontal = Align.Center;  vertical = Align.Min;     break;
            case AnchorPresets.BottomRight:       horizontal = Align.Max;     vertical = Align.Min;     break;
            case AnchorPresets.VertStretchLeft:   horizontal = Align.Min;     vertical = Align.Stretch; break;
            case AnchorPresets.VertStretchCenter: horizontal = Align.Center;  vertical = Align.Stretch; break;
            case AnchorPresets.VertStretchRight:  horizontal = Align.Max;     vertical = Align.Stretch; break;
            case AnchorPresets.HorStretchTop:     horizontal = Align.Stretch; vertical = Align.Max;     break;
            case AnchorPresets.HorStretchMiddle:  horizontal = Align.Stretch; vertical = Align.Center;  break;
            case AnchorPresets.HorStretchBottom:  horizontal = Align.Stretch; vertical = Align.Min;     break;
            case AnchorPresets.StretchAll:        horizontal = Align.Stretch; vertical = Align.Stretch; break;
            case AnchorPresets.MiddleCenter:
            default:                              horizontal = Align.Center;  vertical = Align.Center;  break;
        }

        // Example for HorStretchTop: horizontal Stretch gives min 0 and max 1, and vertical Max
        // gives 1 and 1. The anchors therefore span the parent's top edge, and the pivot becomes
        // (0.5, 1).
        source.anchorMin = new Vector2(AnchorMin(horizontal), AnchorMin(vertical));
        source.anchorMax = new Vector2(AnchorMax(horizontal), AnchorMax(vertical));
        source.pivot = new Vector2(Pivot(horizontal), Pivot(vertical));
        // The offset is measured from the anchor to the pivot. With TopRight and offsetX -10, the
        // rectangle's right edge sits 10 units left of the parent's right edge. sizeDelta is not
        // touched, so after switching to or from a stretch preset the same sizeDelta gives a
        // different size.
        source.anchoredPosition = new Vector2(offsetX, offsetY);
    }

    /// <summary>
    /// Stretch shares Min's 0 here and Max's 1 in AnchorMax, which makes the anchors span the whole
    /// parent on that axis.
    /// </summary>
    private static float AnchorMin(Align align)
    {
        switch (align)
        {
            case Align.Center: return 0.5f;
            case Align.Max: return 1f;
            default: return 0f;   // Min, Stretch
        }
    }

    private static float AnchorMax(Align align)
    {
        switch (align)
        {
            case Align.Min: return 0f;
            case Align.Center: return 0.5f;
            default: return 1f;   // Max, Stretch
        }
    }

    /// <summary>
    /// Stretch shares Center's 0.5, so a stretched axis pivots on its middle.
    /// </summary>
    private static float Pivot(Align align)
    {
        switch (align)
        {
            case Align.Min: return 0f;
            case Align.Max: return 1f;
            default: return 0.5f; // Center, Stretch
        }
    }
}
