/*
 * Drives the title screen's single start button. On the first tap it plays a tap sound and
 * branches on the save data's GameStarted flag. A new player has the flag and start time recorded
 * and saved in the background, then goes to the Opening scene. A returning player goes to Home
 * with a parameter naming Title as the source. RefreshSavedataForDebug re-reads the save data and
 * re-enables the button.
 */
using System;
using Cysharp.Threading.Tasks;
using GameModels.Unit;
using UnityEngine;
using UnityEngine.UI;
using Veldarex.Ixveto.Utility;

/// <summary>
/// タイトル画面。スタートボタンで、初めてのプレイヤーはオープニングへ、それ以外はホームへ進む
/// </summary>
public class TitleScript : SingletonMonoBehaviour<TitleScript>
{
    [SerializeField] private Button StartButton;

    private UsrSaveData _saveData;
    private bool _starting;

    protected override void Init()
    {
        _saveData = SingletonMonoBehaviour<SaveDataManager>.Instance.GetUsrSaveData();

        StartButton.onClick.AddListener(GameStart);
        StartButton.enabled = true;
    }

    private void GameStart()
    {
        // Both _starting and the disabled button block repeated taps while the scene loads. Only
        // RefreshSavedataForDebug clears them again.
        if (_starting) return;
        _starting = true;
        StartButton.enabled = false;

        SingletonMonoBehaviour<SEManager>.Instance.Play(SEManager.RegularSE.Tap);

        if (!_saveData.GameStarted)
        {
            // 初回：ゲーム開始を記録してオープニングへ
            _saveData.GameStarted = true;
            // Stored as local-time text in year-month-day hour:minute:second form.
            _saveData.GameStartDate = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            SingletonMonoBehaviour<SaveDataManager>.Instance.SaveUsrData().Forget();

            SingletonMonoBehaviour<SceneLoadManager>.Instance.LoadScene(Scenes.Name.Opening).Forget();
        }
        else
        {
            SingletonMonoBehaviour<SceneLoadManager>.Instance.LoadScene(
                Scenes.Name.Home,
                new HomeSceneParameter(Scenes.Name.Title, false)
            ).Forget();
        }
    }

    /// <summary>
    /// セーブデータが差し替えられた時（デバッグのリセット等）に、タイトルが持つ参照を読み直す
    /// </summary>
    public void RefreshSavedataForDebug()
    {
        _saveData = SingletonMonoBehaviour<SaveDataManager>.Instance.GetUsrSaveData();

        // 各モデルがキャッシュしている旧セーブデータを捨て、次の利用時に読み直させる
        UnitModel.SaveData = null;
        ScoutModel.SaveData = null;
        PromotionModel.SaveData = null;
        AbilityModel.SaveData = null;
        PlayerLevelModel.SaveData = null;
        SupportCardModel.SaveData = null;
        TrophyModel.SaveData = null;

        // 言語も新しいセーブデータに合わせる
        SingletonMonoBehaviour<LocalizationManager>.Instance.SetLocale(_saveData.Lang);

        _starting = false;
        StartButton.enabled = true;
    }
}
