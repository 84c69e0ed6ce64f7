/*
 * Shows a panel where a unit takes one new ability into a numbered slot, choosing which slot to
 * fill or overwrite. InitializePostLogic reads the layer parameter and works out how many slots
 * the unit's level and limit break unlock. It then builds one node per slot and preselects the
 * first unlocked empty slot. Each node tap goes through SelectAbilityList, which keeps
 * SelectedAbilitySlotNum, the node outlines and the gain button's state in step. The gain button
 * writes the new ability id into the unit's ability list at the chosen slot, saves and closes the
 * layer.
 */
using System.Collections.Generic;
using System.Text;
using TMPro;
using UniRx;
using Veldarex.Ixveto.Utility;
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;

public class ULGainAbility : UiLayerWithSlide
{
    [SerializeField]
    private Sprite disabledButtonImage;
    [SerializeField]
    private Sprite enabledButtonImage;
    [SerializeField]
    private Button gainAbilityButtonBtn;
    [SerializeField]
    private Button closeButton;
    [SerializeField]
    private Button cancelButton;
    [SerializeField]
    private UiNodeList uiNodeList;
    [SerializeField]
    private GameObject duplicateTypeAlertLabel;
    [SerializeField]
    private TextMeshProUGUI newAbilityText;
    [SerializeField]
    private GameModels.Unit.AudioClass SE;

    public int LayerNum { get; private set; }

    private Param _layerParam = null;
    private UiLayerManager _uiLayerManager = null;
    private UsrUnit _usrUnit = null;
    private MasterDataManager _masterDataManager = null;
    private UsrSaveData _saveData = null;
    /// <summary>
    /// Number of unlocked slots, from 0 to 3, set from the unit's level and limit break during
    /// initialization.
    /// </summary>
    private int _abilitySlot = 0;

    /// <summary>
    /// Nodes keyed by 1-based slot number, so SelectAbilityList can reach a slot's node from the
    /// number it receives.
    /// </summary>
    private Dictionary<int, UiGainAbilityNode> AbilityNodeList;

    //編集中のスロット
    private int SelectedAbilitySlotNum = 0;
    /// <summary>
    /// 1-based slot whose current ability has the same AbilityType as the new one, or 0 if there is
    /// none; while it is set, it is the only slot that can be selected.
    /// </summary>
    private int sameTypeSlotNum = 0;

    public override async UniTask<Unit> InitializePostLogic(UiLayerManager uiLayerManager, int layerNum, UiLayerParameter layerParam)
    {
        _layerParam = (Param)layerParam;
        _usrUnit = _layerParam.UsrUnit;
        _uiLayerManager = uiLayerManager;
        LayerNum = layerNum;
        _masterDataManager = SingletonMonoBehaviour<MasterDataManager>.Instance;
        _saveData = SingletonMonoBehaviour<SaveDataManager>.Instance.GetUsrSaveData();
        AbilityNodeList = new Dictionary<int, UiGainAbilityNode>();

        gainAbilityButtonBtn.onClick.AddListener(() =>
        {
            GainAbility();
        });

        closeButton.onClick.AddListener(() =>
        {
            CloseLayer();
        });
        cancelButton.onClick.AddListener(() =>
        {
            CloseLayer();
        });

        closeButton.enabled = true;
        cancelButton.enabled = true;
        // The gain button starts disabled because nothing is selected yet.
        UpdateEnableChangeButton();

        //入手するスキルのテキスト
        StringBuilder outputstr = new StringBuilder();
        // Builds "Name + N%" with the ratio floored to a whole percent; a Ratio of 0.25 gives
        // "Name + 25%".
        outputstr.Append(_layerParam.MstAbilityEntity.Name).Append(" + ").Append(Mathf.FloorToInt(_layerParam.MstAbilityEntity.Ratio * 100)).Append("%");
        newAbilityText.text = Utility.SetTMProColorTag(outputstr.ToString(), Const.ABILITY_TEXT_COLOR[_layerParam.MstAbilityEntity.Rarity]);

        //新しく入手するスキルが登録できるスロットを調査
        if (_layerParam.UsrUnit.Level >= 10)
        {
            _abilitySlot = 1;
            if (_layerParam.UsrUnit.Level >= 20)
            {
                _abilitySlot = 2;
                if (_layerParam.UsrUnit.LimitBreak >= 3 || _layerParam.UsrUnit.Level >= 30)
                {
                    _abilitySlot = 3;
                }
            }
        }

        // First unlocked empty slot, 0 until one is found; it becomes the initial selection.
        int defaultSelectedSlot = 0;

        uiNodeList.Initialize();
        for (int i = 1; i <= Const.ABILITY_MAX_COUNT; ++i)
        {
            // Copied per iteration so each click listener captures its own slot number rather than
            // the loop variable shared by all iterations.
            var slotNum = i;
            var node = uiNodeList.AddAndGetNode() as UiGainAbilityNode;
            var param = new UiGainAbilityNode.Params();
            // Locked slots are greyed out, their select button is disabled, and they show the
            // localized unlock condition for that slot number.
            if (_abilitySlot < i)
            {
                node.UpdateEnabled(false);
                node.SelectAbilityButton.enabled = false;
                switch (i)
                {
                    case 1:
                        param.AbilityText = LocalizationManager.Instance.Localize("AbilitySlot1Condition");
                        break;
                    case 2:
                        param.AbilityText = LocalizationManager.Instance.Localize("AbilitySlot2Condition");
                        break;
                    case 3:
                        param.AbilityText = LocalizationManager.Instance.Localize("AbilitySlot3Condition");
                        break;
                }
            }
            else
            {
                // An unlocked slot with a stored ability id shows that ability; the list index is
                // the slot number minus 1.
                if (_usrUnit.MstAbilityIdList.Count >= i)
                {
                    var mstAbility = _masterDataManager.MstAbility.GetEntityFromId(_usrUnit.MstAbilityIdList[i - 1]);
                    // An id missing from master data is logged and the slot is shown as empty, but
                    // it is still registered and clickable and does not count toward the default
                    // selection.
                    if (mstAbility == null)
                    {
                        Debug.LogError("Unknown mstAbilityId found in usrAbilityIdList. Id:" + _usrUnit.MstAbilityIdList[i - 1]);
                        node.UpdateEnabled(true);
                        param.AbilityText = LocalizationManager.Instance.Localize("AbilitySlotEmpty");
                        await node.Initialize(param);
                        node.SelectAbilityButton.onClick.AddListener(() => SelectAbilityList(slotNum));
                        AbilityNodeList.Add(i, node);
                        continue;
                    }
                    node.UpdateEnabled(true);
                    StringBuilder outputstr2 = new StringBuilder();
                    outputstr2.Append(mstAbility.Name).Append(" + ").Append(Mathf.FloorToInt(mstAbility.Ratio * 100)).Append("%");
                    param.AbilityText = outputstr2.ToString();
                    param.AbilityTextColor = Const.ABILITY_TEXT_COLOR[mstAbility.Rarity];
                    // If several slots share the type, the last matching slot wins.
                    if (mstAbility.AbilityType == _layerParam.MstAbilityEntity.AbilityType)
                    {
                        sameTypeSlotNum = i;
                    }
                }
                else
                {
                    node.UpdateEnabled(true);
                    param.AbilityText = LocalizationManager.Instance.Localize("AbilitySlotEmpty");
                    // Only the first empty unlocked slot is kept.
                    if (defaultSelectedSlot == 0)
                    {
                        defaultSelectedSlot = slotNum;
                    }
                }
            }
            await node.Initialize(param);
            node.SelectAbilityButton.onClick.AddListener(() =>
            {
                SelectAbilityList(slotNum);
            });
            AbilityNodeList.Add(i, node);
        }

        // Runs with the tap sound; if a same-type slot exists elsewhere, this call takes the
        // warning branch instead of selecting.
        if (defaultSelectedSlot > 0)
        {
            SelectAbilityList(defaultSelectedSlot);
        }

        return Unit.Default;
    }

    public override async UniTask<Unit> ActivateLogic()
    {
        return Unit.Default;
    }

    /// <summary>
    /// While a same-type slot exists, tapping any other slot plays the warning, shows the alert and
    /// leaves the selection unchanged. Otherwise a new slot moves the outline to it, and tapping
    /// the selected slot again clears the selection. withSE only controls the tap sound.
    /// </summary>
    private void SelectAbilityList(int slotNum, bool withSE = true)
    {
        if (sameTypeSlotNum > 0 && sameTypeSlotNum != slotNum)
        {
            SEManager.Instance.Play(SEManager.RegularSE.Warning, 1);
            duplicateTypeAlertLabel.SetActive(true);
            return;
        }

        if (withSE)
        {
            SEManager.Instance.Play(SEManager.RegularSE.Tap, 1);
        }

        if (SelectedAbilitySlotNum != slotNum)
        {
            // スロット変更
            if (SelectedAbilitySlotNum > 0 && AbilityNodeList.ContainsKey(SelectedAbilitySlotNum))
            {
                AbilityNodeList[SelectedAbilitySlotNum].UpdateSelectedOutline(false);
            }
            if (slotNum > 0 && AbilityNodeList.ContainsKey(slotNum))
            {
                AbilityNodeList[slotNum].UpdateSelectedOutline(true);
            }
            SelectedAbilitySlotNum = slotNum;
        }
        else if (SelectedAbilitySlotNum > 0)
        {
            // 選択解除
            AbilityNodeList[SelectedAbilitySlotNum].UpdateSelectedOutline(false);
            SelectedAbilitySlotNum = 0;
        }

        // Refreshes the button after every accepted tap, including a deselection.
        UpdateEnableChangeButton();
    }

    /// <summary>
    /// The sprite and enabled state follow whether any slot is selected, so GainAbility only runs
    /// with a slot number of 1 or more.
    /// </summary>
    private void UpdateEnableChangeButton()
    {
        if (SelectedAbilitySlotNum > 0)
        {
            gainAbilityButtonBtn.enabled = true;
            gainAbilityButtonBtn.image.sprite = enabledButtonImage;
        }
        else
        {
            gainAbilityButtonBtn.enabled = false;
            gainAbilityButtonBtn.image.sprite = disabledButtonImage;
        }
    }

    private void CloseLayer()
    {
        _uiLayerManager.CloseLayer(true).Forget();
    }
    private void GainAbility()
    {
        // With two stored ids and slot 3 selected, the count 2 is less than 3, so the id is
        // appended at index 2; with slot 2 selected, index 1 is overwritten.
        if (_usrUnit.MstAbilityIdList.Count < SelectedAbilitySlotNum)
        {
            _usrUnit.MstAbilityIdList.Add(_layerParam.MstAbilityEntity.Id);
        }
        else
        {
            _usrUnit.MstAbilityIdList[SelectedAbilitySlotNum - 1] = _layerParam.MstAbilityEntity.Id;
        }

        // The save is not awaited; the layer closes right after.
        SaveDataManager.Instance.SaveUsrData().Forget();

        if (SE != null && SE.AudioClip != null)
        {
            SEManager.Instance.Play(SE.AudioClip, SE.Volume);
        }

        // Closes with false, where the close and cancel buttons pass true.
        SingletonMonoBehaviour<UiLayerManager>.Instance.CloseLayer(false).Forget();
    }

    /// <summary>
    /// Filled by the code that opens this layer; UsrUnit is edited in place and MstAbilityEntity is
    /// the ability being gained.
    /// </summary>
    public class Param : UiLayerParameter
    {
        public UsrUnit UsrUnit;
        public MstUnitEntity MstUnitEntity;
        public MstAbilityEntity MstAbilityEntity;
    }
}
