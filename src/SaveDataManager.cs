/*
 * Holds the player's UsrSaveData for the session and stores it as JSON under the ES3 key
 * "GameData". At start-up it either uses the inspector's DebugSaveData or loads the stored JSON.
 * GetUsrSaveData creates and saves a default user when nothing is loaded, and SaveUsrData stamps
 * the local time on the data and writes it back.
 */
using System;
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using UniRx;
using UnityEngine;

public class SaveDataManager : SingletonMonoBehaviour<SaveDataManager>
{
    [SerializeField]
    public bool DebugMode = true;
    [SerializeField]
    public UsrSaveData DebugSaveData;
    [SerializeField]
    public List<UsrSaveData> DebugSaveDataStocks;
    [SerializeField]
    public UsrSaveData SaveData;
    private const string saveDataKey = "GameData";

    [SerializeField]
    protected void GameDataRemoveButton()
    {
        this.DebugRemoveGameData();
    }

    [SerializeField]
    protected void GameDataResetButton()
    {
        this.DebugResetGameData();
    }

    protected override void Init()
    {
        // Awakeで必ず実行されるメソッド。一度きりのみ実行される。

        DontDestroyOnLoad(gameObject);
        if (DebugMode)
        {
            // In debug mode ES3 is not read: SaveData is simply the inspector's DebugSaveData.
            SaveData = DebugSaveData;
        }
        else
        {
            ReloadSaveData();
        }
    }

    /// <summary>
    /// 強制的に最新のセーブデータを再読込する
    /// </summary>
    public bool ReloadSaveData()
    {
        var ret = false;
        if (ES3.KeyExists(saveDataKey))
        {
            // The stored value is the JSON string written by SaveUsrData, parsed back into a
            // UsrSaveData with JsonUtility.
            SaveData = JsonUtility.FromJson<UsrSaveData>(ES3.Load<string>(saveDataKey));
            if (SaveData != null)
            {
                ret = true;
            }
        }
        else
        {
            // When no key is stored, SaveData is cleared, so the next GetUsrSaveData call creates
            // a new user.
            SaveData = null;
        }
        return ret;
    }

    public ref UsrSaveData GetUsrSaveData()
    {
        // 初回起動時
        if (SaveData == null)
        {
            // 新規ユーザー作成
            CreateNewUser();
        }
        return ref SaveData;
    }


    /// <summary>
    /// 現在受け持ってるユーザーのデータをセーブデータに書き込む
    /// </summary>
    public async UniTask<Unit> SaveUsrData()
    {
        SaveData.SaveDataDate = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
        ES3.Save<string>(saveDataKey, JsonUtility.ToJson(SaveData));
        return Unit.Default;
    }

    public async UniTask<Unit> CreateNewUser(string username = "")
    {
        SaveData = SaveDataModel.GetNewUserData();
        if (username != "")
        {
            SaveData.PlayerName = username;
        }

        // Languages other than English, Indonesian and Japanese fall back to Locale.en.
        switch (Application.systemLanguage)
        {
            case SystemLanguage.English:
                SaveData.Lang = Enums.Locale.en;
                break;
            case SystemLanguage.Indonesian:
                SaveData.Lang = Enums.Locale.id;
                break;
            case SystemLanguage.Japanese:
                SaveData.Lang = Enums.Locale.ja;
                break;
            default:
                SaveData.Lang = Enums.Locale.en;
                break;
        }

        await SaveUsrData();
        Debug.Log("CreateUser succeed.");
        return Unit.Default;
    }

    public void DebugResetGameData(string username = "ホロパレ団")
    {
        CreateNewUser(username);
    }

    /// <summary>
    /// Clears both the loaded data and the stored key, so the next GetUsrSaveData call starts a
    /// fresh user.
    /// </summary>
    public void DebugRemoveGameData()
    {
        SaveData = null;
        ES3.DeleteKey(saveDataKey);
    }
}
