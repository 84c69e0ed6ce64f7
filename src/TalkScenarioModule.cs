/*
 * Drives the talk box UI: Apply types out a line with a DOTween sequence and sets the speaker name
 * and face icon, while the Show/Hide methods toggle the box and its arrow. The hidden flag set by
 * HideTalkBox and ShowTalkBox decides whether Apply may switch the face and name containers. Face
 * icons can be given directly as a sprite or as an id looked up in imageIconDictionary.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using DG.Tweening;
using TMPro;
using Cysharp.Threading.Tasks;
using UniRx;
using Sirenix.OdinInspector;
using System.Collections.Generic;

public class TalkScenarioModule : SerializedMonoBehaviour
{
    [SerializeField] public Button screenButton;
    [SerializeField] public Button skipButton;
    [SerializeField] public Button skipCancelButton;
    [SerializeField] public Button skipDetermineButton;
    [SerializeField] public GameObject skipConfirmDialog;

    [SerializeField] public GameObject talkBoxContainer;
    [SerializeField] public TextMeshProUGUI talkTextUi;

    [SerializeField] public TextMeshProUGUI nameTextUi;

    [SerializeField] public Image faceIcon;

    [SerializeField] public GameObject faceIconContainer;

    [SerializeField] public GameObject nameTextContainer;

    [SerializeField] public GameObject ArrowObj;

    /// <summary>
    /// Keys are face icon ids; the id overload of Apply looks sprites up here.
    /// </summary>
    [SerializeField] public Dictionary<int, Sprite> imageIconDictionary = new Dictionary<int, Sprite>();

    /// <summary>
    /// The current typing tween, killed before each new line starts.
    /// </summary>
    Sequence sequence;

    bool _isTalkBoxHide;

    public void Clear()
    {
        ClearText();
        // faceIconContainer is optional here, while talkTextUi must be assigned.
        if (faceIconContainer != null) ClearFaceIcon();
    }

    public void ClearText()
    {
        talkTextUi.text = "";
        if (nameTextUi != null) nameTextUi.text = "";
    }

    public void ClearFaceIcon()
    {
        faceIconContainer.SetActive(false);
    }

    public void HideTalkBox(bool withArrow = true)
    {
        _isTalkBoxHide = true;
        talkBoxContainer.SetActive(false);
        if (ArrowObj != null) ArrowObj.SetActive(!withArrow);
    }

    public void ShowTalkBox(bool withArrow = true)
    {
        _isTalkBoxHide = false;
        talkBoxContainer.SetActive(true);
        if (ArrowObj != null) ArrowObj.SetActive(withArrow);
    }

    public void HideArrow()
    {
        if (ArrowObj != null) ArrowObj.SetActive(false);
    }

    public void ShowArrow()
    {
        if (ArrowObj != null) ArrowObj.SetActive(true);
    }

    public void HideSkipButton()
    {
        skipButton.gameObject.SetActive(false);
    }

    public void ShowSkipButton()
    {
        skipButton.gameObject.SetActive(true);
    }

    public async UniTask<float> Apply(string talkText, string nameText, int faceIconId)
    {
        Sprite sprite = null;
        // An id of zero or below, or an id with no entry, gives a null sprite, which later hides
        // the face container.
        if (faceIconId > 0 && imageIconDictionary.ContainsKey(faceIconId))
        {
            sprite = imageIconDictionary[faceIconId];
        }
        return await Apply(
            talkText,
            nameText,
            sprite
        );
    }

    public async UniTask<float> Apply(string talkText, string nameText,Sprite faceIconSprite)
    {

        float interval = 0.03f;
        // Each character takes 0.03 s: a 20-character line gives 0.6 s, and a 50-character line
        // gives 1.5 s, which is then capped to 1 s.
        float duration = talkText.Length * interval;
        duration = duration > 1f ? 1f : duration; //1秒以下

        // Killing the previous sequence stops an unfinished line from still typing into the text
        // after the new one starts.
        sequence.Kill();
        ClearText();
        sequence = DOTween.Sequence()
                    .Append(talkTextUi.DOText(talkText, duration).SetEase(Ease.Linear));
        if (nameTextUi != null) nameTextUi.text = nameText;
        if (faceIcon != null) faceIcon.sprite = faceIconSprite;


        // While the box is hidden, the name and icon values are still written, but their
        // containers keep their current active state.
        if (!_isTalkBoxHide)
        {

            if (faceIconContainer != null)
            {
                faceIconContainer.SetActive(faceIconSprite != null);
            }
            if (nameTextContainer != null)
            {
                nameTextContainer.SetActive(!string.IsNullOrEmpty(nameText));
            }
        }
        // Returns as soon as the tween is started, not when it ends; callers get the typing time
        // and must wait on it themselves.
        return duration;
    }

    /// <summary>
    /// Repositions the talk box by passing the anchor preset and offsets to SetAnchor on its
    /// RectTransform.
    /// </summary>
    public void MoveTalkBox(AnchorPresets allign, int offsetX = 0, int offsetY = 0) => talkBoxContainer.GetComponent<RectTransform>().SetAnchor(allign, offsetX, offsetY);
}
