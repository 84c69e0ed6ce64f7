/*
 * Shows a level-up screen for one owned unit and spends coins to level it up or, at max level, to
 * gain an ability. InitializePostLogic caches the passed unit, its master entry, the layer manager
 * and the save data, and wires the buttons. ActivateLogic fills every label by comparing stats at
 * the current level with a one-level-higher preview from StatusCalculator. A level-up click runs
 * LevelUp, which changes _usrUnit and saveData in place, saves, calls Activate again and may open
 * an ability-gain layer. InitializePostLogic must run before ActivateLogic or any click, because
 * both read the fields it sets.
 */
using System.Text;
using Cysharp.Threading.Tasks;
using Veldarex.Ixveto.Utility;
using TMPro;
using Unity.VisualScripting;
using UnityEngine;
using UnityEngine.UI;
using UniRx;

using static Enums;
using GameModels.Unit;


public class ULUnitLevelUp : UiLayerWithSlide
{
	/// <summary>
	/// Set once from the layerNum argument in InitializePostLogic and read-only from outside the
	/// class.
	/// </summary>
	public int LayerNum { get; private set; }

	[SerializeField] private Sprite DisabledButtonImage;
	[SerializeField] private Sprite EnabledButtonImage;
	[SerializeField] Button LevelupButtonBtn;
	[SerializeField] Image LevelupButtonImage;
	[SerializeField] TextMeshProUGUI LevelupButtonLabel;
	[SerializeField] TextMeshProUGUI LevelResetButtonLabel;
	[SerializeField] Button CloseButton;
	[SerializeField] Button LevelResetButton;
	[SerializeField] TextMeshProUGUI CurrentCoinText;
	[SerializeField] GameObject ULLevelResetConfirmPrefab;
	[SerializeField] GameObject ULGainAbilityPrefab;

	[SerializeField] GameObject UnitContainerObj;
	[SerializeField] TextMeshProUGUI NameText;
	[SerializeField] GameObject LimitBreakBox;
	[SerializeField] TextMeshProUGUI LimitBreakText;
	[SerializeField] TextMeshProUGUI LevelText;
	[SerializeField] TextMeshProUGUI Level_UpText;
	[SerializeField] TextMeshProUGUI Score;
	[SerializeField] TextMeshProUGUI ScoreUp;
	[SerializeField] TextMeshProUGUI SummontCostText;
	[SerializeField] TextMeshProUGUI SummontCoolTimeText;
	[SerializeField] TextMeshProUGUI DpsText;
	[SerializeField] TextMeshProUGUI Dps_UpText;
	[SerializeField] TextMeshProUGUI HpText;
	[SerializeField] TextMeshProUGUI Hp_UpText;
	[SerializeField] TextMeshProUGUI AtkText;
	[SerializeField] TextMeshProUGUI Atk_UpText;
	[SerializeField] TextMeshProUGUI Description;
	[SerializeField] UiNodeList UiAuraVsIconList;
	[SerializeField] UiNodeList uiAbilityNodeList;
	[SerializeField] TextMeshProUGUI CurrLevResetPtText;
	[SerializeField] TextMeshProUGUI HoloCoinText;
	[SerializeField] TextMeshProUGUI NoelMilkCostText;
	[SerializeField] Image UnitPrevGuardIcon;
	[SerializeField] TextMeshProUGUI UnitPrevGuardText;
	[SerializeField] Image UnitPrevPenetrationIcon;
	[SerializeField] TextMeshProUGUI UnitPrevPenetrationText;
	/// <summary>
	/// The cost labels use textDefColor when the player can pay and textErrorColor when they
	/// cannot.
	/// </summary>
	[SerializeField] Color textDefColor;
	[SerializeField] Color textErrorColor;
	/// <summary>
	/// LevelUp increments Level on this field directly, and the same reference is handed to the
	/// reset-confirm and gain-ability layers.
	/// </summary>
	private UsrUnit _usrUnit;
	private MstUnitEntity _mstUnitEntity;
	/// <summary>
	/// Kept so that ActivateLogic can read the unit level through LayerParam.UsrUnit when deciding
	/// whether reset is allowed.
	/// </summary>
	private Param LayerParam;
	private UiLayerManager UiLayerManager;
	private MasterDataManager MasterDataManager;
	private UsrSaveData saveData;

	/// <summary>
	/// InitializePostLogic casts its generic parameter to this type, so passing any other
	/// UiLayerParameter subtype throws InvalidCastException.
	/// </summary>
	public class Param : UiLayerParameter
	{
		public UsrUnit UsrUnit;
		public MstUnitEntity MstUnitEntity;
	}

	/// <summary>
	/// Stores its inputs, then registers the click handlers. The level-up handler discards its
	/// UniTask with Forget, so the click returns before the save finishes.
	/// </summary>
	public override async UniTask<UniRx.Unit> InitializePostLogic(UiLayerManager uiLayerManager, int layerNum, UiLayerParameter layerParam)
	{
		LayerParam = (Param)layerParam;
		_usrUnit = LayerParam.UsrUnit;
		_mstUnitEntity = LayerParam.MstUnitEntity;
		UiLayerManager = uiLayerManager;
		LayerNum = layerNum;
		MasterDataManager = SingletonMonoBehaviour<MasterDataManager>.Instance;
		saveData = SingletonMonoBehaviour<SaveDataManager>.Instance.GetUsrSaveData();

		// LevelupButton
		LevelupButtonBtn.onClick.AddListener(() => LevelUp().Forget());

		// LevelResetButton
		LevelResetButton.onClick.AddListener(OpenLevelResetConfirm);

		// CloseButton
		CloseButton.onClick.AddListener(() => CloseLayer());
 
		return UniRx.Unit.Default;
	}

	public override async UniTask<UniRx.Unit> ActivateLogic()
	{		
		//CoinText
		CurrentCoinText.text = Utility.IntWithComma(SingletonMonoBehaviour<SaveDataManager>.Instance.GetUsrSaveData().Coin);
		//Name&LevelText
		NameText.text = _mstUnitEntity.Name;
		LevelText.text = _usrUnit.Level.ToString();

		CloseButton.enabled = true;

		// At or above UNIT_LEVEL_MAX the purchase becomes an ability draw at ABILITY_GET_COST.
		// Otherwise the cost comes from the level master row keyed by the current level, meaning
		// the price of going from Level to Level+1.
		bool isLevelMax = Const.UNIT_LEVEL_MAX <= _usrUnit.Level;
		var levelUpCost = isLevelMax ? Const.ABILITY_GET_COST : MasterDataManager.MstUnitLevel.GetEntityFromId(_usrUnit.Level).CoinCost;

		// Stats use the effective level Level + LimitBreak, and the preview adds one with the same
		// ability list. For example, Level 5 with LimitBreak 2 compares level 7 against level 8.
		var nowParam = StatusCalculator.CalcUnitParameter(_mstUnitEntity, _usrUnit.Level + _usrUnit.LimitBreak, _usrUnit.MstAbilityIdList);
		var afterParam = StatusCalculator.CalcUnitParameter(_mstUnitEntity, _usrUnit.Level + _usrUnit.LimitBreak + 1, _usrUnit.MstAbilityIdList);
		// DPS is Power divided by AtkDuration, rounded to an integer. It is computed for every
		// unit but only shown when AttackType is Attack.
		var beforeDps = Mathf.RoundToInt(nowParam.Power / _mstUnitEntity.AtkDuration);
		var afterDps = Mathf.RoundToInt(afterParam.Power / _mstUnitEntity.AtkDuration);

		// Aura
		UiAuraVsIconList.Initialize();
		// Only aura values above zero get an icon, and icons are added in this fixed check order:
		// blue, red, black, gold.
		if (0 < nowParam.BlueAttack) AddAuraVsIcon(VsAuraType.BlueAttack, nowParam.BlueAttack);
		if (0 < nowParam.BlueDefense) AddAuraVsIcon(VsAuraType.BlueDefense, nowParam.BlueDefense);
		if (0 < nowParam.BlueKnock) AddAuraVsIcon(VsAuraType.BlueKnock, nowParam.BlueKnock);
		if (0 < nowParam.RedAttack) AddAuraVsIcon(VsAuraType.RedAttack, nowParam.RedAttack);
		if (0 < nowParam.RedDefense) AddAuraVsIcon(VsAuraType.RedDefense, nowParam.RedDefense);
		if (0 < nowParam.RedKnock) AddAuraVsIcon(VsAuraType.RedKnock, nowParam.RedKnock);
		if (0 < nowParam.BlackAttack) AddAuraVsIcon(VsAuraType.BlackAttack, nowParam.BlackAttack);
		if (0 < nowParam.BlackDefense) AddAuraVsIcon(VsAuraType.BlackDefense, nowParam.BlackDefense);
		if (0 < nowParam.BlackKnock) AddAuraVsIcon(VsAuraType.BlackKnock, nowParam.BlackKnock);
		if (0 < nowParam.GoldAttack) AddAuraVsIcon(VsAuraType.GoldAttack, nowParam.GoldAttack);
		if (0 < nowParam.GoldDefense) AddAuraVsIcon(VsAuraType.GoldDefense, nowParam.GoldDefense);
		if (0 < nowParam.GoldKnock) AddAuraVsIcon(VsAuraType.GoldKnock, nowParam.GoldKnock);


		// Ability
		// アビリティのオープン判定
		int abilityOpenedCount = 0; // 開放されたアビリティ数のカウント
		if (_usrUnit.Level >= 10) 
		{
			abilityOpenedCount = 1;
			if (_usrUnit.Level >= 20) 
			{
				abilityOpenedCount = 2;
				if (_usrUnit.LimitBreak >= 3 || _usrUnit.Level >= 30)
				{
					abilityOpenedCount = 3;
				}	
			}
		}

		// 表示用アビリティ
		int haveFirstEmptyIdx = 0; // 空のアビリティが最初に出現するインデックス
		uiAbilityNodeList.Initialize();
		// Slots are 1-based, and slot i shows MstAbilityIdList[i - 1]. Each slot is locked (i
		// above the opened count), filled (the list has at least i entries) or empty.
		for (int i = 1; i <= Const.ABILITY_MAX_COUNT; ++i)
		{
			var node = (UiGainAbilityNode)uiAbilityNodeList.AddAndGetNode();
			var param = new UiGainAbilityNode.Params();

			// state:未開放
			if (abilityOpenedCount < i)
			{
				node.UpdateEnabled(false);
				node.SelectAbilityButton.enabled = false;

				// The loop starts at 1, so case 0 is not reached. Any slot other than 2 or 3 shows
				// the slot 1 condition text.
				switch (i)
				{
					case 0:
					case 1:
					default:
						param.AbilityText = SingletonMonoBehaviour<LocalizationManager>.Instance.Localize("AbilitySlot1Condition");
						break;
					case 2:
						param.AbilityText = SingletonMonoBehaviour<LocalizationManager>.Instance.Localize("AbilitySlot2Condition");
						break;
					case 3:
						param.AbilityText = SingletonMonoBehaviour<LocalizationManager>.Instance.Localize("AbilitySlot3Condition");
						break;
				}
			}
			// state:開放済み
			else if (_usrUnit.MstAbilityIdList.Count >= i)
			{
				var ability = MasterDataManager.MstAbility.GetEntityFromId(_usrUnit.MstAbilityIdList[i - 1]);
				// An id missing from the master data is logged and shown as an empty slot. The
				// node is initialized here because continue skips the shared Initialize call at
				// the end of the loop.
				if (ability == null)
				{
					Debug.LogError("Unknown mstAbilityId found in usrAbilityIdList. Id:" + _usrUnit.MstAbilityIdList[i - 1]);
					node.UpdateEnabled(true);
					param.AbilityText = SingletonMonoBehaviour<LocalizationManager>.Instance.Localize("AbilitySlotEmpty");
					await node.Initialize(param);
					continue;
				}

				node.UpdateEnabled(true);
				StringBuilder sb = new StringBuilder();
				// Shows "Name + NN%" with Ratio floored to a whole percent, so a Ratio of 0.25
				// reads "+ 25%". The text color is looked up by Rarity.
				sb.Append(ability.Name).Append(" + ").Append(Mathf.FloorToInt(ability.Ratio*100)).Append("%");
				param.AbilityText = sb.ToString();
				param.AbilityTextColor = Const.ABILITY_TEXT_COLOR[ability.Rarity];
			}
			// state:未所持
			else
			{
				node.UpdateEnabled(true);
				param.AbilityText = SingletonMonoBehaviour<LocalizationManager>.Instance.Localize("AbilitySlotEmpty");
				if (haveFirstEmptyIdx == 0)
				{
					haveFirstEmptyIdx = i;
				}
			}

			// Each node is awaited in turn, so the slots finish initializing in order.
			await node.Initialize(param);
		}


		// Not awaited, so the unit model loads while the remaining labels are filled.
		ApplyUnitGraphic().Forget();

		var nowScore = StatusCalculator.CalcTotalScore(nowParam, _mstUnitEntity);
		// The score gain is the preview total minus the current total, from the same two parameter
		// sets.
		var scoreUp = StatusCalculator.CalcTotalScore(afterParam, _mstUnitEntity) - nowScore;

		var l = SingletonMonoBehaviour<LocalizationManager>.Instance;
		
		Score.text = nowScore.ToString();
		LimitBreakBox.SetActive(_usrUnit.LimitBreak > 0 ? true : false);
		LimitBreakText.text = _usrUnit.LimitBreak.ToString();
		SummontCostText.text = _mstUnitEntity.Cost.ToString();
		// Cooldown shows one decimal plus the localized "sec" suffix; 2.5 becomes "2.5" followed
		// by that word.
		SummontCoolTimeText.text = _mstUnitEntity.CoolTime.ToString("F1") + l.Localize("sec");
		DpsText.text = _mstUnitEntity.AttackType == AttackType.Attack ? beforeDps.ToString() : "-";
		HpText.text = nowParam.HP.ToString();
		AtkText.text = nowParam.Power.ToString();
		AtkText.text += _mstUnitEntity.AtkTargetType == AttackTargetType.Multiple ? "("+ l.Localize("Range") + ")" : "(" + l.Localize("Single") + ")";
		Description.text = _mstUnitEntity.Description;
		HoloCoinText.text = Utility.IntWithComma(levelUpCost);
		// The cost turns to the error color whenever the coins are below the price. A level reset
		// always costs one reset point.
		HoloCoinText.color = saveData.Coin >= levelUpCost ? textDefColor : textErrorColor;
		NoelMilkCostText.text = "1";
		NoelMilkCostText.color = saveData.LevResetPt >= 1 ? textDefColor : textErrorColor;

		CurrentCoinText.text = Utility.IntWithComma(saveData.Coin);
		CurrLevResetPtText.text = Utility.IntWithComma(saveData.LevResetPt);
	

		// The guard and penetration values share one dark blue. Alpha drops to 0.5 when the value
		// is not above zero, and the percentage is floored, so 0.25 shows "25%".
		var col = new Color(0.1f, 0.22f, 0.38f, 1f);
		col.a = nowParam.Defense > 0 ? 1f : 0.5f;
		UnitPrevGuardText.color = col;
		UnitPrevGuardText.text = new StringBuilder().Append(Mathf.FloorToInt(nowParam.Defense * 100).ToString()).Append("%").ToString();
		UnitPrevGuardIcon.color = nowParam.Defense > 0 ? Color.white : new Color(1, 1, 1, 0.5f);
		var col2 = new Color(0.1f, 0.22f, 0.38f, 1f);
		col2.a = nowParam.Penetration > 0 ? 1f : 0.5f;
		UnitPrevPenetrationText.color = col2;
		UnitPrevPenetrationText.text = new StringBuilder().Append(Mathf.FloorToInt(nowParam.Penetration * 100).ToString()).Append("%").ToString();
		UnitPrevPenetrationIcon.color = nowParam.Penetration > 0 ? Color.white : new Color(1, 1, 1, 0.5f);

		
		// 最大レベル時はデルタ非表示
		if (isLevelMax)
        {
			Level_UpText.text = "";
			Hp_UpText.text = "";
			Atk_UpText.text = "";
			Dps_UpText.text = "";
			ScoreUp.text = "";
        }
        else
        {
			Level_UpText.text = "+1";
			Hp_UpText.text = "+" + (afterParam.HP - nowParam.HP).ToString();
			Atk_UpText.text = "+" + (afterParam.Power - nowParam.Power).ToString();
			Dps_UpText.text = _mstUnitEntity.AttackType == AttackType.Attack ? "+" + (afterDps - beforeDps).ToString() : "";
			ScoreUp.text = "+" + scoreUp.ToString();
		}

		// levelUp可不可のボタン表示変更
		if (saveData.Coin < levelUpCost)
		{
			LevelupButtonImage.sprite = DisabledButtonImage;
			LevelupButtonLabel.color = new Color(LevelupButtonLabel.color.r, LevelupButtonLabel.color.g, LevelupButtonLabel.color.b, 0.5f);
			LevelupButtonBtn.enabled = false;
		}
		else
		{
			LevelupButtonImage.sprite = EnabledButtonImage;
			LevelupButtonLabel.color = new Color(LevelupButtonLabel.color.r, LevelupButtonLabel.color.g, LevelupButtonLabel.color.b, 1);
			LevelupButtonBtn.enabled = true;
		}
		// Reset needs at least one reset point and a level above 1.
		if (saveData.LevResetPt == 0 || LayerParam.UsrUnit.Level <= 1)
        {
			LevelResetButtonLabel.color = new Color(LevelResetButtonLabel.color.r, LevelResetButtonLabel.color.g, LevelResetButtonLabel.color.b, 0.5f);
			LevelResetButton.enabled = false;
		}
		else
		{
			LevelResetButtonLabel.color = new Color(LevelResetButtonLabel.color.r, LevelResetButtonLabel.color.g, LevelResetButtonLabel.color.b, 1);
			LevelResetButton.enabled = true;
		}

		// LevelUPボタン表記変更
		if (isLevelMax)
        {
			LevelupButtonLabel.text = SingletonMonoBehaviour<LocalizationManager>.Instance.Localize("GetAbility");
		}
		else
        {
			LevelupButtonLabel.text = SingletonMonoBehaviour<LocalizationManager>.Instance.Localize("LevelUp");
		}

        return UniRx.Unit.Default;
    }


	// LevelUp処理
	// レベルを上げ、コインを削る
	private async UniTask<UniRx.Unit> LevelUp()
	{
		bool isLevelMax = Const.UNIT_LEVEL_MAX <= _usrUnit.Level;
		var levelUpCost = isLevelMax ? Const.ABILITY_GET_COST : MasterDataManager.MstUnitLevel.GetEntityFromId(_usrUnit.Level).CoinCost;

		// コイン足りないのでダメ
		if (levelUpCost > saveData.Coin)
		{
			return UniRx.Unit.Default;
		}

		// 最大レベル時は上がらない。
		if(!isLevelMax)
        {
			_usrUnit.Level++;
		}

		// levelUpにかかった費用を消費
		saveData.Coin -= levelUpCost;

		// view更新
		var homeSceneManager = SingletonMonoBehaviour<HomeSceneManager>.Instance;
		// The home scene manager may be absent, in which case only this layer's view is refreshed.
		if (homeSceneManager != null)
		{
			homeSceneManager.UpdateCoinAndTicketView().Forget();
		}

		// levelUPのSE
		SEManager.Instance.Play(SEManager.RegularSE.OK2, 1.0f);
		
		// save 
		await SaveDataManager.Instance.SaveUsrData();

		// Layerを更新し直す
		Activate().Forget();

		// Both operands are plain bools, so the non-short-circuit | gives the same result as ||.
		// Level is checked after the increment, so reaching a listed level triggers a draw, and
		// every purchase at max level triggers one. If no ability is returned, the method ends
		// without opening the layer.
		if (Const.ABILITY_GET_TIMING.Contains(_usrUnit.Level) | isLevelMax)
        {
			var mstAbility = AbilityModel.GetRandomAbility(_usrUnit.MstAbilityIdList);
			if (mstAbility == null) return UniRx.Unit.Default;
			
			// ability獲得時の演出
			UiLayerManager.Instance.AddLayer(ULGainAbilityPrefab,
				new ULGainAbility.Param
                {
					MstUnitEntity = _mstUnitEntity,
					UsrUnit = _usrUnit,
					MstAbilityEntity = mstAbility
				}, false, false, true, true).Forget();
        }

		return UniRx.Unit.Default;
	}

	/// <summary>
	/// オーラのリストに一つ追加
	/// </summary>
	private async void AddAuraVsIcon(Enums.VsAuraType vsAuraType, float ratio)
	{
		var node = (UiAuraIconNode)UiAuraVsIconList.AddAndGetNode();
		var param = new UiAuraIconNode.Params()
		{
			ratio = ratio,
			vsAuraType = vsAuraType
		};
		await node.Initialize(param);
	}

	private async UniTask<UniRx.Unit> ApplyUnitGraphic()
	{
		// Old models are destroyed first so that only one stays in the container. The prefab path
		// is RESOURCE_UIUNIT_DIR + "UIUnit_" + Id; id 12 loads "UIUnit_12". If the load finds
		// nothing, the container is left empty.
		foreach (Transform child in UnitContainerObj.transform) {
			GameObject.Destroy(child.gameObject);
		}
		var go = await Resources.LoadAsync<GameObject>(Const.RESOURCE_UIUNIT_DIR + "UIUnit_" + _mstUnitEntity.Id).ToUniTask();
		if (!go.IsUnityNull())
		{
			Instantiate(go, UnitContainerObj.transform);
		}

		return UniRx.Unit.Default;
	}

	/// <summary>
	/// Plays the tap sound and opens the reset confirmation layer with the same unit and master
	/// entry.
	/// </summary>
	private void OpenLevelResetConfirm()
	{
		SEManager.Instance.Play(SEManager.RegularSE.Tap, 1.0f);
		UiLayerManager.Instance.AddLayer(ULLevelResetConfirmPrefab, new ULLevelResetConfirm.Param
		{
			MstUnitEntity = _mstUnitEntity,
			UsrUnit = _usrUnit
		}, true, true, true, true
		).Forget();
	}

	/// <summary>
	/// Closes through the manager instance passed to InitializePostLogic rather than the static
	/// UiLayerManager.Instance.
	/// </summary>
	private void CloseLayer()
	{
		UiLayerManager.CloseLayer(true).Forget();
	}

	/// <summary>
	/// Exposes the transforms of the DPS label and the coin label to outside callers.
	/// </summary>
	public Transform GetDpsTextTransform()
	{
		return DpsText.gameObject.transform;
	}
	public Transform GetCoinTextTransform()  
	{
		return CurrentCoinText.gameObject.transform;
	}
}
