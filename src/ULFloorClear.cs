/*
 * Shows the floor-clear reward layer. InitializePostLogic reads the Param, shows bonus coins and
 * tickets, and for unit and support-card rewards picks a NEW!/MAX/+1 label and loads icons. When
 * there is no reward, the slot is dimmed and hidden instead. Close uses the manager and parameter
 * stored during initialisation, closes the layer and hands control back to the stage-clear layer.
 */
using Veldarex.Ixveto.Utility;
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using TMPro;
using GameModels.Unit;
using Cysharp.Threading.Tasks;
using DG.Tweening;

public class ULFloorClear : UiLayerWithSlide
{
    [SerializeField]
    private Button OkButton;
    [SerializeField]
    private TextMeshProUGUI BonusCoin;
    [SerializeField]
    private TextMeshProUGUI BonusTicket;
    [SerializeField]
    private Image UnitBox;
    [SerializeField]
    private Image UnitIcon;
    [SerializeField]
    private Image InstrumentIcon;
    [SerializeField]
    private TextMeshProUGUI UnitGainTypeText;
    [SerializeField]
    private Image SupportCardBox;
    [SerializeField]
    private Image SupportCardIcon;
    [SerializeField]
    private TextMeshProUGUI SuppGainTypeText;

    [SerializeField]
    private AudioClass FloorClearSE;

    /// <summary>
    /// Layer index, set during InitializePostLogic.
    /// </summary>
    public int LayerNum{ get; private set; }
    private Param LayerParam;
    private UiLayerManager UiLayerManager;
    private MasterDataManager MasterDataManager;
    private UsrSaveData saveData;

    /// <summary>
    /// Label animations are rebuilt on each call, and the previous one is rewound and killed first.
    /// </summary>
    private Sequence sequenceUnit;
    private Sequence sequenceSupp;


    /// <summary>
    /// Reward data passed in by the caller. Each "GotNow" flag outranks its "WasMax" flag.
    /// </summary>
    public class Param : UiLayerParameter
    {
        public MstFloorEntity MstFloorEntity;
        public bool UnitGotNow;
        public bool UnitLBWasMax;
        public bool SupportCardGotNow;
        public bool SuppLBWasMax;
        public ULStageClear UlStageClear;
    }

    public override async UniTask<Unit> InitializePostLogic(UiLayerManager uiLayerManager, int layerNum, UiLayerParameter layerParam)
    {
        // Throws if the caller passed any other UiLayerParameter type.
        this.LayerParam = (Param)layerParam;
        this.UiLayerManager = uiLayerManager;
        this.LayerNum = layerNum;
        this.MasterDataManager = MasterDataManager.Instance;
        saveData = SaveDataManager.Instance.GetUsrSaveData();

        OkButton.onClick.AddListener(Close);
        OkButton.enabled = true;

        // The floor-clear sound is optional; it is skipped if either the entry or its clip is
        // unset.
        if (FloorClearSE != null && FloorClearSE.AudioClip != null) SEManager.Instance.Play(FloorClearSE.AudioClip, FloorClearSE.Volume);

        BonusCoin.text = LayerParam.MstFloorEntity.BonusCoin.ToString();
        BonusTicket.text = LayerParam.MstFloorEntity.BonusTicket.ToString();
        
        // An id above zero means the floor awards a unit; zero or less dims the slot.
        if (LayerParam.MstFloorEntity.BonusMstUnitId > 0)
        {
            // Priority is NEW!, then MAX, then +1. For example, UnitGotNow false with UnitLBWasMax
            // true shows "MAX" without the jump animation.
            if (LayerParam.UnitGotNow)
            {
                UnitGainTypeText.text = "NEW!";
                UnitGainTypeTextAnim();
            }

            else if (LayerParam.UnitLBWasMax)
            {
                UnitGainTypeText.text = "MAX";
            }

            else
            {
                UnitGainTypeText.text = "+1";
                UnitGainTypeTextAnim();
            }

            // Not awaited. This method has no await, so the face sprite is set before the next
            // line runs.
            LoadAndInstantiateFaceIcon().Forget();

            MstUnitEntity mstUnitEntity = MasterDataManager.Instance.MstUnit.GetEntityFromId(LayerParam.MstFloorEntity.BonusMstUnitId);
            // Not awaited, and this load is asynchronous, so the instrument icon appears after
            // InitializePostLogic has returned.
            LoadAndInstantiateInstrumentIcon(mstUnitEntity.InstrumentType).Forget();
        }
        else
        {
            // Half alpha marks the slot as empty.
            UnitBox.color = new Color(1, 1, 1, 0.5f);
            UnitIcon.gameObject.SetActive(false);
            InstrumentIcon.gameObject.SetActive(false);
            UnitGainTypeText.gameObject.SetActive(false);
        }

        // The support card follows the same pattern as the unit.
        if (LayerParam.MstFloorEntity.BonusMstSuppCardId > 0)
        {
            LoadAndInstantiateSuppCardIcon(LayerParam.MstFloorEntity.BonusMstSuppCardId).Forget();

            if (LayerParam.SupportCardGotNow)
            {
                SuppGainTypeText.text = "NEW!";
                SuppGainTypeTextAnim();
            }

            else if (LayerParam.SuppLBWasMax)
            {
                SuppGainTypeText.text = "MAX";
            }

            else
            {
                SuppGainTypeText.text = "+1";
                SuppGainTypeTextAnim();
            }
        }
        else
        {
            SupportCardIcon.gameObject.SetActive(false);
            SuppGainTypeText.gameObject.SetActive(false);
            SupportCardBox.color = new Color(1, 1, 1, 0.5f);
        }

        return Unit.Default;
    }

    /// <summary>
    /// Nothing extra is needed on activation.
    /// </summary>
    public override async UniTask<Unit> ActivateLogic()
    {
        return Unit.Default;
    }

    /// <summary>
    /// Loads synchronously from Resources. SetNativeSize resizes the image to the sprite's pixel
    /// size. If the sprite is missing, an error is logged and the icon keeps its prefab state.
    /// </summary>
    private async UniTask<Unit> LoadAndInstantiateFaceIcon()
    {
        Sprite loadingImage = Resources.Load<Sprite>(Const.RESOURCE_UI_UNITICON_DIR + "UnitIcon_" + LayerParam.MstFloorEntity.BonusMstUnitId.ToString());
        if (loadingImage != null)
        {
            this.UnitIcon.sprite = loadingImage;
            this.UnitIcon.SetNativeSize();
            this.UnitIcon.enabled = true;
        }
        else
        {
            Debug.LogError("UnitIcon not found. MstUnitId:" + LayerParam.MstFloorEntity.BonusMstUnitId.ToString());
        }
        return Unit.Default;
    }

    private async UniTask<Unit> LoadAndInstantiateSuppCardIcon(int suppCardId)
    {
        Sprite loadingImage = Resources.Load<Sprite>(Const.RESOURCE_SUPPORT_ICON_DIR + "SupportIcon_" + suppCardId.ToString());
        if (loadingImage != null)
        {
            this.SupportCardIcon.sprite = loadingImage;
            this.SupportCardIcon.SetNativeSize();
            this.SupportCardIcon.enabled = true;
        }
        else
        {
            Debug.LogError("SupportIcon not found. MstSuppId:" + suppCardId.ToString());
        }
        return Unit.Default;
    }

    /// <summary>
    /// Uses Resources.LoadAsync, so it resumes on a later frame.
    /// </summary>
    private async UniTask<Unit> LoadAndInstantiateInstrumentIcon(Enums.InstrumentType instrumentType)
    {
        Sprite loadingImage = (Sprite) await Resources.LoadAsync<Sprite>(Const.RESOURCE_INSTRUMENT_ICON_DIR + instrumentType.ToString());
        if (loadingImage != null)
        {
            this.InstrumentIcon.sprite = loadingImage;
            this.InstrumentIcon.SetNativeSize();
            this.InstrumentIcon.enabled = true;
        }
        else
        {
            Debug.LogError("InstrumentIcon not found. MstSuppId:" + LayerParam.MstFloorEntity.BonusMstSuppCardId.ToString());
        }
        return Unit.Default;
    }

    /// <summary>
    /// A single 25-unit jump over 0.8s runs together with a scale up to 1.4 and back to 1, each
    /// half taking 0.4s, so both finish at 0.8s.
    /// </summary>
    private void UnitGainTypeTextAnim()
    {
        sequenceUnit.Goto(0, true);
        sequenceUnit.Kill();

        sequenceUnit = DOTween.Sequence().
        Append(UnitGainTypeText.rectTransform.DOLocalJump(UnitGainTypeText.rectTransform.localPosition, 25, 1, 0.8f)).
        Join(DOTween.Sequence().Append(UnitGainTypeText.rectTransform.DOScale(1.4f, 0.4f)).
        Append(UnitGainTypeText.rectTransform.DOScale(1f, 0.4f)));
    }

    /// <summary>
    /// Same animation as UnitGainTypeTextAnim, applied to the support card label.
    /// </summary>
    private void SuppGainTypeTextAnim()
    {
        sequenceSupp.Goto(0, true);
        sequenceSupp.Kill();

        sequenceSupp = DOTween.Sequence().
        Append(SuppGainTypeText.rectTransform.DOLocalJump(SuppGainTypeText.rectTransform.localPosition, 25, 1, 0.8f)).
        Join(DOTween.Sequence().Append(SuppGainTypeText.rectTransform.DOScale(1.4f, 0.4f)).
        Append(SuppGainTypeText.rectTransform.DOScale(1f, 0.4f)));
    }

    /// <summary>
    /// Plays the tap sound, starts closing the layer without waiting, then dequeues the next
    /// stage-clear event.
    /// </summary>
    private void Close()
    {
        SEManager.Instance.Play(SEManager.RegularSE.Tap);

        UiLayerManager.CloseLayer().Forget();
        LayerParam.UlStageClear.DequeueEvent();
    }
}
