/*
 * Shows the outcome of a submitted gift code and grants its reward. Initialization saves the user
 * data, then reads it back. It checks the code against the codes already received. It shows the
 * already-used text, or the invalid text, or it grants one scout ticket for the single hard-coded
 * code. A successful grant records the code, saves again and refreshes the home screen's coin,
 * ticket and trophy views. The close button closes this layer.
 */
using System.Linq;
using Cysharp.Threading.Tasks;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using TMPro;
using Veldarex.Ixveto.Utility;

using static Enums;

public class ULGiftResult : UiLayerWithSlide
{
	[SerializeField]
	private Button						CloseButton;
	[SerializeField]
	private TextMeshProUGUI				ResultText;


	private MstMailEntity				_mstMailEntity;
	private MstUnitEntity				_presentUnitEntity;

	public int							LayerNum { get; private set; }


	private Param						LayerParam;
	private UiLayerManager				UiLayerManager;
	private MasterDataManager			MasterDataManager;
	private SaveDataManager				SaveDataManager;
	private UsrSaveData					saveData;
	
	public override async UniTask<Unit> InitializePostLogic( UiLayerManager uiLayerManager, int layerNum, UiLayerParameter layerParam )
	{
		LayerParam = (Param) layerParam;
		UiLayerManager = uiLayerManager;
		LayerNum = layerNum;

		MasterDataManager = MasterDataManager.Instance;
		SaveDataManager = SaveDataManager.Instance;


		await SaveDataManager.SaveUsrData();
		// The reward below changes this same object in place, and the second SaveUsrData call
		// stores that change.
		saveData = SaveDataManager.GetUsrSaveData();


		CloseButton.onClick.AddListener( () =>{
			CloseLayer();
		} );


		var localize = LocalizationManager.Instance;
		// The code is compared exactly as passed in, and ULInputGiftCode has already removed
		// spaces and line breaks and upper-cased it.
		if( saveData.ReceivedGiftCodes.Contains( LayerParam.InputGiftCode ) )
		{
			ResultText.text = localize.Localize( "GiftCodeAlreadyUsed" );
			return Unit.Default;
		}
		else
		{
			// This invalid text is set first and replaced only on success, so an unmatched code
			// and a failed grant both leave it on screen.
			ResultText.text = localize.Localize( "GiftCodeInvalid" );

			// 特定のギフトコードだった場合のみ、報酬を付与する
			if( LayerParam.InputGiftCode == "HOLOPLUS" )
			{
				// GainTicket(1) passes its num > 0 check, so this path adds one ticket and returns
				// true.
				var checkTicket = GainTicket( 1 );

				if( checkTicket )
				{
					// Once the code is recorded and saved, a later submission of it takes the
					// already-used branch.
					AddToReceived( "HOLOPLUS" );

					await SaveDataManager.SaveUsrData();
					HomeSceneManager.Instance.UpdateCoinAndTicketView().Forget();
					HomeSceneManager.Instance.UpdateNewTrophyNoticeIcon( saveData ).Forget();

					ResultText.text = localize.Localize( "GiftSuccessPrefix" )+ "\n" +localize.Localize( "ScoutTickect" ) + " : 1";
					SEManager.Instance.Play( SEManager.RegularSE.OK );
				}
				else
				{
					// When the grant reports failure, the save data is reloaded instead of saved.
					SaveDataManager.ReloadSaveData();
				}

			}
		}

		return Unit.Default;
	}
	

	/// <summary>
	/// Adds coin to the save data only when it is positive, and returns whether anything was added.
	/// </summary>
	private bool GainCoin( int coin )
	{
		bool ret = false;

		if( coin > 0 )
		{
			ret = true;
			saveData.Coin += coin;
		}

		return ret;
	}

	private bool GainTicket( int num )
	{
		bool ret = false;

		if( num > 0 )
		{
			ret = true;
			saveData.ScoutTicket += num;
		}

		return ret;
	}

	/// <summary>
	/// Looks up the unit by id; a missing unit or an id of zero or less returns false. If the user
	/// doesn't own the unit, an initialized copy with its trophy is added. If the user owns it,
	/// LimitBreak goes up by one until it reaches Const.UNIT_LIMITBREAK_MAX, and the method still
	/// returns true at the cap even though nothing changes.
	/// </summary>
	private bool GainTalent( int mstUnitId )
	{
		bool ret = false;

		_presentUnitEntity = MasterDataManager.MstUnit.GetEntityFromId( mstUnitId );
		if( (mstUnitId > 0) && (_presentUnitEntity != null) )
		{
			ret = true;

			var dat = saveData.UsrUnitList.FirstOrDefault( data =>{
				return ( data.MstUnitId == _presentUnitEntity.Id );
			} );

			if( dat == null )
			{
				// 持っていないだけなら追加する
				saveData.UsrUnitList.Add(
					GameModels.Unit.UnitModel.GetUnitInitialized( _presentUnitEntity.Id, withTrophy:true )
				);
			} else if ( dat.LimitBreak < Const.UNIT_LIMITBREAK_MAX) {
				dat.LimitBreak++;
			}
		}

		return ret;
	}


	private void AddToReceived( string code )
	{
		saveData.ReceivedGiftCodes.Add( code );
	}


	private void CloseLayer()
	{
		UiLayerManager.CloseLayer( backEnable : true ).Forget();
	}


	/// <summary>
	/// Carries the entered code from ULInputGiftCode into this layer.
	/// </summary>
	public class Param : UiLayerParameter
	{
		public string	InputGiftCode;
	}
}
