/*
 * Manages the support cards held in the save: checking ownership, adding a new card only once and
 * raising a card's limit break up to a cap. The save is fetched from the SaveDataManager singleton
 * on first use and cached in a static field that all three methods share.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Cysharp.Threading.Tasks;
using DG.Tweening;

public static class SupportCardModel
{
    public static MasterDataManager MasterDataManager = null;

    public static UsrSaveData SaveData = null;

    public static bool IsExistingSuppCard(int mstSupportCardId)
    {
        if (SaveData == null) {
            SaveData = SingletonMonoBehaviour<SaveDataManager>.Instance.SaveData;
        }

        return SaveData.UsrSupportCards.Any(data => data.MstSupportCardId == mstSupportCardId);
    }

    public static UsrSupportCard GainNewSupportCard(int mstSupportCardId)
    {
        if (SaveData == null) {
            SaveData = SingletonMonoBehaviour<SaveDataManager>.Instance.SaveData;
        }

        // A duplicate is refused with a log message and null, so the list holds at most one entry
        // per master id.
        if (SaveData.UsrSupportCards.Any(data => data.MstSupportCardId == mstSupportCardId)) {
            Debug.LogError("SuppCards gain called but already exist in usrSuppCardList. MstSuppCardId:" + mstSupportCardId);
            return null;
        }

        var _usrSupportCardData = new UsrSupportCard();
        // Only the master id is set, so LimitBreak starts at whatever UsrSupportCard gives it.
        _usrSupportCardData.MstSupportCardId = mstSupportCardId;

        SaveData.UsrSupportCards.Add(_usrSupportCardData);

        return _usrSupportCardData;
    }

    public static bool LimitBreak(int mstSupportCardId)
    {
        if (SaveData == null) {
            SaveData = SingletonMonoBehaviour<SaveDataManager>.Instance.SaveData;
        }

        if (!SaveData.UsrSupportCards.Any(data => data.MstSupportCardId == mstSupportCardId)) {
            Debug.LogError("SuppCards limitbreak called but doesn't exist in usrSuppCardList. MstSuppCardId:" + mstSupportCardId);
            return false;
        }

        var _usrSupportCardData = SaveData.UsrSupportCards.FirstOrDefault(data => data.MstSupportCardId == mstSupportCardId);

        // Increments only while below Const.SUPP_CARD_LIMITBREAK_MAX, so the value stops at the
        // cap. True means it changed; false means the card was already capped or is not owned.
        if (_usrSupportCardData.LimitBreak < Const.SUPP_CARD_LIMITBREAK_MAX) {
            _usrSupportCardData.LimitBreak++;
            return true;
        }
        else {
            return false;
        }
    }
}
