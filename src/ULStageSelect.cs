/*
 * Lists the challengeable stages of one floor (Param.FloorId) and previews the selected one.
 * InitializePostLogic caches the managers and save data, computes the low-rank flag, hides the
 * preview and wires the buttons. Every activation rebuilds the stage nodes into StageNodeList,
 * keyed by stage id, and reselects the last stage without sound. SelectStage keeps the selection,
 * the node colours, the preview and the Next button in step. GoToBattle either loads a special
 * scene for reserved stage ids or checks the tutorial party rule and then starts the battle.
 */
using System.Collections.Generic;
using System.Linq;
using Cysharp.Threading.Tasks;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DG.Tweening;
using Sirenix.Serialization;
using Veldarex.Ixveto.Utility;

using static Enums;

public class ULStageSelect : UiLayerWithSlide
{
	[SerializeField]
	private UiNodeList					UiFloorListComponent = null;

	[SerializeField]
	private ScrollRect					StageListRect = null;

	[SerializeField]
	private Sprite						EnabledButtonImage = null;
	[SerializeField]
	private Sprite						DisabledButtonImage = null;
	[SerializeField]
	private Button						NextButtonBtn = null;
	[SerializeField]
	private Image						NextButtonImage = null;
	[SerializeField]
	private TextMeshProUGUI				NextButtonLabel = null;
	[SerializeField]
	private Button						CloseButton = null;

	[SerializeField]
	private GameObject					PrevBox = null;
	[SerializeField]
	private GameObject					PrevBG = null;
	[SerializeField]
	private GameObject					PrevBG_withTutorial = null;
	[SerializeField]
	private TextMeshProUGUI				PrevName = null;
	[SerializeField]
	private TextMeshProUGUI				PrevBonusTicket = null;
	[SerializeField]
	private TextMeshProUGUI				PrevBonusCoin = null;
	[SerializeField]
	private TextMeshProUGUI				PrevCleared;
	[SerializeField]
	private Image						PrevTrophyIcon;
	[SerializeField]
	private GameObject					TutorialBlock = null;
	[SerializeField]
	private GameObject					TutorialPlayedObj = null;
	[SerializeField]
	private Toggle						WithTutorialToggle = null;

	[SerializeField]
	private GameObject					ULTutorial3CondNoticePrefab = null;

	[SerializeField]
	private GameObject					LowRankAlertBox = null;


	public int							LayerNum { get; private set; }


	/// <summary>
	/// Zero means nothing is selected. The value survives deactivation, so the next activation can
	/// restore the selection.
	/// </summary>
	private int							SelectedId = 0;
	private Param						LayerParam = null;

	/// <summary>
	/// Holds the nodes built during the current activation, keyed by MstStageEntity.Id.
	/// </summary>
	private Dictionary<int, UiStageNode>	StageNodeList = new Dictionary<int, UiStageNode>();

	private UiLayerManager				UiLayerManager;
	private MasterDataManager			MasterDataManager;
	private UsrSaveData					saveData;
	/// <summary>
	/// Computed once from the floor at setup and only used to show or hide LowRankAlertBox in the
	/// preview.
	/// </summary>
	private bool						_isLowRankStory = false;
	
	public override async UniTask<Unit> InitializePostLogic( UiLayerManager uiLayerManager, int layerNum, UiLayerParameter layerParam )
	{
		LayerParam = (Param) layerParam;
		UiLayerManager = uiLayerManager;
		LayerNum = layerNum;

		MasterDataManager = MasterDataManager.Instance;

		saveData = SaveDataManager.Instance.GetUsrSaveData();

		_isLowRankStory = StageModel.IsLowRankStory( saveData, LayerParam.FloorId );

		HidePreview();

		NextButtonBtn.onClick.AddListener( () =>{
			GoToBattle();
		} );
		CloseButton.onClick.AddListener( () =>{
			CloseLayer();
		} );

		return Unit.Default;
	}



	// 元初期化処理
	public override async UniTask<Unit> ActivateLogic()
	{
		// A new dictionary is needed because nodes are built again on every activation, and
		// Dictionary.Add would throw on a stage id left over from the last build.
		StageNodeList = new Dictionary<int, UiStageNode>();

		UiFloorListComponent.Initialize();

		// ボタンを操作可能にしておく
		CloseButton.enabled = true;

		// 引数に更新する
		var floorEntity = MasterDataManager.MstFloor.GetEntityFromId( LayerParam.FloorId );

		List<MstStageEntity> StageList = StageModel.GetChallengeableStageList( saveData, floorEntity );

		foreach( var stage in StageList )
		{
			// A stage counts as cleared if its id appears in UsrStageFirstCleared. It has its
			// trophy if any status entry for that stage has TrophyGot set.
			var IsCleared = saveData.UsrStages.UsrStageFirstCleared.Count( data =>{
				return ( data == stage.Id);
			} ) > 0;
			var TrophyGot = saveData.UsrStages.UsrStageStatusList.Count( status =>{
				return ( status.MstStageId == stage.Id && status.TrophyGot );
			} ) > 0;

			var node = (UiStageNode) UiFloorListComponent.AddAndGetNode();
			await node.Initialize(
				new UiStageNode.Params(){
					  MstStageEntity	= stage
					, MstStageId		= stage.Id
					, IsCleared			= IsCleared
					, TrophyGot			= TrophyGot
				}
			);

			// Clearing listeners first leaves the button with just this one selection handler.
			node.Button.onClick.RemoveAllListeners();
			// Each iteration of the foreach gets its own stage variable, so each button selects
			// its own stage id.
			node.Button.onClick.AddListener( ()=>{ SelectStage( stage.Id ).Forget(); } );

			StageNodeList.Add( stage.Id, node );
		}

		// A value of 0 scrolls the list to its bottom.
		StageListRect.verticalNormalizedPosition = 0;

		// SelectedId is zeroed before the call, so SelectStage treats the earlier id as a new pick
		// instead of a repeat tap that would deselect it. For example, with stage 5 selected
		// before deactivation, node 5 is highlighted again and its preview is shown.
		var preStageId = SelectedId;
		SelectedId = 0;

		SelectStage( preStageId, false ).Forget();

		return Unit.Default;
	}

	public override async UniTask<Unit> DeactivateLogic()
	{
		// ボタンは操作不可にしておく
		NextButtonBtn.enabled = false;
		// Next stays disabled until UpdateNextButton runs after a selection.
		CloseButton.enabled = false;

		return Unit.Default;
	}

	/// <summary>
	/// Tapping a different node clears the old highlight, highlights the new node, stores its id
	/// and shows its preview. Tapping the selected node again deselects it and hides the preview.
	/// Either way, the Next button is refreshed. For example, with 3 selected, tapping 5 gives
	/// SelectedId 5, and tapping 5 again resets it to 0 and disables Next.
	/// </summary>
	private async UniTask<Unit> SelectStage( int nodeId, bool withSE = true )
	{
		if( withSE )
		{
			SEManager.Instance.Play( SEManager.RegularSE.Tap );
		}

		if( SelectedId != nodeId )
		{
			// すでに別のnodeを選択していた場合
			if( (SelectedId > 0) && StageNodeList.ContainsKey(SelectedId) )
			{
				// 別の選択済みのnodeの色を元に戻す
				StageNodeList[SelectedId].UpdateSelectedColor( false ).Forget();
			}
			// 選択したnodeの色を変更
			if( (nodeId > 0) && StageNodeList.ContainsKey(nodeId) )
			{
				StageNodeList[nodeId].UpdateSelectedColor( true ).Forget();
			}

			// 選択したnodeを反映
			SelectedId = nodeId;

			// A preview is shown only for nodes that carry a positive stage id.
			if( StageNodeList[ nodeId ].NodeInfo.MstStageId > 0 )
			{
				DisplayPreview( StageNodeList[nodeId].NodeInfo ).Forget();
			}

		}
		else
		{
			// 選択解除
			if( SelectedId > 0 )
			{
				ClearFloorSelected();
				HidePreview();
			}
		}

		UpdateNextButton();

		return Unit.Default;
	}


	// 選択状態を解除する
	private void ClearFloorSelected()
	{
		// Removes the highlight from the current node, if there is one, and resets SelectedId to
		// 0.
		if( SelectedId > 0 )
		{
			// すでにnodeを選択していた場合
			StageNodeList[SelectedId].UpdateSelectedColor( false ).Forget();
		}

		// 行き先を未選択にしておく
		SelectedId = 0;
	}

	/// <summary>
	/// The Next button's state follows SelectedId alone. When enabled it uses the enabled sprite
	/// and a full-alpha label; when disabled it uses the disabled sprite and a half-alpha label.
	/// </summary>
	private void UpdateNextButton()
	{
		// "Next"ボタンの状態変更
		if( SelectedId > 0 )
		{
			NextButtonBtn.enabled = true;

			NextButtonImage.sprite = EnabledButtonImage;
			NextButtonLabel.color = new Color(
				NextButtonLabel.color.r
				, NextButtonLabel.color.g
				, NextButtonLabel.color.b
				, 1.0f
			);
		}
		else
		{
			NextButtonBtn.enabled = false;

			NextButtonImage.sprite = DisabledButtonImage;
			NextButtonLabel.color = new Color(
				NextButtonLabel.color.r
				, NextButtonLabel.color.g
				, NextButtonLabel.color.b
				, 0.5f
			);
		}

	}


	private async UniTask<Unit> GoNext( int floorId )
	{
		return Unit.Default;
	}

	private async UniTask<Unit> DisplayPreview( UiStageNode.Params uiStageNodeInfo )
	{
		HidePreview();

		// This reads SelectedId, so SelectStage must store the new id before calling this method,
		// and it does.
		var battleTutorial = TutorialModel.GetBattleTutorialEnum( SelectedId );
		var played = saveData.IsTutorialPlayed( battleTutorial );
		// The tutorial toggle starts on only for a stage that has a tutorial not yet played.
		var defaultTutorialToggle = ( battleTutorial != Tutorial.None )
									? !played
									: false;

		PrevName           .text = uiStageNodeInfo.MstStageEntity.StageName;
		PrevBonusCoin      .text = uiStageNodeInfo.MstStageEntity.DropCoin.ToString();
		PrevBonusTicket    .text = uiStageNodeInfo.MstStageEntity.FirstBonusTicket.ToString();

		PrevCleared.gameObject.SetActive( uiStageNodeInfo.IsCleared );
		PrevTrophyIcon.gameObject.SetActive( uiStageNodeInfo.TrophyGot );

		WithTutorialToggle.SetIsOnWithoutNotify( defaultTutorialToggle );
		// The toggle can be changed only for a stage whose tutorial was already played. An
		// unplayed tutorial stays forced on and greyed out; for example, played false gives isOn
		// true, enabled false and the 0.85 grey.
		WithTutorialToggle.enabled = ( battleTutorial != Tutorial.None ) && played;
		WithTutorialToggle.targetGraphic.color = WithTutorialToggle.enabled
												? Color.white
												: new Color( 0.85f, 0.85f, 0.85f );

		TutorialPlayedObj.SetActive( played );

		TutorialBlock.SetActive( ( battleTutorial != Tutorial.None ) );

		PrevBG.SetActive( ( battleTutorial == Tutorial.None ) );
		PrevBG_withTutorial.SetActive( ( battleTutorial != Tutorial.None ) );
		
		// This alert object is optional, so the flag is applied only when it is assigned.
		if( (LowRankAlertBox != null) )
		{
			LowRankAlertBox.SetActive( _isLowRankStory );
		}

		PrevBox.SetActive( true );

		return Unit.Default;
	}

	/// <summary>
	/// Returns the preview to its empty, no-tutorial state: texts cleared, toggle off but enabled,
	/// and the plain background shown.
	/// </summary>
	private void HidePreview()
	{
		PrevName           .text = "";
		PrevBonusCoin      .text = "";
		PrevBonusTicket    .text = "";

		PrevCleared.gameObject.SetActive( false );
		PrevTrophyIcon.gameObject.SetActive( false );

		WithTutorialToggle.SetIsOnWithoutNotify( false );
		WithTutorialToggle.enabled = true;

		TutorialPlayedObj.SetActive( false );
		TutorialBlock.SetActive( false );

		PrevBG.SetActive( true );
		PrevBG_withTutorial.SetActive( false );

		PrevBox.SetActive( false );
	}


	private void GoToBattle()
	{
		// Does nothing when nothing is selected or when the id is missing from the current node
		// list.
		if( ( SelectedId == 0 ) || ( StageNodeList.ContainsKey(SelectedId) == false ) )
		{
			return;
		}

		// Reserved stage ids load their own scene instead of a battle, and they skip the tutorial
		// check.
		if( SelectedId == Const.STAGE_ID_OPENING )
		{
			GoToOpening();
			return;
		}
		if( SelectedId == Const.STAGE_ID_ENDROLL )
		{
			GoToEndroll();
			return;
		}
		if( SelectedId == Const.STAGE_ID_DEV_MESSAGE )
		{
			GoToDevelopperMesseage();
			return;
		}

		// チュートリアルを選択していた場合は編成条件をチェック
		if( WithTutorialToggle.isOn )
		{
			// For the BattleSynphony tutorial, the current party must contain all three units. Any
			// exception here opens the notice layer and stops the launch. That includes the one
			// thrown for a missing member, and also a null unit or party from FirstOrDefault being
			// dereferenced. Other tutorial kinds pass without a check.
			try
			{
				var tutorialkind = TutorialModel.GetBattleTutorialEnum( SelectedId );
				var pekomon		= saveData.UsrUnitList.FirstOrDefault( data => data.MstUnitId == Const.PEKOMON_MST_ID );
				var daninsan	= saveData.UsrUnitList.FirstOrDefault( data => data.MstUnitId == Const.DANINSAN_MST_ID );
				var elfriend	= saveData.UsrUnitList.FirstOrDefault( data => data.MstUnitId == Const.ELFRIEND_MST_ID );
				var party		= saveData.UsrBattlePartyList.FirstOrDefault( data => data.UsrPartySeq == saveData.CurrentPartySeq );
				bool battleSynphony = party.PartyUnitIdList.Contains( pekomon.UsrUnitId );
				bool battleFreerun  = party.PartyUnitIdList.Contains( daninsan.UsrUnitId );
				bool battleRelay    = party.PartyUnitIdList.Contains( elfriend.UsrUnitId );
				switch( tutorialkind ) {
					case Tutorial.BattleSynphony:
					if( (!battleSynphony) || (!battleFreerun) || (!battleRelay) )
					{
						throw new System.Exception();
					}
					break;
				}
			}
			catch( System.Exception e )
			{
				// The notice is added with clearLayer true and no parameter.
				SingletonMonoBehaviour<UiLayerManager>.Instance.AddLayer( ULTutorial3CondNoticePrefab, null, fade : false, clearLayer : true, backEnable : true, interactive : true ).Forget();
				SEManager.Instance.Play( SEManager.RegularSE.Notice );
				return;
			}
		}
		
		SEManager.Instance.Play( SEManager.RegularSE.Tap );

		// The tutorial flag is taken from the toggle as it is when the button is pressed.
		SingletonMonoBehaviour<HomeSceneManager>.Instance.GoToBattle( LayerParam.FloorId, SelectedId, WithTutorialToggle.isOn ).Forget();
	}

	private void GoToOpening()
	{
		SEManager.Instance.Play( SEManager.RegularSE.Tap );

		SceneLoadManager.Instance.LoadScene( Scenes.Name.Opening ).Forget();
	}
	private void GoToEndroll()
	{
		SEManager.Instance.Play( SEManager.RegularSE.Tap );

		SceneLoadManager.Instance.LoadScene( Scenes.Name.Staffroll ).Forget();
	}
	private void GoToDevelopperMesseage()
	{
		SEManager.Instance.Play( SEManager.RegularSE.Tap );

		SceneLoadManager.Instance.LoadScene( Scenes.Name.FromVeldarex ).Forget();
	}

	private void CloseLayer()
	{
		UiLayerManager.CloseLayer( backEnable : true ).Forget();
	}




	/// <summary>
	/// Identifies the floor whose stages this layer lists.
	/// </summary>
	public class Param : UiLayerParameter
	{
		public int		FloorId;
	}

}
