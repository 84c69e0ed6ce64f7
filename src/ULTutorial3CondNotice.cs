/*
 * A notice layer whose only behaviour is closing. Setup stores the layer manager and number and
 * hooks the close button, and ActivateLogic does nothing.
 */
using Cysharp.Threading.Tasks;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DG.Tweening;
using Veldarex.Ixveto.Utility;

using static Enums;

public class ULTutorial3CondNotice : UiLayerWithSlide
{
	[SerializeField]
	private Button						CloseButton;

	private bool						Instantiated;
	private UiLayerManager				UiLayerManager;
	private SaveDataManager				SaveDataManager;
	private UsrSaveData					savedata;


	public int							LayerNum { get; private set; }
	
	public override async UniTask<Unit> InitializePostLogic( UiLayerManager uiLayerManager, int layerNum, UiLayerParameter layerParam )
	{
		UiLayerManager = uiLayerManager;
		LayerNum = layerNum;

		// The handler is added at setup, so each press closes this layer through the manager with
		// back enabled.
		CloseButton.onClick.AddListener( CloseLayer );

		return Unit.Default;
	}


	// 元初期化処理
	public override async UniTask<Unit> ActivateLogic()
	{
		return Unit.Default;
	}


	private void CloseLayer()
	{
		UiLayerManager.CloseLayer( backEnable : true ).Forget();
	}

}
