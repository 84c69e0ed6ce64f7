/*
 * Keeps the display language and turns text keys into strings in that language. The language is
 * read lazily from the user save data the first time LocaleCurrent is used. SetLocale overwrites
 * the language, writes it back to the save data and drops the cached text table, so the next
 * Localize call fetches the table again from MasterDataManager.
 */
using Cysharp.Threading.Tasks;
using UnityEngine;

/// <summary>
/// 表示言語の管理と、キーからの文言取得。
/// 言語はセーブデータ（UsrSaveData.Lang）に保存する。
/// </summary>
public class LocalizationManager : SingletonMonoBehaviour<LocalizationManager>
{
    private Enums.Locale _localeCurrent;
    /// <summary>
    /// Set once the save-data language has been read or SetLocale has run, so the getter reads the
    /// save data at most once.
    /// </summary>
    private bool _localeLoaded;

    // 現在の言語の文言テーブル。言語を変えたら取り直す
    private MstLocalization _mstLocalization;

    /// <summary>
    /// 現在の言語。初回はセーブデータの言語を使う
    /// </summary>
    public Enums.Locale LocaleCurrent
    {
        get
        {
            if (!_localeLoaded)
            {
                _localeCurrent = SingletonMonoBehaviour<SaveDataManager>.Instance.GetUsrSaveData().Lang;
                _localeLoaded = true;
            }
            return _localeCurrent;
        }
    }

    protected override void Init()
    {
        DontDestroyOnLoad(gameObject);
    }

    /// <summary>
    /// キーに対応する現在の言語の文言。見つからない場合はキーをそのまま返す
    /// </summary>
    public string Localize(string key)
    {
        if (_mstLocalization == null)
        {
            // MasterDataManager 側が LocaleCurrent を見て Text 列を現在の言語にする
            _mstLocalization = SingletonMonoBehaviour<MasterDataManager>.Instance.MstLocalization;
        }

        var text = _mstLocalization.GetLocalizedText(key);
        if (text != null)
        {
            return text;
        }
        Debug.LogWarning("Localize key not found: " + key);
        return key;
    }

    public int GetCurrentLocaleInt()
    {
        return (int)LocaleCurrent;
    }

    /// <summary>
    /// 言語を変更してセーブする
    /// </summary>
    public void SetLocale(Enums.Locale locale)
    {
        _localeCurrent = locale;
        _localeLoaded = true;
        _mstLocalization = null;

        var saveDataManager = SingletonMonoBehaviour<SaveDataManager>.Instance;
        saveDataManager.GetUsrSaveData().Lang = locale;
        // The save runs in the background through Forget, so the new locale is already in effect
        // in memory before the write finishes.
        saveDataManager.SaveUsrData().Forget();
    }
}
