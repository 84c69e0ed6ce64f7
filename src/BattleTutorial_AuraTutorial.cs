/*
 * Plays the BattleAura tutorial events, chosen by the key of the entry just dismissed. It opens
 * the UL_UnitList layer and selects an entry in it, then blinks the arrow over that layer's aura
 * icon and closes the layer. After that it moves the talk box up, points the tap finger at the
 * first unit slot and previews the first unit of the current party. A final entry hides that
 * preview. The lookups through GetCurrentLayer depend on UL_UnitList staying the top layer between
 * its open and close entries.
 */
using System;
using System.Linq;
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
    public async UniTask<Unit> AuraTutorial(MstTutorialTextEntity tutorialTextEntity)
    {
        switch (tutorialTextEntity.Key)
        {
            case "420-60":
                {
                    SingletonMonoBehaviour<UiLayerManager>.Instance.AddLayer(UL_UnitList, null, true, true, true, true);

                    await UniTask.Delay(400);
                    // After a 400 ms pause, this reads ULTalentList from whichever layer is
                    // current, so the layer pushed above must still be on top.
                    SingletonMonoBehaviour<UiLayerManager>.Instance.GetCurrentLayer().GetComponent<ULTalentList>().SelectPoyoyo();
                    await UniTask.Delay(600);
                    break;
                }
            case "420-70":
                {
                    var Pos = SingletonMonoBehaviour<UiLayerManager>.Instance.GetCurrentLayer().GetComponent<ULTalentList>().GetAuraIconPos();
                    // Places the arrow 200 units above the aura icon's position. It blinks on,
                    // off, on, off, ending hidden after 1200 ms.
                    Arrow.position = Pos + new Vector3(0, 200);
                    Arrow.gameObject.SetActive(true);
                    await UniTask.Delay(400);
                    Arrow.gameObject.SetActive(false);
                    await UniTask.Delay(400);
                    Arrow.gameObject.SetActive(true);
                    await UniTask.Delay(400);
                    Arrow.gameObject.SetActive(false);
                    break;
                }
            case "420-90":
                {
                    // Pops the layer that was opened at 420-60.
                    SingletonMonoBehaviour<UiLayerManager>.Instance.CloseLayer(false);
                    await UniTask.Delay(500);
                    break;
                }
            case "420-110":
                {
                    BackgroundToTransparent();
                    // Slides the talk box container to local y 600 over 1 s and waits for the
                    // tween to finish.
                    await TalkScenarioModule.talkBoxContainer.transform.DOLocalMove(new Vector3(0f, 600f), 1f);

                    var button = SingletonMonoBehaviour<BlueTeamSpawner>.Instance.GetFirstUnitSlotButton();
                    TapFingerScreenBottom.gameObject.SetActive(true);
                    await TapFingerScreenBottom.FingerObj.gameObject.transform.DOMove(button.gameObject.transform.position, 0.5f);
                    var saveData = SaveDataManager.Instance.GetUsrSaveData();
                    // Selects the party whose UsrPartySeq equals CurrentPartySeq and maps its
                    // first unit ID to the saved unit. This requires a current party with at least
                    // one unit.
                    var usrParty = saveData.UsrBattlePartyList.FirstOrDefault(data => data.UsrPartySeq == saveData.CurrentPartySeq);
                    var usrUnit = saveData.UsrUnitList.FirstOrDefault(x => x.UsrUnitId == usrParty.PartyUnitIdList.First());
                    SingletonMonoBehaviour<BlueTeamSpawner>.Instance.EnableUnitInfoPreview(usrUnit.MstUnitId);
                    await UniTask.Delay(1000);
                    break;
                }
            case "420-120":
                {
                    // Removes the preview enabled at 420-110.
                    SingletonMonoBehaviour<BlueTeamSpawner>.Instance.DisableUnitInfoPreview();
                    break;
                }
        }
        return Unit.Default;
    }
}
