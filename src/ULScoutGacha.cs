/*
 * Shows the list of enabled scout gachas and, for the selected one, its rates, pickup units,
 * counters and two action buttons. ActivateLogic rebuilds the list nodes and reselects a gacha.
 * SelectGacha highlights the tapped node and starts DisplayGachaInfo, which loads pickup unit
 * previews asynchronously and fills in the texts and button states. Update advances the pickup
 * carousel on a timer through NextPickupUnit and ChangePickupUnit, which share
 * CurrentPickupUnitSeq and PickupChangeTimer. The buttons open the confirm or unit-select layers
 * for the gacha whose id is in SelectedScoutId.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Veldarex.Ixveto.Utility;
using DG.Tweening;
using Cysharp.Threading.Tasks;
using UniRx;
using System.Linq;
using Spine.Unity;
using Unit = GameModels.Unit;

public class ULScoutGacha : UiLayerWithSlide
{
	[SerializeField] private UiNodeList UiGachaListComponent;
	[SerializeField] private TextMeshProUGUI CurrentScoutTicketNumText;
	[SerializeField] private TextMeshProUGUI PickupRankText;
	[SerializeField] private TextMeshProUGUI PickupUnitNameText;
	[SerializeField] private GameObject UnitContainerObj;
	[SerializeField] private Button PickupNextButton;
	[SerializeField] private Button PickupBackButton;
	[SerializeField] private TextMeshProUGUI GachaName;
	[SerializeField] private TextMeshProUGUI RankPercentR;
	[SerializeField] private TextMeshProUGUI RankPercentSR;
	[SerializeField] private TextMeshProUGUI RankPercentSSR;
	[SerializeField] private TextMeshProUGUI TalentListText_UR;
	[SerializeField] private TextMeshProUGUI TalentListText_SR;
	[SerializeField] private Sprite DisabledButtonImage;
	[SerializeField] private TextMeshProUGUI UpperLimitText;
	[SerializeField] private TextMeshProUGUI SelectableCountText;
	[SerializeField] private TextMeshProUGUI ConsumeNumGachaTicketText = null;
	[SerializeField] private Sprite EnabledGachaButtonImage;
	[SerializeField] private Button ScoutGachaButton;
	[SerializeField] private TextMeshProUGUI ScoutGachaButtonLabel;
	[SerializeField] private GameObject SsrKakuteiObj;
	[SerializeField] private TextMeshProUGUI CountToNoelMilkText;
	[SerializeField] private Sprite EnabledSelectButtonImage;
	[SerializeField] private Button SelectableScoutButton;
	[SerializeField] private TextMeshProUGUI SelectableScoutButtonLabel;
	[SerializeField] private TextMeshProUGUI ConsumeNumSelectTicketText = null;
	[SerializeField] private TextMeshProUGUI StockSelectTicketText;
	[SerializeField] private Button CloseButton;
	[SerializeField] private GameObject ULScoutGachaConfirmPrefab;
	[SerializeField] private GameObject ULSelectScoutPrefab;
	public int LayerNum { get; private set; }
	private Dictionary<int, UiGachaListNode> GachaNodeList = new Dictionary<int, UiGachaListNode>();

	private int SelectedScoutId;
	private int CurrentPickupUnitSeq;
	private List<GameObject> PickupUnitObjs;
	private List<MstUnitEntity> PickupMstUnits;
	private float PickupChangeTimer;
	/// <summary>
	/// Seconds a pickup unit stays on screen before Update moves to the next one.
	/// </summary>
	private float PickupChangeCycle = 5f;
	/// <summary>
	/// Incremented by each DisplayGachaInfo call, so an older call still loading prefabs can see
	/// that a newer one has started and stop.
	/// </summary>
	private int DisplayGachaInfoSeq;
	Veldarex.Ixveto.Utility.UiLayerManager UiLayerManager;
	MasterDataManager MasterDataManager;
	private UsrSaveData saveData;
	Color DefaultTextColor;

	// 初期化後
	public override async UniTask<UniRx.Unit> InitializePostLogic(Veldarex.Ixveto.Utility.UiLayerManager uiLayerManager, int layerNum, Veldarex.Ixveto.Utility.UiLayerParameter layerParam)
	{
		// 初期化
		UiLayerManager = uiLayerManager;
		this.LayerNum = layerNum;
		MasterDataManager = SingletonMonoBehaviour<MasterDataManager>.Instance;
		this.saveData = SingletonMonoBehaviour<SaveDataManager>.Instance.GetUsrSaveData();

		// Clears any unit previews left in the container before anything is loaded.
		HideUnitPreview();

		// Setup
		ScoutGachaButton.onClick.AddListener(() => { OpenGachaConfirm(); });
		SelectableScoutButton.onClick.AddListener(() => { OpenScoutUnitSelect(); });
		PickupNextButton.onClick.AddListener(() => {NextPickupUnit();});
		PickupBackButton.onClick.AddListener(() => {PreviousPickupUnit();});
		CloseButton.onClick.AddListener(() => CloseLayer());

		// The ticket cost text's initial color is kept so DisplayGachaInfo can switch between it
		// and red.
		DefaultTextColor = ConsumeNumGachaTicketText.color;
		return UniRx.Unit.Default;
	}

	// アクティベート後
	public override async UniTask<UniRx.Unit> ActivateLogic()
	{
		// The node dictionary is rebuilt on each activation, so it only holds nodes created by the
		// list's Initialize call below.
		GachaNodeList = new Dictionary<int, UiGachaListNode>();

		UiGachaListComponent.Initialize();
		CloseButton.enabled = true;
		CurrentScoutTicketNumText.text = this.saveData.ScoutTicket.ToString();

		// ガチャ一覧を取得
		List<MstScoutEntity> gachas = Unit.ScoutModel.GetEnableGachaList();

		foreach (var mstScoutEntity in gachas)
		{
			UiGachaListNode node = (UiGachaListNode)UiGachaListComponent.AddAndGetNode();
			UiGachaListNode.Params p = new UiGachaListNode.Params();
			p.ScoutId = mstScoutEntity.Id;
			p.MstScoutEntity = mstScoutEntity;
			await node.Initialize(p);
			// Clearing listeners first leaves each node button with exactly one SelectGacha
			// handler.
			node.Button.onClick.RemoveAllListeners();
			node.Button.onClick.AddListener(() => SelectGacha(mstScoutEntity.Id).Forget());
			GachaNodeList.Add(mstScoutEntity.Id, node);
		}


		// 選択中のものを表示
		int showScoutId = SelectedScoutId == 0 ? gachas[0].Id : SelectedScoutId;
		// Resetting to 0 makes SelectGacha see a changed id, so it highlights the node and reloads
		// the info even when the same gacha is restored.
		SelectedScoutId = 0;
		SelectGacha(showScoutId, false).Forget();



		return UniRx.Unit.Default;
	}

	// ディアクティベート後
	public override async UniTask<UniRx.Unit> DeactivateLogic()
	{
		CloseButton.enabled = false;
		return UniRx.Unit.Default;
	}

	private void Update()
	{
		// ピックアップ表示更新
		PickupChangeTimer += Time.deltaTime;
		// ChangePickupUnit sets the timer back to 0, so this fires about once every
		// PickupChangeCycle seconds.
		if (PickupChangeTimer > PickupChangeCycle)
		{
			NextPickupUnit(false);
		}
	}

	/// <summary>
	/// ガチャ一覧からのガチャ選択
	/// </summary>
	private async UniTask<UniRx.Unit> SelectGacha(int scoutId, bool withSE = true)
	{
		if (withSE)
		{
			SEManager.Instance.Play(SEManager.RegularSE.Tap);
		}
		// Selecting the gacha that is already selected does nothing, so its info is not reloaded.
		if (SelectedScoutId != scoutId)
		{
			// 前に選択してたものの色を戻す
			if (SelectedScoutId > 0 && GachaNodeList.ContainsKey(SelectedScoutId))
			{
				GachaNodeList[SelectedScoutId].UpdateSelectedColor(false).Forget();
			}
			// 今回選んだものの色を選択状態に
			if (scoutId > 0 && GachaNodeList.ContainsKey(scoutId))
			{
				GachaNodeList[scoutId].UpdateSelectedColor(true).Forget();
			}
			SelectedScoutId = scoutId;
			// Info is shown only when a node exists for the id and carries a positive ScoutId.
			if (GachaNodeList.ContainsKey(scoutId) && GachaNodeList[scoutId].NodeInfo.ScoutId > 0)
			{
				DisplayGachaInfo(GachaNodeList[scoutId].NodeInfo).Forget();
			}
		}
		return UniRx.Unit.Default;
	}

	/// <summary>
	/// UpdateGachaButton
	/// </summary>
	private void UpdateGachaButton(bool enabled, Button button, Sprite enabledSprite, TextMeshProUGUI buttonLabel)
	{
		// Turning off the Button component stops clicks. The label keeps its RGB and only its
		// alpha changes, 1 when enabled and 0.5 when disabled.
		if (enabled)
		{
			button.enabled = true;
			button.image.sprite = enabledSprite;
			buttonLabel.color = new Color(buttonLabel.color.r, buttonLabel.color.g, buttonLabel.color.b, 1f);
		}
		else
		{
			button.enabled = false;
			button.image.sprite = DisabledButtonImage;
			buttonLabel.color = new Color(buttonLabel.color.r, buttonLabel.color.g, buttonLabel.color.b, 0.5f);
		}
	}

	/// <summary>
	/// 選択中のスカウト情報を表示
	/// </summary>
	private async UniTask<UniRx.Unit> DisplayGachaInfo(UiGachaListNode.Params gachaNodeInfo)
	{
		HideUnitPreview();
		// This call's sequence number, compared again after each await below.
		int displaySeq = ++DisplayGachaInfoSeq;
		MstScoutEntity mstScoutEntity = this.GachaNodeList[SelectedScoutId].NodeInfo.MstScoutEntity;
		UsrScout usrScout = Unit.ScoutModel.GetScoutStatus(mstScoutEntity.Id);
		List<MstScoutUnitEntity> mstScoutUnitEntities = this.MasterDataManager.MstScoutUnit.GetEntityFromGachaId(mstScoutEntity.Id);
		// All character and mascot units, highest rank first, so the talent lists and pickup
		// carousel are ordered by rank.
		List<MstUnitEntity> MstUnitEntities = this.MasterDataManager.MstUnit.Entities
			.Where(data => (data.UnitDivision == Enums.UnitDivision.Character) || (data.UnitDivision == Enums.UnitDivision.Mascot))
			.OrderByDescending(data => data.Rank)
			.ToList();

		List<string> talentListUR = new List<string>();
		List<string> talentListSR = new List<string>();
		this.PickupUnitObjs = new List<GameObject>();
		this.PickupMstUnits = new List<MstUnitEntity>();


		foreach (MstUnitEntity mstUnitEntity in MstUnitEntities)
		{
			// Units whose unlock stage is not cleared yet, or that are not in this scout's unit
			// list, are left out of every list.
			if ((mstUnitEntity.UnlockCondStageId > 0 && !StageModel.CheckStageClearedFlag(saveData, mstUnitEntity.UnlockCondStageId))
				|| !mstScoutUnitEntities.Any(data => data.UnitId == mstUnitEntity.Id))
			{
				continue;
			}

			// 排出状況表示用
			if (mstUnitEntity.Rank == 3)
			{
				talentListUR.Add(mstUnitEntity.Name);
			}
			else if (mstUnitEntity.Rank == 2)
			{
				talentListSR.Add(mstUnitEntity.Name);
			}

			// ピックアップ欄表示用
			if (mstUnitEntity.Rank >= 3)
			{
				this.PickupMstUnits.Add(mstUnitEntity);
				// One prefab is loaded per rank-3-or-higher unit. If the load returns nothing, the
				// unit still appears in PickupMstUnits but gets no preview object.
				GameObject prefab = (GameObject)await Resources.LoadAsync<GameObject>(Const.RESOURCE_UIUNIT_DIR + "UIUnit_" + mstUnitEntity.Id);
				// 読み込み中に別のスカウトが選ばれたら、そちらに任せる
				if (displaySeq != DisplayGachaInfoSeq) return UniRx.Unit.Default;
				if (!Unity.VisualScripting.UnityObjectUtility.IsUnityNull(prefab))
				{
					GameObject UIUnitObj = Instantiate(prefab, UnitContainerObj.transform);
					UIUnitObj.SetActive(false);
					this.PickupUnitObjs.Add(UIUnitObj);
				}
			}
		}
		// Starts the carousel at the first pickup unit. ChangePickupUnit checks each list's count
		// separately before indexing.
		ChangePickupUnit(0);

		bool canGacha = this.saveData.ScoutTicket >= mstScoutEntity.Ticket;
		bool canSelect = usrScout.SelectableTicketStock >= 1;


		// 表示
		GachaName.text = gachaNodeInfo.MstScoutEntity.Name;
		TalentListText_UR.text = string.Join(", ", talentListUR);
		TalentListText_SR.text = string.Join(", ", talentListSR);
		// The borders are cumulative. With borders 0.8 at index 2 and 0.97 at index 3, R shows
		// 80%, SR 17%, and the rest shows 3%.
		RankPercentR.text = (Mathf.RoundToInt(Const.SCOUT_RANK_BORDER[2] * 100)).ToString() + "%";
		RankPercentSR.text = (Mathf.RoundToInt((Const.SCOUT_RANK_BORDER[3] - Const.SCOUT_RANK_BORDER[2]) * 100)).ToString() + "%";
		RankPercentSSR.text = (Mathf.RoundToInt((1 - Const.SCOUT_RANK_BORDER[3]) * 100)).ToString() + "%";
		// Draws remaining until the upper limit: SCOUT_UR_TENJOU minus the draws already counted
		// toward it.
		UpperLimitText.text = (Const.SCOUT_UR_TENJOU - saveData.ScoutNumForLimit).ToString();
		// Selectable tickets still obtainable: the gacha's SelectableTicketNum minus the user's
		// SelectableTicketCount.
		SelectableCountText.text = (mstScoutEntity.SelectableTicketNum - usrScout.SelectableTicketCount).ToString();
		CountToNoelMilkText.text = this.saveData.LevResetPtGetRemain.ToString();
		ConsumeNumGachaTicketText.text = mstScoutEntity.Ticket.ToString();
		ConsumeNumGachaTicketText.color = canGacha ? DefaultTextColor : Color.red;
		ConsumeNumSelectTicketText.color = canSelect ? DefaultTextColor : Color.red;
		ConsumeNumSelectTicketText.text = "1";
		StockSelectTicketText.text = usrScout.SelectableTicketStock.ToString();

		// 星6確定フレーム表示
		SsrKakuteiObj.SetActive(Const.SCOUT_UR_TENJOU - saveData.ScoutNumForLimit <= 1);


		// スカウトボタン関係表示
		UpdateGachaButton(canGacha,
						  ScoutGachaButton,
						  EnabledGachaButtonImage,
						  ScoutGachaButtonLabel);

		UpdateGachaButton(canSelect,
						  SelectableScoutButton,
						  EnabledSelectButtonImage,
						  SelectableScoutButtonLabel);


		return UniRx.Unit.Default;
	}

	private void ChangePickupUnit(int newSeq)
	{
		// Hides the current preview only if that index exists in the object list.
		if (this.PickupUnitObjs.Count >= this.CurrentPickupUnitSeq + 1)
		{
			this.PickupUnitObjs[this.CurrentPickupUnitSeq].SetActive(false);
		}
		if (this.PickupUnitObjs.Count >= newSeq + 1)
		{
			this.PickupUnitObjs[newSeq].SetActive(true);
		}
		// Rank and name are blank when there is no pickup unit at newSeq.
		this.PickupRankText.text = this.PickupMstUnits.Count > newSeq ? Const.UNIT_RANK_TEXT[this.PickupMstUnits[newSeq].Rank] : "";
		this.PickupUnitNameText.text = this.PickupMstUnits.Count > newSeq ? this.PickupMstUnits[newSeq].Name : "";

		CurrentPickupUnitSeq = newSeq;
		// Resetting the timer here makes both manual and automatic changes restart the
		// auto-advance wait.
		PickupChangeTimer = 0;
	}

	private void HideUnitPreview()
	{
		foreach (Transform child in this.UnitContainerObj.transform)
		{
			// Removes every child of the container, including pickup objects created by earlier
			// DisplayGachaInfo calls.
			Destroy(child.gameObject);
		}
	}

	private void OpenGachaConfirm()
	{
		SEManager.Instance.Play(SEManager.RegularSE.Tap);
		// The confirm layer receives the master entity of the currently selected gacha.
		SingletonMonoBehaviour<Veldarex.Ixveto.Utility.UiLayerManager>.Instance.AddLayer(
			ULScoutGachaConfirmPrefab,
			new ULScoutGachaConfirm.Param { MstScoutEntity = this.GachaNodeList[SelectedScoutId].NodeInfo.MstScoutEntity }
			, false, true, true, true).Forget();
	}

	private void OpenScoutUnitSelect()
	{
		SEManager.Instance.Play(SEManager.RegularSE.Tap);
		SingletonMonoBehaviour<Veldarex.Ixveto.Utility.UiLayerManager>.Instance.AddLayer(
			ULSelectScoutPrefab,
			new ULSelectScout.Param { MstScoutEntity = this.GachaNodeList[SelectedScoutId].NodeInfo.MstScoutEntity }
			, false, true, true, true).Forget();
	}

	private void NextPickupUnit(bool withSe = true)
	{
		if (withSe)
		{
			SEManager.Instance.Play(SEManager.RegularSE.Tap);
		}
		int newSeq = this.CurrentPickupUnitSeq + 1;
		// Wraps around: with 3 units and the current index at 2, the next index is 0.
		if (this.CurrentPickupUnitSeq >= this.PickupMstUnits.Count - 1)
		{
			newSeq = 0;
		}
		ChangePickupUnit(newSeq);
	}

	private void PreviousPickupUnit(bool withSe = true)
	{
		if (withSe)
		{
			SEManager.Instance.Play(SEManager.RegularSE.Tap);
		}
		int newSeq = this.CurrentPickupUnitSeq - 1;
		// Wraps backward: from index 0 it goes to the last index, for example 2 when there are 3
		// units.
		if (this.CurrentPickupUnitSeq <= 0)
		{
			newSeq = this.PickupMstUnits.Count - 1;
		}
		ChangePickupUnit(newSeq);
	}

	private void CloseLayer()
	{
		UiLayerManager.CloseLayer(true).Forget();
	}

	public Vector3 GetScoutTicketPos()
	{
		// World position of the ticket count text.
		return CurrentScoutTicketNumText.gameObject.transform.position;
	}

}
