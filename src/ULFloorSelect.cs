/*
 * Shows a menu layer that lists the floors of one floor type (story or tour), using master data
 * for the floors and save data for the player's progress on each. Tapping a floor highlights its
 * node, fills the preview panel and enables the next button. For story floors the next button
 * opens stage select; for tour floors it loads the battle scene for the floor's first stage.
 * InitializePostLogic must run first: it stores the layer manager, parameter and data sources, and
 * wires the buttons. ActivateLogic rebuilds the floor nodes on every activation. SelectedFloorId
 * and FloorNodeList are the shared state read by selection, the next button and navigation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Cysharp.Threading.Tasks;
using UniRx;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Veldarex.Ixveto.Utility;
using static Veldarex.Ixveto.Utility.Scenes;
using TMPro;

public class ULFloorSelect : UiLayerWithSlide
{
	[SerializeField]
	UiNodeList UiFloorListComponent;

	[SerializeField]
	Sprite EnabledButtonImage;

	[SerializeField]
	Sprite DisabledButtonImage;

	[SerializeField]
	Button NextButtonBtn;

	[SerializeField]
	Image NextButtonImage;

	[SerializeField]
	TextMeshProUGUI NextButtonLabel;

	[SerializeField]
	Button CloseButton;

	/// <summary>
	/// GoNext opens this prefab for story floors, passing the selected floor id.
	/// </summary>
	[SerializeField]
	GameObject ULStageSelectPrefab;

	/// <summary>
	/// ToTourMode adds this prefab as a new layer with a Tour parameter.
	/// </summary>
	[SerializeField]
	GameObject ULTourSelectPrefab;

	[SerializeField]
	GameObject FloorPrevBox;

	[SerializeField]
	TextMeshProUGUI FloorPrevName;

	[SerializeField]
	TextMeshProUGUI FloorPrevBonusCoin;

	[SerializeField]
	TextMeshProUGUI FloorPrevBonusTicket;

	[SerializeField]
	TextMeshProUGUI FloorPrevBonusUnit;

	[SerializeField]
	TextMeshProUGUI FloorPrevBonusSuppCard;

	[SerializeField]
	TextMeshProUGUI FloorPrevStageState;
	
	[SerializeField]
	TextMeshProUGUI FloorPrevTrophyState;

	[SerializeField]
	Button ToStoryModeButton;

	/// <summary>
	/// Made visible only once StageModel reports floor 2 cleared.
	/// </summary>
	[SerializeField]
	public Button ToTourModeButton;
	/// <summary>
	/// 選択済みフロア.
	/// </summary>
	int SelectedFloorId;
	/// <summary>
	/// Keyed by floor id. Only floors of this layer's type whose prerequisite floor is cleared are
	/// added, so a lookup by id can miss.
	/// </summary>
	Dictionary<int, UiFloorNode> FloorNodeList = new Dictionary<int, UiFloorNode>();

	Param LayerParam;
	/// <summary>
	/// The floor type decides which mode button is wired, which floors are listed, and what GoNext
	/// and CloseLayer do.
	/// </summary>
	public class Param : UiLayerParameter
	{
        public Enums.FloorType FloorType;
    }
	public int LayerNum { get; private set; }
	UiLayerManager UiLayerManager;
	MasterDataManager MasterDataManager;
	UsrSaveData saveData;

	public override async UniTask<Unit> InitializePostLogic(UiLayerManager uiLayerManager, int layerNum, UiLayerParameter layerParam)
	{
		UiLayerManager = uiLayerManager;
		LayerNum = layerNum;
		LayerParam = (Param)layerParam;

		// マスターデータ抽出
		MasterDataManager = SingletonMonoBehaviour<MasterDataManager>.Instance;
		saveData = SingletonMonoBehaviour<SaveDataManager>.Instance.GetUsrSaveData();

		// Starts with an empty, hidden preview until a floor is chosen.
		HidePreview();

		if (ToTourModeButton != null)
		{
			ToTourModeButton.gameObject.SetActive(StageModel.IsFloorCleared(saveData, 2));
		}

		// A story layer wires the button that opens tour mode, and a tour layer wires the button
		// that returns to story mode.
		if(LayerParam.FloorType == Enums.FloorType.Story)
		{
			ToTourModeButton.onClick.AddListener(() =>
			{
				ToTourMode();
			});
		}
		if(LayerParam.FloorType == Enums.FloorType.Tour)
		{
			ToStoryModeButton.onClick.AddListener(() =>
			{
				ToStoryMode();
			});
		}

		NextButtonBtn.onClick.AddListener(() =>
		{
			GoNext();
		});

		CloseButton.onClick.AddListener(() =>
		{
			CloseLayer();
		});

		return Unit.Default;
	}

	public override async UniTask<Unit> ActivateLogic()
	{
		// List
		FloorNodeList = new Dictionary<int, UiFloorNode>();
		UiFloorListComponent.Initialize();
		// Re-enabled here because DeactivateLogic disabled it.
		CloseButton.enabled = true;

		List<MstFloorEntity> entities = MasterDataManager.MstFloor.Entities;
		foreach (MstFloorEntity entity in entities)
		{
			if (LayerParam.FloorType == entity.FloorType)
			{
				// フロアボーナス 
				bool isFloorRewarded = saveData.UsrFloors.UsrFloorCleared
					.Count(data => data == entity.Id) > 0;
                //clearedNumを設定
				UsrStageStatus[] floorStageStatusList = saveData.UsrStages.UsrStageStatusList
					.Where(status => status.MstFloorId == entity.Id)
					.ToArray();

				//クリア済みステージ数
				int stageClearCount = floorStageStatusList
					.Count(status => (status.ClearedNum >= 1));

				int trophyCount = floorStageStatusList
					.Count(status => (status.TrophyGot));

				//全体のステージ数
				int stageCountInFloor = MasterDataManager.MstStage.Entities
					.Count(data => data.FloorId == entity.Id);

                // 前提フロアIdがある場合で未クリアは表示しない
                if (entity.CondFloorId > 0 && !StageModel.IsFloorCleared(saveData, entity.CondFloorId))
				{
					continue;
				}

				// Cleared state comes from StageModel, separately from the save-list check used
				// for isFloorRewarded.
				bool isFloorRewardedMax = StageModel.IsFloorCleared(saveData, entity.Id);

				// ボーナス ユニット
				MstUnitEntity unitEntity = null;
				// An id of 0 or less means no bonus unit; the entity stays null, and the preview
				// then sets null text through the null-conditional.
				if (entity.BonusMstUnitId > 0)
				{
					unitEntity = MasterDataManager.MstUnit.GetEntityFromId(entity.BonusMstUnitId);
				}

				// ボーナス サポートカード
				MstSupportCardEntity suppEntity = null;
				if (entity.BonusMstSuppCardId > 0)
				{
					suppEntity = MasterDataManager.MstSupportCard.GetEntityFromId(entity.BonusMstSuppCardId);
				}


				UiFloorNode node = (UiFloorNode)UiFloorListComponent.AddAndGetNode();

				// Awaited one at a time, so nodes finish initializing in master-data order.
				await node.Initialize(
					new UiFloorNode.Params
					{
						MstFloorEntity = entity,
						FloorId = entity.Id,
						FloorCleared = isFloorRewardedMax,
						StageCleared = stageClearCount.ToString(),
						StageAll = stageCountInFloor.ToString(),
						BonusCoin = entity.BonusCoin,
						BonusTicket = entity.BonusTicket,
						BonusUnitEntity = unitEntity,
						BonusSuppEntity = suppEntity,
						BonusGetStatus = isFloorRewarded,
						TrophyCurrent = trophyCount.ToString(),
						TrophyAll = stageCountInFloor.ToString()
					}
				);

                // onClickが重複登録されるため以下を追加
                node.Button.onClick.RemoveAllListeners();

                // ボタン処理の登録
                node.Button.onClick.AddListener(() =>
				{
					// Each loop iteration captures its own entity, so each button selects its own
					// floor.
					this.SelectFloor(entity.Id).Forget();
				});


				// ディクショナリに登録.
				FloorNodeList.Add(entity.Id, node);
			}
		}

		// Keeps the previous selection, then resets SelectedFloorId to 0 so SelectFloor sees a
		// change and highlights that node again instead of toggling it off, without playing the
		// sound.
		int selected = SelectedFloorId;

		SelectedFloorId = 0;
		this.SelectFloor(selected, false).Forget();

		return Unit.Default;
	}

	public override async UniTask<Unit> DeactivateLogic()
	{
		// ActivateLogic re-enables the close button, and UpdateNextButton re-enables the next
		// button.
		NextButtonBtn.enabled = false;
		CloseButton.enabled = false;

		return Unit.Default;
	}

	/// <summary>
	/// 任意のフロアを選択する。
	/// NOTE: 再挑戦時など特定のフロアを選択している状態から開始する機能。
	/// </summary>
	/// <param name="floorId">フロアID。</param>
	/// <returns>UniTask</returns>
	async UniTask<Unit> SelectFloor(int floorId, bool withSE = true)
	{
		if (withSE) SEManager.Instance.Play(SEManager.RegularSE.Tap);

		if (SelectedFloorId != floorId)
		{
			// 選択していたフロアのボタン表示解除
			if (SelectedFloorId > 0 && FloorNodeList.ContainsKey(SelectedFloorId))
			{
				FloorNodeList[SelectedFloorId].UpdateSelectedColor(false).Forget();
			}

			// 選択したフロアのボタン表示設定
			if (floorId > 0 && FloorNodeList.ContainsKey(floorId))
			{
				FloorNodeList[floorId].UpdateSelectedColor(true).Forget();
			}

			SelectedFloorId = floorId;
			if(FloorNodeList[floorId].NodeInfo.FloorId > 0)
			{
				DisplayPreview(FloorNodeList[floorId].NodeInfo).Forget();
			}	
		}
		else if (SelectedFloorId > 0)
		{
			ClearFloorSelected();
			HidePreview();
		}

		UpdateNextButton();

		return Unit.Default;
	}

	void ClearFloorSelected()
	{
		if (SelectedFloorId > 0)
		{
			FloorNodeList[SelectedFloorId].UpdateSelectedColor(false).Forget();
		}
		// 0 is the "nothing selected" value that SelectFloor, UpdateNextButton and the other
		// checks rely on.
		SelectedFloorId = 0;
	}

	void UpdateNextButton()
	{
		// The label keeps its RGB values and only its alpha changes: 1.0 when a floor is selected,
		// 0.5 otherwise.
		if (SelectedFloorId > 0)
		{
			NextButtonBtn.enabled = true;
			NextButtonImage.sprite = EnabledButtonImage;
			NextButtonLabel.color = new Color(NextButtonLabel.color.r, NextButtonLabel.color.g, NextButtonLabel.color.b, 1.0f);
		}
		else
		{
			NextButtonBtn.enabled = false;
			NextButtonImage.sprite = DisabledButtonImage;
			NextButtonLabel.color = new Color(NextButtonLabel.color.r, NextButtonLabel.color.g, NextButtonLabel.color.b, 0.5f);
		}
	}

	async UniTask<Unit> GoNext(int floorId)
	{
		return Unit.Default;
	}

	async UniTask<Unit> DisplayPreview(UiFloorNode.Params uiFloorNodeInfo)
	{
		// Resets every field first, so a bonus missing on this floor never shows the previous
		// floor's value.
		HidePreview();

		FloorPrevName.text = uiFloorNodeInfo.MstFloorEntity.FloorName;
		FloorPrevBonusCoin.text = uiFloorNodeInfo.BonusCoin.ToString();
		FloorPrevBonusTicket.text = uiFloorNodeInfo.BonusTicket.ToString();
		FloorPrevBonusUnit.text = uiFloorNodeInfo.BonusUnitEntity?.Name;

		// 第二ユニット開放実装までは報酬ユニットを非表示とする
		if (uiFloorNodeInfo.BonusUnitEntity != null && uiFloorNodeInfo.MstFloorEntity.Id >= 2)
		{
			FloorPrevBonusUnit.text = "???";
		}

		FloorPrevBonusSuppCard.text = uiFloorNodeInfo.BonusSuppEntity?.Name;
		// Builds "cleared/all"; for example "2" and "5" give "2/5".
		FloorPrevStageState.text = new StringBuilder(uiFloorNodeInfo.StageCleared)
			.Append("/")
			.Append(uiFloorNodeInfo.StageAll)
			.ToString();
		FloorPrevTrophyState.text = new StringBuilder(uiFloorNodeInfo.TrophyCurrent)
			.Append("/")
			.Append(uiFloorNodeInfo.TrophyAll)
			.ToString();

		FloorPrevBox.SetActive(true);

		return Unit.Default;
	}

	void HidePreview()
	{
		FloorPrevName.text = "";
		FloorPrevBonusCoin.text = "";
		FloorPrevBonusTicket.text = "";
		FloorPrevBonusUnit.text = "";
		FloorPrevBonusSuppCard.text = "";
		// The same "0/0" placeholders apply on init and when a selection is cleared.
		FloorPrevStageState.text = "0/0";
		FloorPrevTrophyState.text = "0/0";

		FloorPrevBox.SetActive(false);
	}

	/// <summary>
	/// Relies on SelectedFloorId being a listed floor, since the next button is enabled only while
	/// one is selected.
	/// </summary>
	void GoNext()
	{
		SEManager.Instance.Play(SEManager.RegularSE.Tap);

		if(LayerParam.FloorType == Enums.FloorType.Story)
		{
			SingletonMonoBehaviour<UiLayerManager>.Instance
			.AddLayer(ULStageSelectPrefab, new ULStageSelect.Param { FloorId = SelectedFloorId })
			.Forget();
		}
		if(LayerParam.FloorType == Enums.FloorType.Tour)
		{
			// The tour battle starts at the floor's stage with the lowest Id.
			MstStageEntity entity = MasterDataManager.MstStage.GetEntitiesFromFloorId(SelectedFloorId).OrderBy(x => x.Id).First();

			SingletonMonoBehaviour<SceneLoadManager>.Instance
			.LoadScene(
				Name.Battle,
				new BattleSceneParameter(Name.Battle, SelectedFloorId, entity.Id,false),
				false,
				SceneLoadManager.LoadingScreenName.Simple,
				FadeManager.FadePattern.Normal,
				FadeManager.FadePattern.Left
			).Forget();
		}
	}

	/// <summary>
	/// A tour layer goes back by calling CloseLayer on the layer manager rather than adding a story
	/// layer.
	/// </summary>
	void ToStoryMode()
	{
		SEManager.Instance.Play(SEManager.RegularSE.Tap);
		UiLayerManager.CloseLayer()
			.Forget();
	}

	public void ToTourMode()
	{
		SEManager.Instance.Play(SEManager.RegularSE.Tap);
		// The tour layer reuses this class's Param type with FloorType Tour.
		SingletonMonoBehaviour<UiLayerManager>.Instance
			.AddLayer(ULTourSelectPrefab, new Param { FloorType = Enums.FloorType.Tour }, true, false,false)
			.Forget();
	}

	

	void CloseLayer()
	{
		// A tour layer, which ToTourMode adds above a story layer, passes 2 to CloseLayer; a story
		// layer passes 1.
		if (LayerParam.FloorType == Enums.FloorType.Tour)
		{
			UiLayerManager.CloseLayer(2)
			.Forget();
		}
		else
		{
			UiLayerManager.CloseLayer(1)
			.Forget();
		}
	}

}
