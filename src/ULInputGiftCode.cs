/*
 * Lets the user type a gift code and hands it to the result layer. Each edit runs
 * OnChangeInputField, which normalizes the text and then enables or dims the OK button. Pressing
 * OK opens ULGiftResult on top of this layer with the current text. The checking, the granting and
 * the saving all happen in that result layer.
 */
using System;
using Cysharp.Threading.Tasks;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DG.Tweening;
using Veldarex.Ixveto.Utility;

using static Enums;

public class ULInputGiftCode : UiLayerWithSlide
{
	[SerializeField]
	private Image				OkButtonImage;
	[SerializeField]
	private TextMeshProUGUI		OkButtonLabel;
	[SerializeField]
	private Sprite				EnabledButtonImage;
	[SerializeField]
	private Sprite				DisabledButtonImage;
	[SerializeField]
	private Button				OkButton;
	[SerializeField]
	private Button				CloseButton;
	[SerializeField]
	private TMP_InputField		InputField;
	[SerializeField]
	private GameObject			ULGiftResultPrefab;

    private bool				Instantiated;

    private UiLayerManager		UiLayerManager;

    private UsrSaveData			saveData;


	public int						LayerNum { get; private set; }
	
	public override async UniTask<Unit> InitializePostLogic( UiLayerManager uiLayerManager, int layerNum, UiLayerParameter layerParam )
	{
		UiLayerManager = uiLayerManager;
		LayerNum = layerNum;


		// This runs once at setup, so the OK button starts dimmed and disabled while the field is
		// empty.
		UpdateEnableChangeButton();

		OkButton.onClick.AddListener( () =>{
			SubmitGiftCode().Forget();
		} );
		CloseButton.onClick.AddListener( CloseLayer );

		return Unit.Default;
	}


	// 元初期化処理
	public override async UniTask<Unit> ActivateLogic()
	{
		return Unit.Default;
	}


	private void UpdateEnableChangeButton()
	{
		// Only a code of exactly 8 characters enables the button. For example, " ab 1234" becomes
		// "AB1234" after normalization, has 6 characters and stays disabled.
		if( (InputField.text != "" ) && (InputField.text.Length == 8) )
		{
			OkButton.enabled = true;

			OkButtonImage.sprite = EnabledButtonImage;
			OkButtonImage.color = new Color(
				OkButtonImage.color.r
				, OkButtonImage.color.g
				, OkButtonImage.color.b
				, 1.0f
			);
			OkButtonLabel.color = new Color(
				OkButtonLabel.color.r
				, OkButtonLabel.color.g
				, OkButtonLabel.color.b
				, 1.0f
			);
		}
		else
		{
			// Turning off the Button component stops clicks, and the 0.5 alpha on the image and
			// label shows the disabled state.
			OkButton.enabled = false;
			OkButtonImage.sprite = DisabledButtonImage;
			OkButtonImage.color = new Color(
				OkButtonImage.color.r
				, OkButtonImage.color.g
				, OkButtonImage.color.b
				, 0.5f
			);
			OkButtonLabel.color = new Color(
				OkButtonLabel.color.r
				, OkButtonLabel.color.g
				, OkButtonLabel.color.b
				, 0.5f
			);
		}
	}

	public void FocusChangeInputField()
	{
		InputField.ActivateInputField();
	}

	public void OnChangeInputField()
	{
		// Removes CR, LF and spaces and upper-cases the rest, so "ab cd\n" becomes "ABCD". The
		// length check then counts only the characters that are kept.
		InputField.text = InputField.text
			.Replace("\r", "")
			.Replace("\n", "")
			.Replace(" ", "")
			.ToUpper();
		UpdateEnableChangeButton();
	}



	private async UniTask<Unit> SubmitGiftCode()
	{
		SEManager.Instance.Play( SEManager.RegularSE.Tap );

		var param = new ULGiftResult.Param(){
			InputGiftCode = InputField.text,
		};

		// The result layer is added without clearing this one, so this layer and its typed text
		// stay underneath. The call isn't awaited.
		UiLayerManager.AddLayer( ULGiftResultPrefab, param, fade : false, clearLayer : false, backEnable : true, interactive : true ).Forget();

		return Unit.Default;
	}

	private void CloseLayer()
	{
		UiLayerManager.CloseLayer( backEnable : true ).Forget();
	}

}
