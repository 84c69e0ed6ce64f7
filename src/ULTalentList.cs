/*
 * Shows the player's owned units and support cards as two selectable lists, with a detail panel
 * for whichever entry is selected. Initialization caches instrument and support-card sprites,
 * clears both panels and wires the level-up and close buttons; each activation rebuilds both lists
 * from save data and gives every node a click handler. A click goes through SelectUnitList or
 * SelectSuppList, which keep at most one of the two selected ids non-zero, and then through a
 * Display method that clears both panels before filling one. The shown unit is remembered in
 * PrevUsrUnit and PrevMstUnitEntity, which the level-up button passes on and which the next
 * activation uses to redisplay the panel.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Cysharp.Threading.Tasks;
using DG.Tweening;
using static Enums;
using Veldarex.Ixveto.Utility;
using TMPro;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class ULTalentList : UiLayerWithSlide
{
	[SerializeField]
	private UiNodeList UiUnitListComponent;

	[SerializeField]
	private UiNodeList UiSupportCardListComponent;

	[SerializeField]
	private GameObject ULUnitDetailPrefab;

	[SerializeField]
	private GameObject ULUnitLevelUpPrefab;

	[SerializeField]
	private GameObject UnitPrevBox;

	[SerializeField]
	private GameObject UnitPrevUnitContainer;

	[SerializeField]
	private TextMeshProUGUI UniPrevRankText;

	[SerializeField]
	private TextMeshProUGUI UnitPrevName;

	[SerializeField]
	private TextMeshProUGUI UnitPrevLevel;

	[SerializeField]
	private TextMeshProUGUI UnitPrevScore;

	[SerializeField]
	private GameObject LimitBreakBox;

	[SerializeField]
	private TextMeshProUGUI LimitBreakText;

	[SerializeField]
	private TextMeshProUGUI UnitPrevCost;

	[SerializeField]
	private TextMeshProUGUI UnitPrevCT;

	[SerializeField]
	private TextMeshProUGUI UnitPrevHP;

	[SerializeField]
	private TextMeshProUGUI UnitPrevATK;

	[SerializeField]
	private TextMeshProUGUI UnitPrevATKType; // 単体／範囲

	[SerializeField]
	private TextMeshProUGUI UnitPrevDPS;

	[SerializeField]
	private TextMeshProUGUI UnitPrevDesc;

	[SerializeField]
	private TextMeshProUGUI UnitPrevAura; // バフ

	[SerializeField]
	private TextMeshProUGUI UnitPrevAbility; // 特技

	[SerializeField]
	private Image UnitPrevGuardIcon;

	[SerializeField]
	private TextMeshProUGUI UnitPrevGuardText;

	[SerializeField]
	private Image UnitPrevPenetrationIcon;

	[SerializeField]
	private TextMeshProUGUI UnitPrevPenetrationText;

	[SerializeField]
	private UiNodeList	UiAuraVsIconList;

	[SerializeField]
	private Image UnitPrevInstrumentIcon;

	[SerializeField]
	private Button UnitLevelUpBtn;

	[SerializeField]
	private Button UnitAbilityBtn;

	[SerializeField]
	private GameObject SuppCardPrevBox;

	[SerializeField]
	private Image	SuppPrevImage;

	[SerializeField]
	private TextMeshProUGUI SuppPrevName;

	[SerializeField]
	private TextMeshProUGUI SuppPrevCT;

	[SerializeField]
	private TextMeshProUGUI SuppPrevDesc;

	[SerializeField]
	private Button FilterButton;
	
	[SerializeField]
	private Button SortButton;
	
	[SerializeField]
	private Button CloseButton;
	
	/// <summary>
	/// Selected unit by UsrUnitId and support card by MstSupportCardId, with 0 meaning none; both
	/// survive deactivation so ActivateLogic can restore the selection.
	/// </summary>
	private int SelectedUsrUnitId;
	private int SelectedSupportId;

	[SerializeField]
	private Dictionary<InstrumentType, GameObject> instIconPrefabDictionary;

	private UiLayerManager UiLayerManager;
	private MasterDataManager MasterDataManager;
	private LocalizationManager _localize;
	/// <summary>
	/// One sprite per InstrumentType value, loaded once in InitializePostLogic; Resources.Load
	/// stores null for a missing asset.
	/// </summary>
	private Dictionary<InstrumentType, Sprite> _instrumentIcons;
	/// <summary>
	/// Keyed by MstSupportCardId and built only from the cards owned at initialization, so later
	/// lookups by card id expect that card to have been owned then.
	/// </summary>
	private Dictionary<int, Sprite> _suppCardIcons;
	
	/// <summary>
	/// Rebuilt on every activation, keyed by UsrUnitId and MstSupportCardId; GetPoyoyoBtn reads the
	/// unit nodes from here.
	/// </summary>
	private Dictionary<int, UiUnitNode> AllUnitNodeList = new Dictionary<int, UiUnitNode>();
	private Dictionary<int, UiPtEditSupportNode> AllSupportNodeList = new Dictionary<int, UiPtEditSupportNode>();

	private UsrSaveData saveData;

	/// <summary>
	/// Set only when a unit preview is fully filled and cleared by HideUnitPreview; read by
	/// OpenUnitLevelUp, ActivateLogic and the check after the model load.
	/// </summary>
	private MstUnitEntity PrevMstUnitEntity = null;
	private UsrUnit PrevUsrUnit = null;

	public int LayerNum  { get; private set; }

	/// <summary>
	/// One-time setup: stores managers, fills both sprite caches, empties both panels and adds the
	/// two fixed button listeners.
	/// </summary>
	public override async UniTask<Unit> InitializePostLogic(UiLayerManager uiLayerManager, int layerNum, UiLayerParameter layerParam)
	{
		UiLayerManager = uiLayerManager;
		LayerNum = layerNum;
		this.MasterDataManager = SingletonMonoBehaviour<MasterDataManager>.Instance;
		_localize = SingletonMonoBehaviour<LocalizationManager>.Instance;

		_instrumentIcons = new Dictionary<InstrumentType, Sprite>(); 
		// Each icon path is the directory plus the enum member's name, since concatenating an enum
		// uses its name.
		foreach (InstrumentType instType in System.Enum.GetValues(typeof(Enums.InstrumentType)).Cast<InstrumentType>())
		{
			_instrumentIcons[instType] = Resources.Load<Sprite>(Const.RESOURCE_INSTRUMENT_ICON_DIR + instType);
		}

		saveData = SingletonMonoBehaviour<SaveDataManager>.Instance.GetUsrSaveData();
		_suppCardIcons = new Dictionary<int, Sprite>();
		foreach (UsrSupportCard suppCard in saveData.UsrSupportCards)
		{
			// Dictionary.Add throws if the save data holds the same MstSupportCardId twice.
			_suppCardIcons.Add(suppCard.MstSupportCardId, Resources.Load<Sprite>(Const.RESOURCE_SUPPORT_ICON_DIR + "SupportIcon_" + suppCard.MstSupportCardId));
		}

		// Hiding also nulls PrevUsrUnit, so the level-up button starts disabled.
		HideUnitPreview();
		HideSuppCardPreview();

		this.UnitLevelUpBtn.onClick.AddListener(this.OpenUnitLevelUp);
		this.CloseButton.onClick.AddListener(() => this.CloseLayer());

		return Unit.Default;
	}

	/// <summary>
	/// Rebuilds both lists from save data on each activation and restores the previous selection.
	/// </summary>
	public override async UniTask<Unit> ActivateLogic()
	{
		this.FilterButton.enabled = true;
		this.CloseButton.enabled = true;

		// Fresh dictionaries drop the nodes recorded by the previous activation.
		AllUnitNodeList = new Dictionary<int, UiUnitNode>();
		AllSupportNodeList = new Dictionary<int, UiPtEditSupportNode>();
		
		// プレイヤーデータからユニットの情報を生成
		if (saveData.UsrBattlePartyList.Count < saveData.CurrentPartySeq)
		{
			Debug.LogError($"Invalid UsrPartySeq found: {saveData.CurrentPartySeq}");
			UiLayerManager.CloseLayer(false).Forget();
			return Unit.Default;
		}

		// Re-reads the remembered unit from save data by id, so a changed level or limit break is
		// shown.
		if (this.PrevUsrUnit != null)
		{
			this.DisplayUnitPreview(this.PrevUsrUnit.UsrUnitId).Forget();
		}

		this.UiUnitListComponent.Initialize();
		int unitListCount = saveData.UsrUnitList.Count;
		for(int i = 0; i < unitListCount; ++i)
		{
			UsrUnit usrUnit = saveData.UsrUnitList[i];
			MstUnitEntity mstUnitEntity = this.MasterDataManager.MstUnit.GetEntityFromId(usrUnit.MstUnitId);
			// Units with no master entry get no node and no dictionary entry, so they cannot be
			// selected from the list.
			if(mstUnitEntity == null)
			{
				Debug.LogError($"Detected unknown MstUnitId in UsrUnitList : {saveData.UsrUnitList[i]}.");
				continue;
			}

			var node = (UiUnitNode)this.UiUnitListComponent.AddAndGetNode();
			UiUnitNode.Params param = new UiUnitNode.Params()
			{
				MstUnitId = usrUnit.MstUnitId,
				UsrUnitId = usrUnit.UsrUnitId,
				Cost = mstUnitEntity.Cost,
				InstrumentIconImage = _instrumentIcons[mstUnitEntity.InstrumentType],
				MstUnitEntity = mstUnitEntity
			};
			// Nodes are initialized one after another, in save-data order.
			await node.Initialize(param);
			// usrUnit is declared inside the loop, so each listener captures its own unit id.
			node.SelectUnitButton.onClick.AddListener(() => this.SelectUnitList(usrUnit.UsrUnitId).Forget());

			this.AllUnitNodeList.Add(usrUnit.UsrUnitId, node);
		}

		this.UiSupportCardListComponent.Initialize();
		int suppListCount = saveData.UsrSupportCards.Count;
		for(int i = 0; i < suppListCount; ++i)
		{
			UsrSupportCard usrSupp = saveData.UsrSupportCards[i];
			MstSupportCardEntity mstSuppEntity = this.MasterDataManager.MstSupportCard.GetEntityFromId(usrSupp.MstSupportCardId);
			if(mstSuppEntity == null)
			{
				Debug.LogError($"Detected unknown MstSuppCardId in UsrSupportCards : {saveData.UsrSupportCards[i]}.");
				continue;
			}

			var node = (UiPtEditSupportNode)this.UiSupportCardListComponent.AddAndGetNode();
			UiPtEditSupportNode.Params param = new UiPtEditSupportNode.Params()
			{
				SuppCardId = usrSupp.MstSupportCardId,
				SuppCardIconImage = _suppCardIcons[usrSupp.MstSupportCardId]
			};
			await node.Initialize(param);
			node.SelectSupportButton.onClick.AddListener(() => this.SelectSuppList(usrSupp.MstSupportCardId).Forget());

			this.AllSupportNodeList.Add(usrSupp.MstSupportCardId, node);
		}

		// The stored id is zeroed and passed back through SelectUnitList without sound, which sets
		// it again; because selecting one kind zeroes the other, at least one of these two calls
		// gets 0 and only hides its panel.
		int usrUnitId = this.SelectedUsrUnitId;
		this.SelectedUsrUnitId = 0;
		this.SelectUnitList(usrUnitId, false).Forget();

		int suppCardId = this.SelectedSupportId;
		this.SelectedSupportId = 0;
		this.SelectSuppList(suppCardId, false).Forget();

		return Unit.Default;
	}

	/// <summary>
	/// Disabling the Button components stops filter and close clicks while the layer is inactive.
	/// </summary>
	public override async UniTask<Unit> DeactivateLogic()
	{
		this.FilterButton.enabled = false;
		this.CloseButton.enabled = false;

		return Unit.Default;
	}

	private async UniTask<Unit> OpenUnitDetail(int usrUnitId)
	{
		SEManager.Instance.Play(SEManager.RegularSE.Tap);

		return Unit.Default;
	}

	/// <summary>
	/// Records the selection, clears any support selection when a real unit is chosen, and starts
	/// the preview without awaiting it.
	/// </summary>
	private async UniTask<Unit> SelectUnitList(int usrUnitId, bool withSE = true)
	{
		if (withSE)
		{
			SEManager.Instance.Play(SEManager.RegularSE.Tap);
		}

		this.SelectedUsrUnitId = usrUnitId;
		if (usrUnitId > 0) this.SelectedSupportId = 0;

		// 詳細情報表示
		this.DisplayUnitPreview(usrUnitId).Forget();

		return Unit.Default;
	}
	
	/// <summary>
	/// Mirror of SelectUnitList for support cards: a positive id clears the unit selection.
	/// </summary>
	private async UniTask<Unit> SelectSuppList(int mstSuppId, bool withSE = true)
	{
		if (withSE)
		{
			SEManager.Instance.Play(SEManager.RegularSE.Tap);
		}

		this.SelectedSupportId = mstSuppId;
		if (mstSuppId > 0) this.SelectedUsrUnitId = 0;

		// 詳細情報表示
		this.DisplaySuppCardPreview(mstSuppId).Forget();

		return Unit.Default;
	}

	/// <summary>
	/// Fills the unit panel from save data and master data; id 0 only hides the unit panel, and a
	/// failed lookup leaves both panels hidden.
	/// </summary>
	private async UniTask<Unit> DisplayUnitPreview(int usrUnitId)
	{
		if (usrUnitId == 0)
		{
			this.HideUnitPreview();
			
			return Unit.Default;
		}
		
		// Both panels are cleared first, which also destroys any shown model and nulls the
		// remembered unit.
		this.HideSuppCardPreview();
		
		this.HideUnitPreview();

		UsrUnit usrUnit = this.saveData.UsrUnitList.FirstOrDefault(data => data.UsrUnitId == usrUnitId);
		if (usrUnit == null)
		{
			Debug.LogError($"Couldn't find unit in usrUnit. usrUnitId: {usrUnitId}");
			return Unit.Default;
		}

		MstUnitEntity mstUnitEntity = this.MasterDataManager.MstUnit.GetEntityFromId(usrUnit.MstUnitId);
		if (mstUnitEntity == null)
		{
			Debug.LogError($"Couldn't find mstUnitEntity. mstUnitId: {usrUnit.MstUnitId}");
			return Unit.Default;
		}

		// Stats are computed at Level + LimitBreak, e.g. level 20 with limit break 2 is calculated
		// as 22.
		GameModels.Unit.Parameter unitParam = GameModels.Unit.StatusCalculator.CalcUnitParameter(mstUnitEntity, usrUnit.Level + usrUnit.LimitBreak, usrUnit.MstAbilityIdList);
		var sb = new StringBuilder();
		// Each positive aura ratio becomes a localized line with a floored percent, e.g. 0.155
		// gives "+ 15%"; <br> is a TextMeshPro line break, and lines run blue, red, black, gold.
		if (unitParam.BlueAttack > 0f)
		{
			sb.Append(_localize.Localize("BlueAttack")).Append(" + ").Append(Mathf.FloorToInt(unitParam.BlueAttack * 100f)).Append("%<br>");
		}

		if (unitParam.BlueDefense > 0f)
		{
			sb.Append(_localize.Localize("BlueDefense")).Append(" + ").Append(Mathf.FloorToInt(unitParam.BlueDefense * 100f)).Append("%<br>");
		}

		if (unitParam.BlueKnock > 0f)
		{
			sb.Append(_localize.Localize("BlueKnock")).Append(" + ").Append(Mathf.FloorToInt(unitParam.BlueKnock * 100f)).Append("%<br>");
		}

		if (unitParam.RedAttack > 0f)
		{
			sb.Append(_localize.Localize("RedAttack")).Append(" + ").Append(Mathf.FloorToInt(unitParam.RedAttack * 100f)).Append("%<br>");
		}

		if (unitParam.RedDefense > 0f)
		{
			sb.Append(_localize.Localize("RedDefense")).Append(" + ").Append(Mathf.FloorToInt(unitParam.RedDefense * 100f)).Append("%<br>");
		}

		if (unitParam.RedKnock > 0f)
		{
			sb.Append(_localize.Localize("RedKnock")).Append(" + ").Append(Mathf.FloorToInt(unitParam.RedKnock * 100f)).Append("%<br>");
		}

		if (unitParam.BlackAttack > 0f)
		{
			sb.Append(_localize.Localize("BlackAttack")).Append(" + ").Append(Mathf.FloorToInt(unitParam.BlackAttack * 100f)).Append("%<br>");
		}

		if (unitParam.BlackDefense > 0f)
		{
			sb.Append(_localize.Localize("BlackDefense")).Append(" + ").Append(Mathf.FloorToInt(unitParam.BlackDefense * 100f)).Append("%<br>");
		}

		if (unitParam.BlackKnock > 0f)
		{
			sb.Append(_localize.Localize("BlackKnock")).Append(" + ").Append(Mathf.FloorToInt(unitParam.BlackKnock * 100f)).Append("%<br>");
		}

		if (unitParam.GoldAttack > 0f)
		{
			sb.Append(_localize.Localize("GoldAttack")).Append(" + ").Append(Mathf.FloorToInt(unitParam.GoldAttack * 100f)).Append("%<br>");
		}

		if (unitParam.GoldDefense > 0f)
		{
			sb.Append(_localize.Localize("GoldDefense")).Append(" + ").Append(Mathf.FloorToInt(unitParam.GoldDefense * 100f)).Append("%<br>");
		}

		if (unitParam.GoldKnock > 0f)
		{
			sb.Append(_localize.Localize("GoldKnock")).Append(" + ").Append(Mathf.FloorToInt(unitParam.GoldKnock * 100f)).Append("%<br>");
		}

		// The icon list is reset and gets one icon per positive ratio, checked in the same
		// twelve-step order as the text above.
		this.UiAuraVsIconList.Initialize();
		if (unitParam.BlueAttack > 0f)
		{
			this.AddAuraVsIcon(VsAuraType.BlueAttack, unitParam.BlueAttack);
		}

		if (unitParam.BlueDefense > 0f)
		{
			this.AddAuraVsIcon(VsAuraType.BlueDefense, unitParam.BlueDefense);
		}

		if (unitParam.BlueKnock > 0f)
		{
			this.AddAuraVsIcon(VsAuraType.BlueKnock, unitParam.BlueKnock);
		}

		if (unitParam.RedAttack > 0f)
		{
			this.AddAuraVsIcon(VsAuraType.RedAttack, unitParam.RedAttack);
		}

		if (unitParam.RedDefense > 0f)
		{
			this.AddAuraVsIcon(VsAuraType.RedDefense, unitParam.RedDefense);
		}

		if (unitParam.RedKnock > 0f)
		{
			this.AddAuraVsIcon(VsAuraType.RedKnock, unitParam.RedKnock);
		}

		if (unitParam.BlackAttack > 0f)
		{
			this.AddAuraVsIcon(VsAuraType.BlackAttack, unitParam.BlackAttack);
		}

		if (unitParam.BlackDefense > 0f)
		{
			this.AddAuraVsIcon(VsAuraType.BlackDefense, unitParam.BlackDefense);
		}

		if (unitParam.BlackKnock > 0f)
		{
			this.AddAuraVsIcon(VsAuraType.BlackKnock, unitParam.BlackKnock);
		}

		if (unitParam.GoldAttack > 0f)
		{
			this.AddAuraVsIcon(VsAuraType.GoldAttack, unitParam.GoldAttack);
		}

		if (unitParam.GoldDefense > 0f)
		{
			this.AddAuraVsIcon(VsAuraType.GoldDefense, unitParam.GoldDefense);
		}

		if (unitParam.GoldKnock > 0f)
		{
			this.AddAuraVsIcon(VsAuraType.GoldKnock, unitParam.GoldKnock);
		}

		// Each ability becomes one line of name and floored percent, colored by its rarity through
		// Const.ABILITY_TEXT_COLOR.
		List<MstAbilityEntity> mstAbilityEntities = AbilityModel.GetAbilityEntities(usrUnit.MstAbilityIdList);
		var abilities = "";
		foreach (MstAbilityEntity mstAbility in mstAbilityEntities)
		{
			var abilitySb = new StringBuilder();
			abilitySb.Append(mstAbility.Name).Append(" + ").Append(Mathf.FloorToInt(mstAbility.Ratio * 100f)).Append("%");
			abilities += Utility.SetTMProColorTag(abilitySb.ToString(), Const.ABILITY_TEXT_COLOR[mstAbility.Rarity]) + "<br>";
		}

		this.UniPrevRankText.text = Const.UNIT_RANK_TEXT[mstUnitEntity.Rank];
		this.UniPrevRankText.color = Const.UNIT_RANK_COLOR[mstUnitEntity.Rank];
		this.UnitPrevName.text = mstUnitEntity.Name;
		this.UnitPrevLevel.text = usrUnit.Level.ToString();
		// The limit-break box is shown only for LimitBreak above 0, though its text is always set.
		this.LimitBreakBox.SetActive(usrUnit.LimitBreak > 0);
		this.LimitBreakText.text = usrUnit.LimitBreak.ToString();
		this.UnitPrevScore.text = GameModels.Unit.StatusCalculator.CalcTotalScore(unitParam, mstUnitEntity).ToString();
		this.UnitPrevCost.text = mstUnitEntity.Cost.ToString();
		// "F1" gives one decimal place, e.g. 2.5 becomes "2.5" followed by the localized seconds
		// word.
		this.UnitPrevCT.text = mstUnitEntity.CoolTime.ToString("F1") + this._localize.Localize("sec");
		this.UnitPrevHP.text = unitParam.HP.ToString();
		this.UnitPrevATK.text = unitParam.Power.ToString();
		this.UnitPrevATKType.text = "(" + (mstUnitEntity.AtkTargetType == AttackTargetType.Multiple ? _localize.Localize("Range") : _localize.Localize("Single")) + ")";
		// DPS is Power divided by AtkDuration, rounded, and only for AttackType.Attack, e.g. Power
		// 300 and duration 2 give 150; other types show "-".
		this.UnitPrevDPS.text = mstUnitEntity.AttackType == AttackType.Attack ? (Mathf.RoundToInt(unitParam.Power / mstUnitEntity.AtkDuration)).ToString() : "-";
		this.UnitPrevDesc.text = mstUnitEntity.Description;
		this.UnitPrevAura.text = sb.ToString();
		this.UnitPrevAbility.text = abilities;
		this.UnitPrevInstrumentIcon.sprite = _instrumentIcons[mstUnitEntity.InstrumentType];

		// Stored before the await below so the check after loading can tell whether this unit is
		// still the one shown.
		this.PrevMstUnitEntity = mstUnitEntity;
		this.PrevUsrUnit = usrUnit;

		var color = new Color(0.1f,0.22f,0.38f,1);
		// Text alpha is 1 when Defense is positive and 0.5 otherwise; the percent is floored, e.g.
		// 0.25 shows "25%".
		color.a = unitParam.Defense > 0 ? 1f : 0.5f;
		this.UnitPrevGuardText.color = color;
		this.UnitPrevGuardText.text = new StringBuilder().Append(Mathf.FloorToInt(unitParam.Defense * 100f).ToString()).Append("%").ToString();
		
		this.UnitPrevGuardIcon.color = unitParam.Defense > 0 ? Color.white : new Color(1f, 1f, 1f, 0.5f);
		
		var pColor = new Color(0.1f,0.22f,0.38f,1);
		pColor.a = unitParam.Penetration > 0 ? 1f : 0.5f;
		this.UnitPrevPenetrationText.color = pColor;
		this.UnitPrevPenetrationText.text = new StringBuilder().Append(Mathf.FloorToInt(unitParam.Penetration * 100f).ToString()).Append("%").ToString();
		this.UnitPrevPenetrationIcon.color = unitParam.Penetration > 0 ? Color.white : new Color(1f, 1f, 1f, 0.5f);

		// The panel appears before the model finishes loading.
		this.UnitPrevBox.SetActive(true);

		GameObject prefab = await Resources.LoadAsync<GameObject>(Const.RESOURCE_UIUNIT_DIR + "UIUnit_" + mstUnitEntity.Id) as GameObject;
		// After the await another selection may have replaced or hidden this one, so the model is
		// added only if this unit is still shown and the container is empty, which keeps an
		// earlier, slower load from adding a second model.
		if (prefab != null && this.PrevUsrUnit == usrUnit && this.UnitPrevUnitContainer.transform.childCount == 0)
		{
			Instantiate(prefab, this.UnitPrevUnitContainer.transform);
		}

		// HideUnitPreview disables this button, so it is usable only while a unit is shown.
		this.UnitLevelUpBtn.enabled = true;
		
		return Unit.Default;
	}

	/// <summary>
	/// async void cannot be awaited, so callers continue once AddAndGetNode has run; icons are
	/// therefore added in call order, but their initialization may finish later.
	/// </summary>
	private async void AddAuraVsIcon(VsAuraType vsAuraType, float ratio)
	{
		UiAuraIconNode auraIconNode = (UiAuraIconNode)this.UiAuraVsIconList.AddAndGetNode();
		UiAuraIconNode.Params param = new UiAuraIconNode.Params()
		{
			ratio = ratio,
			vsAuraType = vsAuraType
		};
		await auraIconNode.Initialize(param);
	}

	/// <summary>
	/// Resets the unit panel: clears texts, makes guard and penetration visuals transparent,
	/// destroys the model, forgets the remembered unit and disables level-up; the attack type, DPS,
	/// aura and ability texts are only hidden with the box, since the next display overwrites them.
	/// </summary>
	private void HideUnitPreview()
	{
		this.UniPrevRankText.text = "";
		this.UnitPrevName.text = "";
		this.UnitPrevLevel.text = "";
		this.LimitBreakBox.SetActive(false);
		this.UnitPrevCost.text = "";
		this.UnitPrevCT.text = "";
		this.UnitPrevHP.text = "";
		this.UnitPrevATK.text = "";
		this.UnitPrevDesc.text = "";
		this.UnitPrevScore.text = "";
		
		this.UnitPrevGuardIcon.color = Color.clear;
		this.UnitPrevGuardText.color = Color.clear;
		this.UnitPrevGuardText.text = "";
		
		this.UnitPrevPenetrationIcon.color = Color.clear;
		this.UnitPrevPenetrationText.color = Color.clear;
		this.UnitPrevPenetrationText.text = "";

		foreach (Transform child in this.UnitPrevUnitContainer.transform)
		{
			Destroy(child.gameObject);
		}

		this.PrevMstUnitEntity = null;
		this.PrevUsrUnit = null;
		
		this.UnitLevelUpBtn.enabled = false;

		this.UnitPrevBox.SetActive(false);
	}
	
	/// <summary>
	/// Fills the support-card panel; id 0 hides only that panel, any other id hides both panels
	/// first, and an unknown id leaves both hidden.
	/// </summary>
	private async UniTask<Unit> DisplaySuppCardPreview(int mstSuppCardId)
	{
		if (mstSuppCardId == 0)
		{
			this.HideSuppCardPreview();
			
			return Unit.Default;
		}

		this.HideSuppCardPreview();
		this.HideUnitPreview();
		
		MstSupportCardEntity mstSupportCardEntity =
			this.MasterDataManager.MstSupportCard.GetEntityFromId(mstSuppCardId);
		if (mstSupportCardEntity == null)
		{
			Debug.LogError($"Couldn't find MstSupportCard. mstSuppCardId: {mstSuppCardId}");
			return Unit.Default;
		}

		LocalizationManager localize = SingletonMonoBehaviour<LocalizationManager>.Instance;
		
		this.SuppPrevName.text = mstSupportCardEntity.Name;
		this.SuppPrevDesc.text = mstSupportCardEntity.Description;
		this.SuppPrevCT.text = mstSupportCardEntity.CoolTime.ToString("F1") + localize.Localize("sec");
		this.SuppPrevImage.sprite = _suppCardIcons[mstSuppCardId];
		// SetNativeSize sizes the image to the sprite's own pixel size.
		this.SuppPrevImage.SetNativeSize();
		this.SuppPrevImage.enabled = true;

		this.SuppCardPrevBox.SetActive(true);
		
		return Unit.Default;
	}

	/// <summary>
	/// Clears the support-card texts and hides its image and box; the sprite itself stays assigned.
	/// </summary>
	private void HideSuppCardPreview()
	{
		this.SuppPrevName.text = "";
		this.SuppPrevCT.text = "";
		this.SuppPrevDesc.text = "";

		this.SuppPrevImage.enabled = false;
		this.SuppCardPrevBox.SetActive(false);
	}

	/// <summary>
	/// Opens the level-up layer for the remembered unit; the button is enabled only while
	/// PrevUsrUnit and PrevMstUnitEntity are set by a shown preview.
	/// </summary>
	private void OpenUnitLevelUp()
	{
		SEManager.Instance.Play(SEManager.RegularSE.Tap);

		var param = new ULUnitLevelUp.Param()
		{
			MstUnitEntity = this.PrevMstUnitEntity,
			UsrUnit = this.PrevUsrUnit
		}; 
		SingletonMonoBehaviour<UiLayerManager>.Instance.AddLayer(this.ULUnitLevelUpPrefab, param, false, true, true, true).Forget();
	}

	private void CloseLayer()
	{
		this.UiLayerManager.CloseLayer(true).Forget();
	}

	/// <summary>
	/// Finds the first owned unit whose master id is Const.POYOYO_MST_ID and returns its list
	/// button, so ActivateLogic must have built the node list first.
	/// </summary>
	public async UniTask<Button> GetPoyoyoBtn()
	{
		var targetUnit = saveData.UsrUnitList.FirstOrDefault(x => x.MstUnitId == Const.POYOYO_MST_ID);	
		return AllUnitNodeList[targetUnit.UsrUnitId].SelectUnitButton;
	}
	
	/// <summary>
	/// Selects that same unit without sound; awaiting SelectUnitList returns before its preview
	/// finishes loading.
	/// </summary>
	public async UniTask<Unit> SelectPoyoyo()
	{
		var targetUnit = saveData.UsrUnitList.FirstOrDefault(x => x.MstUnitId == Const.POYOYO_MST_ID);
		await this.SelectUnitList(targetUnit.UsrUnitId, false);

		return Unit.Default;
	}

	/// <summary>
	/// World position of the aura icon list's transform.
	/// </summary>
	public Vector3 GetAuraIconPos()
	{
		return this.UiAuraVsIconList.transform.position;
	}
}
