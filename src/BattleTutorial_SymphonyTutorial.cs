/*
 * Plays the BattleSynphony tutorial events. Early entries clear the dimming, lift the talk box,
 * and blink the arrow over the symphony image and the unit icon. Keys 300-70, 300-80 and 300-90
 * each summon one unit into slots 1, 2 and 3 and refresh the symphony icons through
 * SymphonyManager for every summoned unit's instrument type. Each of those keys also moves the tap
 * finger to the newest unit's icon, presses it to update the description box, and blinks the arrow
 * above the symphony image. Key 300-130 updates SymphonyManager, closes the description and
 * destroys the units. Key 300-150 points the turned arrow at the voltage image.
 */
using System;
using Cysharp.Threading.Tasks;
using DG.Tweening;
using DG.Tweening.Core;
using Veldarex.Ixveto.Utility;
using Sirenix.Utilities;
using Unity.VisualScripting;
using Spine.Unity;
using UniRx;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public partial class BattleTutorial
{
    public async UniTask<Unit> SymphonyTutorial(MstTutorialTextEntity tutorialTextEntity)
    {
        switch (tutorialTextEntity.Key)
        {
            case "300-10":
                {
                    // An explicit case with no action, which behaves the same as a key with no
                    // case.
                    break;
                }
            case "300-30":
                {
                    // Clears the dimming that InitialEvent applied for this tutorial.
                    BackgroundToTransparent();
                    // The talk box reaches local y 600 before the arrow appears, because the 1 s
                    // tween is awaited.
                    await TalkScenarioModule.talkBoxContainer.transform.DOLocalMove(new Vector3(0f, 600f), 1f);

                    // 80 units above the symphony image. This arrow is not rotated here, so it
                    // keeps whatever angle was last set.
                    Arrow.position = _symphonyImagePos + new Vector3(0, 80);
                    Arrow.gameObject.SetActive(true);
                    await UniTask.Delay(500);
                    Arrow.gameObject.SetActive(false);
                    await UniTask.Delay(500);
                    Arrow.gameObject.SetActive(true);
                    await UniTask.Delay(500);
                    Arrow.gameObject.SetActive(false);
                    break;
                }
            case "300-40":
                {
                    BackgroundToTransparent();
                    // Offset (20, 80) from the unit icon. It blinks three times and ends hidden
                    // after 2500 ms.
                    Arrow.position = _unitIconImagePos + new Vector3(20, 80);
                    Arrow.gameObject.SetActive(true);
                    await UniTask.Delay(500);
                    Arrow.gameObject.SetActive(false);
                    await UniTask.Delay(500);
                    Arrow.gameObject.SetActive(true);
                    await UniTask.Delay(500);
                    Arrow.gameObject.SetActive(false);
                    await UniTask.Delay(500);
                    Arrow.gameObject.SetActive(true);
                    await UniTask.Delay(500);
                    Arrow.gameObject.SetActive(false);
                    break;
                }
            case "300-70":
                {
                    SEManager.Instance.Play(SummonUnitSe.AudioClip, SummonUnitSe.Volume);
                    // Slot 1 unit. Its prefab path uses the same directory-plus-ID pattern as the
                    // other summons.
                    var gameObject = (GameObject)await Resources.LoadAsync<GameObject>(Const.RESOURCE_UIUNIT_DIR + "UIUnit_" + Const.PEKOMON_MST_ID);

                    if (!gameObject.IsUnityNull())
                    {
                        unitObj1 = Instantiate(gameObject, UnitCanvas.transform);
                    }
                    unitSkeleton1 = unitObj1.GetComponent<SkeletonGraphic>();
                    unitSkeleton1.AnimationState.SetAnimation(0, "Standby", true);
                    // Slots 1, 2 and 3 sit at local x -50, 50 and 180 on UnitCanvas.
                    unitObj1.transform.localPosition = new Vector3(-50, 0, 0);
                    unitObj1.transform.localScale = new Vector3(1.2f, 1.2f, 1.2f);

                    // Inside this block the local named Unit is the master entity and hides the
                    // UniRx Unit type.
                    var Unit = SingletonMonoBehaviour<MasterDataManager>.Instance.MstUnit.GetEntityFromId(Const.PEKOMON_MST_ID);
                    var SymphonyIcons = SingletonMonoBehaviour<SymphonyManager>.Instance.TutorialGetSymphonyIcons();
                    // The second argument is 1 here, 2 at 300-80 and 3 at 300-90, matching the
                    // number of tutorial units summoned so far.
                    SymphonyIcons.RefreshButtons(Unit.InstrumentType, 1);

                    await UniTask.Delay(600);

                    // The icon position is read after the 600 ms pause, and the finger moves to it
                    // over 1 s.
                    var endValue = SymphonyIcons.TutorialGetSymphonyIconPos(Unit.InstrumentType);
                    TapFingerScreenBottom.gameObject.SetActive(true);
                    await TapFingerScreenBottom.FingerObj.gameObject.transform.DOMove(endValue, 1f);
                    await UniTask.Delay(500);

                    // Tap and UnTap bracket a 200 ms press. The description is enabled and filled
                    // for this instrument type during the press.
                    TapFingerScreenBottom.Tap();
                    SymphonyIcons.EnableDescription(Unit.InstrumentType);
                    SymphonyIcons.TutorialRefreshDescriptionBox(Unit.InstrumentType, 1);
                    await UniTask.Delay(200);
                    TapFingerScreenBottom.UnTap();

                    await UniTask.Delay(800);
                    // The finger is hidden before the arrow blinks, so only one pointer is shown
                    // at a time.
                    TapFingerScreenBottom.gameObject.SetActive(false);

                    // 200 units above the symphony image, higher than the 80 used at 300-30. The
                    // same blink repeats at 300-80 and 300-90.
                    Arrow.position = _symphonyImagePos + new Vector3(0, 200);
                    Arrow.gameObject.SetActive(true);
                    await UniTask.Delay(500);
                    Arrow.gameObject.SetActive(false);
                    await UniTask.Delay(500);
                    Arrow.gameObject.SetActive(true);
                    await UniTask.Delay(500);
                    Arrow.gameObject.SetActive(false);
                    break;
                }
            case "300-80":
                {
                    SEManager.Instance.Play(SummonUnitSe.AudioClip, SummonUnitSe.Volume);
                    var gameObject2 = (GameObject)await Resources.LoadAsync<GameObject>(Const.RESOURCE_UIUNIT_DIR + "UIUnit_" + Const.ELFRIEND_MST_ID);

                    if (!gameObject2.IsUnityNull())
                    {
                        unitObj2 = Instantiate(gameObject2, UnitCanvas.transform);
                    }
                    unitSkeleton2 = unitObj2.GetComponent<SkeletonGraphic>();
                    unitSkeleton2.AnimationState.SetAnimation(0, "Standby", true);
                    unitObj2.transform.localPosition = new Vector3(50, 0, 0);
                    unitObj2.transform.localScale = new Vector3(1.2f, 1.2f, 1.2f);

                    var PekoUnitEntity = SingletonMonoBehaviour<MasterDataManager>.Instance.MstUnit.GetEntityFromId(Const.PEKOMON_MST_ID);
                    var ELFKUnitEntity = SingletonMonoBehaviour<MasterDataManager>.Instance.MstUnit.GetEntityFromId(Const.ELFRIEND_MST_ID);
                    var SymphonyIcons = SingletonMonoBehaviour<SymphonyManager>.Instance.TutorialGetSymphonyIcons();
                    // Both instrument types summoned so far are refreshed with 2. The description
                    // box first shows PekoUnitEntity's type and switches to ELFKUnitEntity's type
                    // after the tap.
                    SymphonyIcons.RefreshButtons(ELFKUnitEntity.InstrumentType, 2);
                    SymphonyIcons.RefreshButtons(PekoUnitEntity.InstrumentType, 2);
                    SymphonyIcons.TutorialRefreshDescriptionBox(PekoUnitEntity.InstrumentType, 2);

                    await UniTask.Delay(1500);

                    var endValue = SymphonyIcons.TutorialGetSymphonyIconPos(ELFKUnitEntity.InstrumentType);
                    TapFingerScreenBottom.gameObject.SetActive(true);
                    // The finger moves in 0.5 s here, faster than the 1 s at 300-70.
                    await TapFingerScreenBottom.FingerObj.gameObject.transform.DOMove(endValue, 0.5f);
                    await UniTask.Delay(500);

                    TapFingerScreenBottom.Tap();
                    // A tap sound is played here and at 300-90; 300-70 plays none.
                    SEManager.Instance.Play(SEManager.RegularSE.Tap);
                    SymphonyIcons.TutorialRefreshDescriptionBox(ELFKUnitEntity.InstrumentType, 2);
                    await UniTask.Delay(200);
                    TapFingerScreenBottom.UnTap();

                    await UniTask.Delay(800);
                    TapFingerScreenBottom.gameObject.SetActive(false);

                    Arrow.position = _symphonyImagePos + new Vector3(0, 200);
                    Arrow.gameObject.SetActive(true);
                    await UniTask.Delay(500);
                    Arrow.gameObject.SetActive(false);
                    await UniTask.Delay(500);
                    Arrow.gameObject.SetActive(true);
                    await UniTask.Delay(500);
                    Arrow.gameObject.SetActive(false);
                    break;
                }
            case "300-90":
                {
                    SEManager.Instance.Play(SummonUnitSe.AudioClip, SummonUnitSe.Volume);
                    var gameObject3 = (GameObject)await Resources.LoadAsync<GameObject>(Const.RESOURCE_UIUNIT_DIR + "UIUnit_" + Const.DANINSAN_MST_ID);

                    if (!gameObject3.IsUnityNull())
                    {
                        unitObj3 = Instantiate(gameObject3, UnitCanvas.transform);
                    }
                    unitSkeleton3 = unitObj3.GetComponent<SkeletonGraphic>();
                    unitSkeleton3.AnimationState.SetAnimation(0, "Standby", true);
                    unitObj3.transform.localPosition = new Vector3(180, 0, 0);
                    unitObj3.transform.localScale = new Vector3(1.2f, 1.2f, 1.2f);

                    var PekoUnitEntity = SingletonMonoBehaviour<MasterDataManager>.Instance.MstUnit.GetEntityFromId(Const.PEKOMON_MST_ID);
                    var ELFKUnitEntity = SingletonMonoBehaviour<MasterDataManager>.Instance.MstUnit.GetEntityFromId(Const.ELFRIEND_MST_ID);
                    var DanUnitEntity = SingletonMonoBehaviour<MasterDataManager>.Instance.MstUnit.GetEntityFromId(Const.DANINSAN_MST_ID);
                    var SymphonyIcons = SingletonMonoBehaviour<SymphonyManager>.Instance.TutorialGetSymphonyIcons();
                    // All three summoned instrument types are refreshed with 3. The description
                    // opens on ELFKUnitEntity's type and switches to DanUnitEntity's type after
                    // the tap.
                    SymphonyIcons.RefreshButtons(ELFKUnitEntity.InstrumentType, 3);
                    SymphonyIcons.RefreshButtons(PekoUnitEntity.InstrumentType, 3);
                    SymphonyIcons.RefreshButtons(DanUnitEntity.InstrumentType, 3);
                    SymphonyIcons.TutorialRefreshDescriptionBox(ELFKUnitEntity.InstrumentType, 3);

                    await UniTask.Delay(1500);

                    var endValue = SymphonyIcons.TutorialGetSymphonyIconPos(DanUnitEntity.InstrumentType);
                    TapFingerScreenBottom.gameObject.SetActive(true);
                    await TapFingerScreenBottom.FingerObj.gameObject.transform.DOMove(endValue, 0.5f);
                    await UniTask.Delay(500);

                    TapFingerScreenBottom.Tap();
                    SEManager.Instance.Play(SEManager.RegularSE.Tap);
                    SymphonyIcons.TutorialRefreshDescriptionBox(DanUnitEntity.InstrumentType, 3);
                    await UniTask.Delay(200);
                    TapFingerScreenBottom.UnTap();

                    await UniTask.Delay(800);
                    TapFingerScreenBottom.gameObject.SetActive(false);

                    Arrow.position = _symphonyImagePos + new Vector3(0, 200);
                    Arrow.gameObject.SetActive(true);
                    await UniTask.Delay(500);
                    Arrow.gameObject.SetActive(false);
                    await UniTask.Delay(500);
                    Arrow.gameObject.SetActive(true);
                    await UniTask.Delay(500);
                    Arrow.gameObject.SetActive(false);
                    break;
                }
            case "300-130":
                {
                    var SymphonyIcons = SingletonMonoBehaviour<SymphonyManager>.Instance;
                    // Calls UpdateLogic on SymphonyManager before closing the description panel
                    // that the summon entries opened.
                    SymphonyIcons.UpdateLogic();
                    SymphonyIcons.TutorialGetSymphonyIcons().DisableDescription(true);

                    // Destroys all three summoned units and clears their object fields; the
                    // unitSkeleton fields keep their references.
                    Destroy(unitObj1);
                    Destroy(unitObj2);
                    Destroy(unitObj3);

                    unitObj1 = null;
                    unitObj2 = null;
                    unitObj3 = null;
                    break;
                }
            case "300-150":
                {
                    // The skip button is hidden only while the arrow blinks and is shown again at
                    // the end.
                    HideSkipButton();
                    Arrow.position = _VoltageImagePos + new Vector3(0, 0);
                    // Placed on the voltage image with no offset and turned 180 degrees. The angle
                    // stays set after this entry.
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
        }

        return Unit.Default;
    }
}
