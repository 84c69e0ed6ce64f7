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

        var _totalBonusEntity = new MstTrophyBonusEntity();

        foreach (var _saveData in SaveData.UsrTrophyNumList) {
            _totalBonusEntity.SumBonus(MasterDataManager.MstTrophyBonus.SumTrophyBonus(_saveData.Type, _saveData.Num));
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

        var _usrSaveData = SaveData.UsrTrophyNumList.FirstOrDefault(data => data.Type == type);
        if (_usrSaveData == null) {
            _usrSaveData = new UsrTrophyNum() { Type = type, Num = 0 };
            SaveData.UsrTrophyNumList.Add(_usrSaveData);
        }

        _usrSaveData.Num++;

        // 報酬がある場合は通知
        if (MasterDataManager.MstTrophyBonus.GetEntityFromTypeAndNum(type, _usrSaveData.Num) != null) {
            SaveData.HaveNewTrophyBonus = true;
        }

        return _usrSaveData.Num;
    }
}
