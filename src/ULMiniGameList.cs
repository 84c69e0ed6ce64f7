/*
 * Menu layer for choosing a minigame. InitializePostLogic stores the layer manager and layer
 * number, wires the Next button to load whichever game is selected, wires Close, and captures the
 * Next text color. ActivateLogic rebuilds the node table with its one entry, Isoge Mikochi, whose
 * node click selects it. SelectGame moves the highlight, and UpdateNextButton enables Next only
 * for that game. GoNext loads the selected scene with a simple loading screen.
 */
#pragma warning disable 1998 //async not awaited
#pragma warning disable 0168 //catch variable declared but not used

using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using TMPro;
using Cysharp.Threading.Tasks;
using Spine.Unity;
using UniRx;
using Veldarex.Ixveto.Utility;
using Sirenix.OdinInspector;
using Sirenix.Serialization;

using Scenes = Veldarex.Ixveto.Utility.Scenes;
using UiLayerParameter = Veldarex.Ixveto.Utility.UiLayerParameter;
using UiManager = Veldarex.Ixveto.Utility.UiLayerManager;
using Name = Veldarex.Ixveto.Utility.Scenes.Name;
using UiMiniGameNodeParams = UiMiniGameNode.Params;

using static Veldarex.Ixveto.Utility.Scenes;

/// <summary>
/// ミニゲーム選択レイヤー
/// </summary>
public class ULMiniGameList : UiLayerWithSlide
{

	[SerializeField]
	private UiMiniGameNode RunMikotiNode;
	[SerializeField]
	private Sprite EnabledButtonImage;
	[SerializeField]
	private Sprite DisabledButtonImage;
	[SerializeField]
	private Button NextButtonBtn;
	[SerializeField]
	private TextMeshProUGUI NextButtonText;
	[SerializeField]
	private Button CloseButton;

	private UiManager UiLayerManager;
	public int LayerNum{ get; private set; }

	private MasterDataManager MasterDataManager;
	private UsrSaveData saveData;

	private Color _textColor;

	private Dictionary<Name, UiMiniGameNode> NodeList = new Dictionary<Name, UiMiniGameNode>();
    private Name SelectedGameName = Name.None;

	public override async UniTask<Unit> InitializePostLogic( UiManager uiLayerManager, int layerNum, UiLayerParameter layerParam )
	{
		this.UiLayerManager = uiLayerManager;
		this.LayerNum = layerNum;

		MasterDataManager = SingletonMonoBehaviour<MasterDataManager>.Instance;

		saveData = SingletonMonoBehaviour<SaveDataManager>.Instance.GetUsrSaveData();

		NextButtonBtn.onClick.AddListener ( 
			()=>{
				// The lambda reads SelectedGameName at click time, not at wiring time.
				GoNext(SelectedGameName);
			} 
		);

		CloseButton.onClick.AddListener( CloseLayer );

		_textColor = NextButtonText.color;

		return Unit.Default;
	}

    public override async UniTask<Unit> ActivateLogic()
    {
		// Recreated before filling so the Add below never meets an existing key; SelectedGameName
		// is kept across activations.
		NodeList = new Dictionary<Name, UiMiniGameNode>();

		//■■■ 各ゲームのノード表示
		//いそげ迷子
		var isogeMikochiName = Name.IsogeMikochi;
		var isogeMikochiParam = new UiMiniGameNodeParams()
		{
			MiniGameSceneName = isogeMikochiName
		};
		await RunMikotiNode.Initialize(isogeMikochiParam);
		// Runtime listeners are cleared first so repeated activations leave one handler each on
		// the node and Close buttons.
		RunMikotiNode.Button.onClick.RemoveAllListeners();
		RunMikotiNode.Button.onClick.AddListener(()=>{SelectGame(isogeMikochiName).Forget();} );
		CloseButton.onClick.RemoveAllListeners();
		CloseButton.onClick.AddListener( CloseLayer );

		NodeList.Add(isogeMikochiName, RunMikotiNode);

		UpdateNextButton();

        return Unit.Default;
    }

	private async UniTask<Unit> SelectGame(Name miniGameName, bool withSE = true)
	{
		if ( withSE )
		{
			SingletonMonoBehaviour<SEManager>.Instance.Play( SEManager.RegularSE.Tap, 1.0f );
		}

		// The previous node is unhighlighted only if it is a known entry; Name.None or unknown
		// names skip the lookup.
		if (SelectedGameName != Name.None && NodeList.ContainsKey(SelectedGameName) )
		{
			NodeList[SelectedGameName].UpdateSelected(false).Forget();
		}

		if (miniGameName != Name.None && NodeList.ContainsKey(miniGameName) )
		{
			NodeList[miniGameName].UpdateSelected(true).Forget();
		}
		// Stored even when the name has no node, which then leaves Next disabled.
		SelectedGameName = miniGameName;

		UpdateNextButton();

		return Unit.Default;
	}

	private void UpdateNextButton()
	{
		if (SelectedGameName == Name.IsogeMikochi)
		{
			NextButtonBtn.enabled = true;
			NextButtonBtn.image.sprite = EnabledButtonImage;
			// _textColor is captured in InitializePostLogic; before then it is the default
			// transparent color.
			NextButtonText.color = _textColor;
		}
		else
		{
			// Disabling the Button component stops it handling clicks, and the text keeps its
			// captured color at half alpha.
			NextButtonBtn.enabled = false;
			NextButtonBtn.image.sprite = DisabledButtonImage;
			var disabledTextColor = _textColor;
			disabledTextColor.a = 0.5f;
			NextButtonText.color = disabledTextColor;
		}
	}

	private void GoNext(Name sceneName)
	{
		SingletonMonoBehaviour<SEManager>.Instance.Play( SEManager.RegularSE.Tap, 1.0f );
		
		SingletonMonoBehaviour<SceneLoadManager>.Instance.LoadScene( sceneName, null, false, SceneLoadManager.LoadingScreenName.Simple, FadeManager.FadePattern.Normal, FadeManager.FadePattern.Left ).Forget();
	}

	private void CloseLayer()
	{
        UiLayerManager.CloseLayer( 1, true ).Forget();
	}

}
