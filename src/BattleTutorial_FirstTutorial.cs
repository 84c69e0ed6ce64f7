/*
 * Plays the BattleBasic tutorial events after each dismissed entry. It clears the dimmed
 * background and lifts the talk box, then blinks the arrow over the unit icon, the yaruki image
 * and the support box. Some blinks hide the talk box and skip button first and restore them
 * afterwards.
 */
using System;
using Cysharp.Threading.Tasks;
using DG.Tweening;
using DG.Tweening.Core;
using Veldarex.Ixveto.Utility;
using Sirenix.Utilities;
using Spine.Unity;
using UniRx;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public partial class BattleTutorial
{
    public async UniTask<Unit> FirstBattleTutorial(MstTutorialTextEntity tutorialTextEntity)
    {
        switch (tutorialTextEntity.Key)
        {
            case "100-11":
                {
                    BackgroundToTransparent();
                    // Moves the talk box up to local y 600 over 1 s before the next entry appears.
                    await TalkScenarioModule.talkBoxContainer.transform.DOLocalMove(new Vector3(0f, 600f), 1f);
                    break;
                }
            case "100-20":
                {
                    BackgroundToTransparent();
                    // 80 units above the unit icon. This blink ends with the arrow visible, and
                    // 100-21 hides it.
                    Arrow.position = _unitIconImagePos + new Vector3(0, 80);
                    Arrow.gameObject.SetActive(true);
                    await UniTask.Delay(500);
                    Arrow.gameObject.SetActive(false);
                    await UniTask.Delay(500);
                    Arrow.gameObject.SetActive(true);
                    await UniTask.Delay(500);
                    break;
                }
            case "100-21":
                {
                    Arrow.gameObject.SetActive(false);
                    break;
                }
            case "100-40":
                {
                    HideSkipButton();
                    Arrow.position = _yarukiImagePos + new Vector3(60, -20);
                    // Turned 180 degrees and offset (60, -20) from the yaruki image. The rotation
                    // persists until 100-51 sets it back to 0.
                    Arrow.eulerAngles = Quaternion.Euler(0, 0, 180).eulerAngles;
                    Arrow.gameObject.SetActive(true);
                    await UniTask.Delay(500);
                    Arrow.gameObject.SetActive(false);
                    await UniTask.Delay(500);
                    Arrow.gameObject.SetActive(true);
                    await UniTask.Delay(500);
                    break;
                }
            case "100-50":
                {
                    Arrow.gameObject.SetActive(false);
                    // Undoes the HideSkipButton call made at 100-40.
                    ShowSkipButton();
                    break;
                }
            case "100-51":
                {
                    // The talk box and skip button are hidden only during this blink and shown
                    // again at the end. The arrow is left visible for 100-52 to clear.
                    HideTalkBox();
                    HideSkipButton();
                    Arrow.position = _supportBoxPos + new Vector3(0, 80);
                    Arrow.eulerAngles = Quaternion.Euler(0, 0, 0).eulerAngles;
                    Arrow.gameObject.SetActive(true);
                    await UniTask.Delay(500);
                    Arrow.gameObject.SetActive(false);
                    await UniTask.Delay(500);
                    Arrow.gameObject.SetActive(true);
                    await UniTask.Delay(500);
                    ShowTalkBox();
                    ShowSkipButton();
                    break;
                }
            case "100-52":
                {
                    Arrow.gameObject.SetActive(false);
                    break;
                }
            case "100-70":
                {
                    HideSkipButton();
                    // Uses a smaller offset (30, 0) than 100-40 and the same 180-degree turn. This
                    // blink ends hidden.
                    Arrow.position = _yarukiImagePos + new Vector3(30, 0);
                    Arrow.eulerAngles = Quaternion.Euler(0, 0, 180).eulerAngles;
                    Arrow.gameObject.SetActive(true);
                    await UniTask.Delay(500);
                    Arrow.gameObject.SetActive(false);
                    await UniTask.Delay(500);
                    Arrow.gameObject.SetActive(true);
                    await UniTask.Delay(500);
                    Arrow.gameObject.SetActive(false);
                    ShowSkipButton();
                    break;
                }
            case "100-80":
                {
                    HideTalkBox();
                    HideSkipButton();
                    Arrow.position = _unitIconImagePos + new Vector3(0, 80);
                    // Resets the rotation to 0 after the 180-degree turn at 100-70, so the arrow
                    // points the same way as at 100-20.
                    Arrow.eulerAngles = Quaternion.Euler(0, 0, 0).eulerAngles;
                    Arrow.gameObject.SetActive(true);
                    await UniTask.Delay(500);
                    Arrow.gameObject.SetActive(false);
                    await UniTask.Delay(500);
                    Arrow.gameObject.SetActive(true);
                    await UniTask.Delay(500);
                    Arrow.gameObject.SetActive(false);
                    ShowTalkBox();
                    ShowSkipButton();
                    break;
                }
        }

        return Unit.Default;
    }
}
