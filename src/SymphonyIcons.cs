/*
 * Builds one buff icon per instrument type into ordered slots and keeps a type-to-icon map that
 * later calls use to tint icons and show levels. Pressing an icon opens a shared description box
 * for that type; pressing it again, or the box's own button, closes it. One field holds the open
 * type, and the refresh methods fill the box from master data plus either live symphony data or a
 * fixed party-edit range.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Cysharp.Threading.Tasks;
using UniRx;
using Veldarex.Ixveto.Utility;
using TMPro;
using Sirenix.OdinInspector;


public class SymphonyIcons : SerializedMonoBehaviour
{
    /// <summary>
    /// Parent transforms for the icons, in display order; there must be at least as many entries as
    /// instrument types passed in, or slot indexing throws.
    /// </summary>
    [SerializeField] List<GameObject> slotObjList;
    [SerializeField] Color textColorNormal;
    [SerializeField] Color textColorHigh;
    [SerializeField] Color textColorMax;


    // 楽器のタイプと[Symph]Buffのアイコンのコンポーネントを紐づける
    [SerializeField] Dictionary<Enums.InstrumentType, SymphonyBuffIcon> _symphBuffIconComponent;

    // 楽器マスタ
    Dictionary<Enums.InstrumentType, MstInstrumentEntity> _mstInstrumentEntities;

    SymphonyManager _symphonyManager;

    private LocalizationManager localize;

    //ギミック説明関連
    [SerializeField] private GameObject descriptionBox;
    [SerializeField] private Button descriptionButton;
    [SerializeField] private TextMeshProUGUI descriptionTitleText;
    [SerializeField] private TextMeshProUGUI descriptionBodyText;
    /// <summary>
    /// None means the description box is closed; any other value is the type whose box is open.
    /// </summary>
    private Enums.InstrumentType enabledDscription = Enums.InstrumentType.None;    // 開いているギミック説明のType

    Color _buttonDisabledColor = new Color(0.7f, 0.7f, 0.7f, 0.7f);
    
    
    /// <summary>
    /// Instantiates icons in the order of _instrumentTypeVariations, one per slot; a missing prefab
    /// key or a duplicate type throws. Box text is not set here; RefreshDescriptionBox fills it.
    /// </summary>
    public async UniTask<Unit> Initialize(SymphonyManager symphonyManager, Dictionary<Enums.InstrumentType, GameObject> instIconPrefabDictionary, List<Enums.InstrumentType> _instrumentTypeVariations, Dictionary<Enums.InstrumentType, MstInstrumentEntity> mstInstrumentEntities)
    {
        _mstInstrumentEntities = mstInstrumentEntities;
        // Replaces any map assigned in the Inspector, so only icons created below are reachable by
        // type.
        _symphBuffIconComponent = new Dictionary<Enums.InstrumentType, SymphonyBuffIcon>();
        _symphonyManager = symphonyManager;
        localize = LocalizationManager.Instance;
        int num = 0;
        DisableDescription(false);    // ギミック説明を初期非表示化

        foreach (var instrumentType in _instrumentTypeVariations)
        {
            var iconPrefab = instIconPrefabDictionary[instrumentType];
            GameObject iconObj = Instantiate(iconPrefab, slotObjList[num].transform);
            // slotObjList[0]がトップ
            
            num++;
            
            SymphonyBuffIcon icon = iconObj.GetComponent<SymphonyBuffIcon>();
            // num was already incremented, so a prefab without the component still occupies its
            // slot and the next type goes to the following slot; this type just gets no map entry.
            if(icon == null)
            {
                Debug.LogError("SymphonyBuffIcon script wasn't attached to Icon Prefab : " + iconObj.name);
                continue;
            }
            
            // 効果アイコンのボタン押下時、ギミック説明表示
            icon.button.onClick.AddListener(() => { EnableDescription(instrumentType); });
            
            _symphBuffIconComponent.Add(instrumentType, icon);
        }


        // 説明ボタン押下時、ギミック説明非表示
        descriptionButton.onClick.AddListener(() => { DisableDescription(true); });

        return Unit.Default;
    }


    /// <summary>
    /// Party-edit variant: clears existing slot children, builds icons with empty level text, and
    /// precomputes a buff range string per type instead of reading a live level.
    /// </summary>
    public async UniTask<Unit> InitializeForPtEdit(Dictionary<Enums.InstrumentType, GameObject> instIconPrefabDictionary, List<Enums.InstrumentType> _instrumentTypeVariations, Dictionary<Enums.InstrumentType, MstInstrumentEntity> mstInstrumentEntities)
    {
        _mstInstrumentEntities = mstInstrumentEntities;
        _symphBuffIconComponent = new Dictionary<Enums.InstrumentType, SymphonyBuffIcon>();
        localize = LocalizationManager.Instance;
        int num = 0;
        DisableDescription(false);    // ギミック説明を初期非表示化

        // Destroy is deferred to the end of the frame, so old children still exist beside the new
        // icons until then.
        foreach(var obj in slotObjList)
        {
            foreach (Transform child in obj.transform)
            {
                Destroy(child.gameObject);
            }
        }

        foreach (var instrumentType in _instrumentTypeVariations)
        {
            var iconPrefab = instIconPrefabDictionary[instrumentType];
            GameObject iconObj = Instantiate(iconPrefab, slotObjList[num].transform);
            // slotObjList[0]がトップ
            
            num++;
            
            SymphonyBuffIcon icon = iconObj.GetComponent<SymphonyBuffIcon>();
            if(icon == null)
            {
                Debug.LogError("SymphonyBuffIcon script wasn't attached to Icon Prefab : " + iconObj.name);
                continue;
            }
            
            // 効果アイコンのボタン押下時、ギミック説明表示
            icon.text.text = "";
            // Range runs from Power × 1 to Power × 8 as whole percentages; Power 0.05 gives "5%"
            // and "40%", joined as "5%～40%".
            var percent60 = Mathf.RoundToInt(100 * _mstInstrumentEntities[instrumentType].Power * 1).ToString() + "%";
            var percent180 = Mathf.RoundToInt(100 * _mstInstrumentEntities[instrumentType].Power * 8).ToString() + "%";
            var percentRange = percent60 + "～" + percent180;
            icon.button.onClick.AddListener(() => { EnableDescription(instrumentType); });
            // Registered after the EnableDescription listener, so it runs second: on a first press
            // the open type is already set and the text fills; on a repeat press the type is back
            // to None and this returns early.
            icon.button.onClick.AddListener(() => { RefreshDescriptionBoxForPtEdit(percentRange); }); //ギミック説明のテキスト更新)
            
            _symphBuffIconComponent.Add(instrumentType, icon);
        }


        // 説明ボタン押下時、ギミック説明非表示
        descriptionButton.onClick.RemoveAllListeners();
        // RemoveAllListeners just before keeps repeated calls from stacking close handlers on the
        // button.
        descriptionButton.onClick.AddListener(() => { DisableDescription(true); });

        return Unit.Default;
    }
    
    
    /// <summary>
    /// 楽器効果アイコンのボタンのアクティブ・非アクティブの切り替え
    /// </summary>
    /// <param name="instType">ボタンのEnums.InstrumentTypeを指定</param>
    /// <param name="level">楽器のレベル</param>
    public void RefreshButtons(Enums.InstrumentType instType, int level)
    {
        // レベルが0、奏者を払えず効果を発動できない楽器効果アイコンのもの
        if (level == 0) 
        {
            _symphBuffIconComponent[instType].button.image.color = _buttonDisabledColor;
            _symphBuffIconComponent[instType].text.text = "";
            _symphBuffIconComponent[instType].text.color = textColorNormal;
        } else {
            // 奏者を払えて効果が発動している楽器のアイコン
            _symphBuffIconComponent[instType].button.image.color = Color.white;
            _symphBuffIconComponent[instType].text.text = "Lv." + level.ToString();
            _symphBuffIconComponent[instType].text.alpha = 1f;
            
            // Colour bands: 7 and above use the max colour, 5–6 the high colour, 1–4 the normal
            // one; level 6 shows "Lv.6" in the high colour. Negative levels also fall to the
            // normal band.
            if(level >= 7) {
                _symphBuffIconComponent[instType].text.color = textColorMax;
            }
            else if(level >= 5) {
                _symphBuffIconComponent[instType].text.color = textColorHigh;
            }
            else {
                _symphBuffIconComponent[instType].text.color = textColorNormal;
            }
        }
    }



    /// <summary>
    /// ギミック名とギミック説明のボタンを紐づけて表示
    /// </summary>
    public void EnableDescription(Enums.InstrumentType instrumentType)
    {
        // 楽器効果アイコンのボタンを2回押されているとき、
        // 説明ウィンドウを閉じて、ギミック説明表示開いているギミックの状態を初期化する
        if(instrumentType == enabledDscription) {
            // A repeat press on the open type closes the box, with the close sound.
            DisableDescription();
            return;
        }

        enabledDscription = instrumentType;
        // Only shows the box; its text comes from RefreshDescriptionBox or
        // RefreshDescriptionBoxForPtEdit.
        descriptionBox.SetActive(true);
        
        SEManager.Instance.Play(SEManager.RegularSE.Tap);
    }


    /// <summary>
    /// ギミック名とギミック説明のボタンを非表示
    /// </summary>
    public void DisableDescription(bool withSE = true)
    {
        // Resetting to None turns both refresh methods into no-ops until a box is opened again.
        enabledDscription = Enums.InstrumentType.None;
        descriptionBox.SetActive(false);
        descriptionBodyText.text = "";
        descriptionTitleText.text = "";
        
        if(withSE)
            SEManager.Instance.Play(SEManager.RegularSE.Close);
    }

    
    /// <summary>
    /// Fills the box for the open type from live symphony data; level 0 appends the localized
    /// inactive text instead of a percentage.
    /// </summary>
    public void RefreshDescriptionBox()
    {
        if(enabledDscription == Enums.InstrumentType.None) return;
        var level = _symphonyManager.GetSymphonyLevel(enabledDscription);
        descriptionTitleText.text = _mstInstrumentEntities[enabledDscription].Name + localize.Localize("SymphonyAddText") + " Lv." + level.ToString();

        if (level == 0)
        {
            descriptionBodyText.text = _mstInstrumentEntities[enabledDscription].Description + localize.Localize("Inactive");
        }
        else
        {
            // Buff power is a fraction shown as a whole percent: 0.153 becomes 15, printed as
            // "（15%）".
            var percent = Mathf.RoundToInt(100 * _symphonyManager.GetSymphonyBuffPower(enabledDscription));
            descriptionBodyText.text = _mstInstrumentEntities[enabledDscription].Description + "（" + percent.ToString() +  "%）";
        }
    }
    
    /// <summary>
    /// Uses the precomputed range string rather than a level, so the title carries no Lv. suffix.
    /// </summary>
    public void RefreshDescriptionBoxForPtEdit(string strPercent)
    {
        if(enabledDscription == Enums.InstrumentType.None) return;
        
        descriptionTitleText.text = _mstInstrumentEntities[enabledDscription].Name + localize.Localize("SymphonyAddText");
        descriptionBodyText.text = _mstInstrumentEntities[enabledDscription].Description + "（" + strPercent + "）";
    }


    public Vector3 TutorialGetSymphonyIconPos(Enums.InstrumentType instrumentType)
    {
        return _symphBuffIconComponent[instrumentType].gameObject.transform.position;
    }


    /// <summary>
    /// Same text as RefreshDescriptionBox but for a caller-given type and level, so the shown level
    /// need not match the manager's current one; None is ignored.
    /// </summary>
    public void TutorialRefreshDescriptionBox(Enums.InstrumentType instrumentType, int level)
    {
        if(instrumentType == Enums.InstrumentType.None) return;
        descriptionTitleText.text = _mstInstrumentEntities[instrumentType].Name + localize.Localize("SymphonyAddText") + " Lv." + level.ToString();

        if (level == 0)
        {
            descriptionBodyText.text = _mstInstrumentEntities[instrumentType].Description + localize.Localize("Inactive");
        }
        else
        {
            var percent = Mathf.RoundToInt(100 * _symphonyManager.TutorialGetSymphonyBuffPower(instrumentType, level));
            descriptionBodyText.text = _mstInstrumentEntities[instrumentType].Description + "（" + percent.ToString() +  "%）";
        }
    }
}
