/*
 * Static helpers for UI and game rules. They format numbers with comma grouping, divide with a
 * zero result instead of a division by zero, and wrap text in TextMeshPro color tags. They animate
 * text through DOTween, awaited as UniTask, and order keys by weighted random draws. They also map
 * a running week count to a season. CountUpText formats every frame through IntWithComma, and the
 * DevideExtensions methods forward to Utility.Devide.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Cysharp.Threading.Tasks;
using DG.Tweening;
using TMPro;
using UnityEngine;

/// <summary>
/// 汎用処理
/// </summary>
public static class Utility
{
    // 1シーズンの週数（秋→冬→春→夏の順で巡る）
    private const int WEEKS_PER_SEASON = 13;

    private const float COUNT_UP_DURATION = 1.0f;

    /// <summary>
    /// 3桁区切りの文字列にする（例: 1234567 → "1,234,567"）
    /// </summary>
    public static string IntWithComma(int value)
    {
        // The invariant culture always gives comma grouping with at least one digit, so 0 gives
        // "0" and -1234 gives "-1,234".
        return value.ToString("#,0", CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// 割り算。0で割る場合は0を返す
    /// </summary>
    public static float Devide(float numerator, float denominator)
    {
        // This is an exact comparison, so only a denominator of exactly zero returns 0; a very
        // small denominator still divides.
        if (denominator == 0f)
        {
            return 0f;
        }
        return numerator / denominator;
    }

    /// <summary>
    /// TextMeshPro のカラータグで囲む（colorCode は "#RRGGBB" など）
    /// </summary>
    public static string SetTMProColorTag(string text, string colorCode)
    {
        return "<color=" + colorCode + ">" + text + "</color>";
    }

    /// <summary>
    /// テキストを一瞬拡大して元の大きさに戻す
    /// </summary>
    public static async UniTask PunchText(float scale, float duration, TextMeshProUGUI text)
    {
        var baseScale = text.transform.localScale;
        // Each half takes duration * 0.5, so the whole punch lasts duration. With scale 1.2 and
        // duration 0.4, the text grows to 1.2 times the captured scale over 0.2 s, then returns
        // over 0.2 s.
        await text.transform.DOScale(baseScale * scale, duration * 0.5f);
        await text.transform.DOScale(baseScale, duration * 0.5f);
    }

    /// <summary>
    /// 数値を from から to までカウントアップ表示する
    /// </summary>
    public static async UniTask CountUpText(int from, int to, TextMeshProUGUI text)
    {
        float current = from;
        text.text = IntWithComma(from);
        await DOTween.To(() => current, x =>
        {
            current = x;
            // The tweened float is rounded for display, so the value shown is always a whole
            // number.
            text.text = IntWithComma(Mathf.RoundToInt(current));
        }, to, COUNT_UP_DURATION);
        // This shows the exact target once the tween has finished.
        text.text = IntWithComma(to);
    }

    /// <summary>
    /// 重み付きでキーを並べ替える（重いキーほど先頭に来やすい）
    /// key: 値, value: 重み。重み0以下のキーは末尾
    /// </summary>
    public static IEnumerable<int> RandomSortByWeight(Dictionary<int, int> weights)
    {
        // Keys with a weight of 0 or below never take part in the draw.
        var remaining = weights.Where(kv => kv.Value > 0).ToList();
        var result = new List<int>();

        while (remaining.Count > 0)
        {
            var total = remaining.Sum(kv => kv.Value);
            // Random.Range with int arguments excludes the maximum, so rand is in 0..total-1. With
            // weights {A:3, B:1}, rand 0–2 selects A and rand 3 selects B, so A comes first three
            // times in four.
            var rand = Random.Range(0, total);
            var index = 0;
            while (rand >= remaining[index].Value)
            {
                rand -= remaining[index].Value;
                index++;
            }
            result.Add(remaining[index].Key);
            // Removing the chosen entry keeps each key to one appearance, and the next total is
            // recomputed without it.
            remaining.RemoveAt(index);
        }

        result.AddRange(weights.Where(kv => kv.Value <= 0).Select(kv => kv.Key));
        return result;
    }

    /// <summary>
    /// 通算週数（1始まり）からシーズンを求める。1～13週目が秋、次の13週が冬、春、夏と巡る
    /// </summary>
    public static Enums.Season GetSeasonByTotalWeek(int totalWeek)
    {
        // A week below 1 counts as week 1. Week 14 gives 13 / 13 = 1, which is Winter. Week 53
        // gives 52 / 13 = 4, and 4 % 4 = 0 wraps to Fall.
        var week = Mathf.Max(totalWeek, 1) - 1;
        switch ((week / WEEKS_PER_SEASON) % 4)
        {
            case 0:
                return Enums.Season.Fall;
            case 1:
                return Enums.Season.Winter;
            case 2:
                return Enums.Season.Spring;
            default:
                return Enums.Season.Summer;
        }
    }
}

/// <summary>
/// 数値の割り算拡張（Utility.Devide と同じく0除算は0）
/// </summary>
public static class DevideExtensions
{
    public static float Devide(this int numerator, float denominator)
    {
        return Utility.Devide(numerator, denominator);
    }

    public static float Devide(this float numerator, float denominator)
    {
        return Utility.Devide(numerator, denominator);
    }
}
