/*
 * Adds experience to the saved player and turns it into levels, taking each level's requirement
 * from the Exp master table and granting a Level trophy for each level gained.
 */
using UnityEngine;

public static class PlayerLevelModel
{
    public static MasterDataManager MasterDataManager = null;
    public static UsrSaveData SaveData = null;

    public static int GainExp(int exp)
    {
        // Both references are fetched from their singletons on the first call and then reused.
        if (SaveData == null) {
            SaveData = SingletonMonoBehaviour<SaveDataManager>.Instance.SaveData;
        }
        if (MasterDataManager == null) {
            MasterDataManager = SingletonMonoBehaviour<MasterDataManager>.Instance;
        }

        SaveData.Exp += exp;

        // Recurses until the remainder is below the current level's requirement, e.g. needs of 100
        // then 200 with Exp 350 at level 1 end at level 3 with 50 left. It relies on MstExp having
        // an entry for each level reached.
        GainExpRecursive();
        return SaveData.PlayerLevel;
    }

    static void GainExpRecursive()
    {
        var _currMstExpEntity = MasterDataManager.MstExp.GetEntityFromLevel(SaveData.PlayerLevel);
        if (SaveData.Exp >= _currMstExpEntity.Exp) {
            SaveData.Exp -= _currMstExpEntity.Exp;
            SaveData.PlayerLevel++;
            TrophyModel.GainTrophy(Enums.TrophyType.Level);

            GainExpRecursive();
        }
    }
}
