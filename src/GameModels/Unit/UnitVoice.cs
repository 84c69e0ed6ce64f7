/*
 * Serializable pair of a voice clip and an integer PercentWeight, which defaults to 1; it holds
 * data only.
 */
using UnityEngine;

namespace GameModels.Unit
{
    /// ------------------------------------------------------
    /// <summary>
    ///     ユニットボイスの再生ルールクラス
    /// </summary>
    /// ------------------------------------------------------
    [System.Serializable]
    public class UnitVoice
    {
        public AudioClip AudioClip;
        public int PercentWeight = 1;
    }
}
