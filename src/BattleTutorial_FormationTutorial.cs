/*
 * Plays the BattleRange tutorial events with units instantiated on UnitCanvas. At 160-60 it
 * summons slot 1 and zooms the camera. At 160-70 it adds slots 3 and 2, and slot 2 attacks with
 * slot 1 shaking as the hit. At 160-110 slots 2 and 3 attack in turn, and slot 2 is knocked back
 * and slides away. At 160-120 all three are destroyed. Later keys use the slots filled by earlier
 * ones, so they depend on the entries arriving in this order.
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
    public async UniTask<Unit> FormationTutorial(MstTutorialTextEntity tutorialTextEntity)
    {
        switch (tutorialTextEntity.Key)
        {
            case "160-60":
                {
                    SEManager.Instance.Play(SummonUnitSe.AudioClip, SummonUnitSe.Volume);
                    // Loads the prefab named from the resource directory, "UIUnit_" and the unit
                    // ID.
                    var gameObject = (GameObject)await Resources.LoadAsync<GameObject>(Const.RESOURCE_UIUNIT_DIR + "UIUnit_" + Const.DANINSAN_MST_ID);

                    // Instantiates only when a prefab was found; the lines after still read
                    // unitObj1.
                    if (!gameObject.IsUnityNull())
                    {
                        unitObj1 = Instantiate(gameObject, UnitCanvas.transform);
                    }
                    unitSkeleton1 = unitObj1.GetComponent<SkeletonGraphic>();
                    // Track 0 loops Standby until another animation is set.
                    unitSkeleton1.AnimationState.SetAnimation(0, "Standby", true);
                    unitObj1.transform.localPosition = new Vector3(-20, 0, 0);
                    unitObj1.transform.localScale = new Vector3(1.2f, 1.2f, 1.2f);

                    // Tweens the orthographic size to 4 over 0.8 s without awaiting it. The 800 ms
                    // delay covers the tween, and the size is not restored here.
                    Camera.main.DOOrthoSize(4f, 0.8f);
                    await UniTask.Delay(800);
                    break;
                }
            case "160-70":
                {
                    SEManager.Instance.Play(SummonUnitSe.AudioClip, SummonUnitSe.Volume);
                    var gameObject = (GameObject)await Resources.LoadAsync<GameObject>(Const.RESOURCE_UIUNIT_DIR + "UIUnit_" + Const.ELFRIEND_MST_ID);

                    if (!gameObject.IsUnityNull())
                    {
                        unitObj3 = Instantiate(gameObject, UnitCanvas.transform);
                    }
                    unitSkeleton3 = unitObj3.GetComponent<SkeletonGraphic>();
                    unitSkeleton3.AnimationState.SetAnimation(0, "Standby", true);
                    unitObj3.transform.localPosition = new Vector3(100, 0, 0);
                    unitObj3.transform.localScale = new Vector3(1.2f, 1.2f, 1.2f);

                    await UniTask.Delay(500);

                    SEManager.Instance.Play(SummonUnitSe.AudioClip, SummonUnitSe.Volume);
                    var gameObject2 = (GameObject)await Resources.LoadAsync<GameObject>(Const.RESOURCE_UIUNIT_DIR + "UIUnit_" + Const.ELFRIEND_ENEMY_MST_ID);

                    if (!gameObject2.IsUnityNull())
                    {
                        unitObj2 = Instantiate(gameObject2, UnitCanvas.transform);
                    }
                    unitSkeleton2 = unitObj2.GetComponent<SkeletonGraphic>();
                    unitSkeleton2.AnimationState.SetAnimation(0, "Standby", true);
                    unitObj2.transform.localPosition = new Vector3(-140, 0, 0);
                    // A negative x scale mirrors slot 2 so that it faces the other way from slots
                    // 1 and 3.
                    unitObj2.transform.localScale = new Vector3(-1.2f, 1.2f, 1.2f);

                    await UniTask.Delay(800);

                    // Attack plays once, then Standby is queued to loop with delay 0 once the
                    // attack ends.
                    unitSkeleton2.AnimationState.SetAnimation(0, "Attack", false);
                    unitSkeleton2.AnimationState.AddAnimation(0, "Standby", true, 0);

                    await UniTask.Delay(800);

                    SEManager.Instance.Play(SEManager.RegularSE.Poka);
                    // This shake is awaited, so the entry's event ends only after the 0.5 s shake.
                    await unitObj1.transform.DOShakePosition(0.5f, 15, 15, 90, false, true, ShakeRandomnessMode.Full);
                    break;
                }
            case "160-110":
                {
                    unitSkeleton2.AnimationState.SetAnimation(0, "Attack", false);
                    unitSkeleton2.AnimationState.AddAnimation(0, "Standby", true, 0);

                    await UniTask.Delay(800);

                    SEManager.Instance.Play(SEManager.RegularSE.Poka);
                    // Not awaited, so the shake overlaps the 200 ms pause and slot 3's attack.
                    unitObj1.transform.DOShakePosition(0.5f, 15, 15, 90, false, true, ShakeRandomnessMode.Full);

                    await UniTask.Delay(200);

                    unitSkeleton3.AnimationState.SetAnimation(0, "Attack", false);
                    unitSkeleton3.AnimationState.AddAnimation(0, "Standby", true, 0);

                    await UniTask.Delay(800);

                    SEManager.Instance.Play(SEManager.RegularSE.Poka);

                    unitSkeleton2.AnimationState.SetAnimation(0, "Knockback", false);
                    unitSkeleton2.AnimationState.AddAnimation(0, "Standby", true, 0);
                    // Slot 2 slides to local x -300 over 1 s while the Knockback animation plays.
                    await unitObj2.transform.DOLocalMoveX(-300, 1);

                    break;
                }
            case "160-120":
                {
                    // The objects are destroyed and their fields cleared. The unitSkeleton fields
                    // still reference the destroyed components.
                    Destroy(unitObj1);
                    Destroy(unitObj2);
                    Destroy(unitObj3);

                    unitObj1 = null;
                    unitObj2 = null;
                    unitObj3 = null;
                    break;
                }
        }

        return Unit.Default;
    }
}
