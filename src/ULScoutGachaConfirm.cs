/*
 * Confirms a scout draw for the gacha given in Param, showing the ticket count before and after
 * the cost. On confirmation, Gacha makes two draws (the second is rerolled until it differs from
 * the first) and applies only the first to the user's units. It then deducts tickets, advances the
 * reward counter and the selectable-ticket count, saves, refreshes the home views and plays the
 * gacha movie with the collected results.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Veldarex.Ixveto.Utility;
using UniRx;
using Cysharp.Threading.Tasks;
using UnityEngine.Rendering;
using System.Linq;
using Unit = GameModels.Unit;

public class ULScoutGachaConfirm : UiLayerWithSlide
{
	public class Param : Veldarex.Ixveto.Utility.UiLayerParameter
	{
		public MstScoutEntity MstScoutEntity;
	}

	[SerializeField] TextMeshProUGUI CurrentTicketText;
	[SerializeField] TextMeshProUGUI NewTicketText;

	[SerializeField] Button GachaButton;

	[SerializeField] Button CloseButton;

	[SerializeField] private GameObject Mask;

	private Param LayerParam;

	private Veldarex.Ixveto.Utility.UiLayerManager UiLayerManager;
	MasterDataManager MasterDataManager;
	private UsrSaveData saveData;
	HomeSceneManager HomeSceneManager;

	ULScoutResult.Param _resultParam;

	public int LayerNum { get; private set; }

	// 初期化後
	public override async UniTask<UniRx.Unit> InitializePostLogic(Veldarex.Ixveto.Utility.UiLayerManager uiLayerManager, int layerNum, Veldarex.Ixveto.Utility.UiLayerParameter layerParam)
	{
		// Both buttons stay disabled until ToVisiblePostLogic, so they cannot be tapped while the
		// layer is appearing.
		GachaButton.enabled = false;
		CloseButton.enabled = false;
		this.LayerParam = (Param)layerParam;

		UiLayerManager = uiLayerManager;
		this.LayerNum = layerNum;
		this.MasterDataManager = SingletonMonoBehaviour<MasterDataManager>.Instance;
		this.HomeSceneManager = SingletonMonoBehaviour<HomeSceneManager>.Instance;
		this.saveData = SingletonMonoBehaviour<SaveDataManager>.Instance.GetUsrSaveData();

		if (this.saveData.ScoutTicket <= 0)
		{
			// ガチャガチャチケットが無い場合は閉じて無視
			UiLayerManager.CloseLayer(false).Forget();
		}

		// 基本設定
		GachaButton.onClick.AddListener(() =>
		{
			Gacha().Forget();
		});

		CloseButton.onClick.AddListener(() =>
		{
			UiLayerManager.CloseLayer(false).Forget();
		});

		CurrentTicketText.text = this.saveData.ScoutTicket.ToString();
		// Shows the balance after paying. For example, 5 tickets with a cost of 1 shows 4.
		NewTicketText.text = (this.saveData.ScoutTicket - LayerParam.MstScoutEntity.Ticket).ToString();

		return UniRx.Unit.Default;
	}

	public override async UniTask<UniRx.Unit> ToVisiblePostLogic()
	{
		GachaButton.enabled = true;
		CloseButton.enabled = true;
		return UniRx.Unit.Default;
	}

	/// <summary>
	/// スカウトガチャ実行
	/// </summary>
	private async UniTask<UniRx.Unit> Gacha()
	{
		// The mask is turned on before any save data changes.
		Mask.SetActive(true);

		_resultParam = new ULScoutResult.Param();
		_resultParam.GachaResults = new List<ULScoutResult.GachaResult>();
		for(int i = 0;i < 2;i++)
		{
			bool gotNow = false;
			bool lbWasMax = false;
			// Draw 0 is free to hit any unit. Draw 1 is rerolled until it differs from draw 0.
			MstUnitEntity mstUnitEntity = LotteryRecursive(i, _resultParam.GachaResults);
			if (_resultParam.MaxRank < mstUnitEntity.Rank)
			{
				_resultParam.MaxRank = mstUnitEntity.Rank;
			}

			ULScoutResult.RollbackType usrUnitChangeKind = ULScoutResult.RollbackType.None;
			UsrUnit usrUnit = this.saveData.UsrUnitList.FirstOrDefault(data => data.MstUnitId == mstUnitEntity.Id);
			if(usrUnit == null)
			{
				// Only the first draw adds a new unit or raises a limit break. The second draw is
				// only recorded in the results, with RollbackType None.
				if(i == 0)
				{
					//新規
					usrUnit = Unit.UnitModel.GetUnitInitialized(mstUnitEntity.Id, false);
					this.saveData.UsrUnitList.Add(usrUnit);
					usrUnitChangeKind = ULScoutResult.RollbackType.NewUnit;
				}
				gotNow = true;
			}
			else if(usrUnit.LimitBreak < Const.UNIT_LIMITBREAK_MAX)
			{
				// 解放
				if(i == 0)
				{
					usrUnit.LimitBreak += 1;
					usrUnitChangeKind = ULScoutResult.RollbackType.LimitBreak;
				}
			}
			else
			{
				// The unit is already at maximum limit break, so nothing changes and the result is
				// flagged.
				lbWasMax = true;
			}

			_resultParam.GachaResults.Add(new ULScoutResult.GachaResult{
				SeqFromZero = i,
				MstUnitEntity = mstUnitEntity,
				UsrUnit = usrUnit,
				GotNow = gotNow,
				UnitLBWasMax = lbWasMax,
				RollbackType = usrUnitChangeKind
			});
		}

		this.saveData.ScoutTicket -= LayerParam.MstScoutEntity.Ticket;

		// ノエルミルク判定
		bool gotNoelMilk = false;
		// Counts down toward a LevResetPt reward. When it reaches 0 (for example from 1), one
		// point is granted and the counter restarts at 3.
		this.saveData.LevResetPtGetRemain -=1;
		if(this.saveData.LevResetPtGetRemain <= 0)
		{
			this.saveData.LevResetPt += 1;
			this.saveData.LevResetPtGetRemain = 3;
			gotNoelMilk = true;
		}
		_resultParam.GotNoelMilk = gotNoelMilk;

		// スカウト回数カウントアップ
		Unit.ScoutModel.CountUpSelectableTicketCount(LayerParam.MstScoutEntity);

		// The save is awaited before the home views refresh and the movie starts, so both see the
		// updated data.
		await SaveDataManager.Instance.SaveUsrData();

		HomeSceneManager.Instance.UpdateCoinAndTicketView().Forget();
		HomeSceneManager.Instance.UpdateNewTrophyNoticeIcon(saveData).Forget();

		// ガチャムービー再生
		HomeSceneManager.PlayGachaMovie(_resultParam).Forget();

		return UniRx.Unit.Default;
	}

	/// <summary>
	/// スカウトの結果を再帰的に抽選する
	/// loopSeqが1以上の時は既出のユニットと重複しなくなるまで再抽選する
	/// </summary>
	private MstUnitEntity LotteryRecursive(int loopSeq, List<ULScoutResult.GachaResult> resultList)
	{
		// The second argument is true only for the first draw.
		MstUnitEntity hitUnit = Unit.ScoutModel.Lottery(LayerParam.MstScoutEntity, loopSeq == 0);

		if (loopSeq >= 1 && resultList.Any(data=>data.MstUnitEntity.Id == hitUnit.Id))
		{
			// 2回連続で同じ人が出ないようにする
			hitUnit = LotteryRecursive(loopSeq, resultList);
		}
		return hitUnit;
	}
}
