/*
 * Keeps a per-type trophy count in the save and totals the bonuses those counts earn from the
 * trophy bonus master table. GainTrophy is also called on each player level-up. It raises
 * HaveNewTrophyBonus, which this class only sets and never clears.
 */
using System.Linq;
using System;
using UnityEngine;
using UnityEngine.UI;
using Cysharp.Threading.Tasks;
using DG.Tweening;

public static class TrophyModel
{
    public static MasterDataManager MasterDataManager = null;
    public static UsrSaveData SaveData = null;

    public static MstTrophyBonusEntity GetTotalBonus()
    {

        if (SaveData == null) {
            SaveData = SingletonMonoBehaviour<SaveDataManager>.Instance.SaveData;
        }
        if (MasterDataManager == null) {
            MasterDataManager = SingletonMonoBehaviour<MasterDataManager>.Instance;
        }

        // Starts from a blank entity and folds in, for each trophy type, the bonus the master
        // table sums for that type's current count.
        var _totalBonusEntity = new MstTrophyBonusEntity();

        foreach (var _usrTrophyNum in SaveData.UsrTrophyNumList) {
            _totalBonusEntity.SumBonus(MasterDataManager.MstTrophyBonus.SumTrophyBonus(_usrTrophyNum.Type, _usrTrophyNum.Num));
        }

        return _totalBonusEntity;
    }

    /// <summary>
    /// トロフィー獲得
    /// </summary>
    /// <returns>獲得済み回数</returns>
    public static int GainTrophy(Enums.TrophyType type)
    {
        if (SaveData == null) {
            SaveData = SingletonMonoBehaviour<SaveDataManager>.Instance.SaveData;
        }
        if (MasterDataManager == null) {
            MasterDataManager = SingletonMonoBehaviour<MasterDataManager>.Instance;
        }

        var _usrTrophyNum = SaveData.UsrTrophyNumList.FirstOrDefault(data => data.Type == type);
        if (_usrTrophyNum == null) {
            // A missing counter is created at 0, so the first gain of a type returns 1.
            _usrTrophyNum = new UsrTrophyNum() { Type = type, Num = 0 };
            SaveData.UsrTrophyNumList.Add(_usrTrophyNum);
        }

        _usrTrophyNum.Num++;

        // 報酬がある場合は通知
        if (MasterDataManager.MstTrophyBonus.GetEntityFromTypeAndNum(type, _usrTrophyNum.Num) != null) {
            // Set only when a bonus entry exists for exactly this count, e.g. on the third gain of
            // a type that has a bonus at 3.
            SaveData.HaveNewTrophyBonus = true;
        }

        return _usrTrophyNum.Num;
    }
}
