/*
 * Plays a centred battle cut-in where a background and text fade and slide in, hold, then slide
 * and fade out. Each new call cancels the previous cut-in.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class BattleCenterCutIn : SingletonMonoBehaviour<BattleCenterCutIn>
{
    [SerializeField]
    public Image BackGroundImg;
    [SerializeField]
    public TextMeshProUGUI Text;
    [SerializeField]
    public float DefaultDuration;
    
    private Sequence sequenceText;

    /// <summary>
    /// An empty sequence is created here so the first AnimateNewText call has a sequence to rewind
    /// and kill.
    /// </summary>
    protected override void Init()
    {
        this.sequenceText = DOTween.Sequence();
    }

    public void ShowCutIn(string cutInString, float duration)
    {
        // Zero means "use DefaultDuration".
        duration = duration == 0 ? DefaultDuration : duration;
        this.PrepareCutIn(cutInString);
        this.AnimateNewText(duration);
    }

    private void PrepareCutIn(string cutInString)
    {
        Text.text = cutInString;
        // The text starts fully transparent and 4 units to the right, so the slide to x=0 reads as
        // an entrance.
        Text.color = new Color(Text.color.r, Text.color.g, Text.color.b, 0f);
        Text.rectTransform.localPosition = new Vector3(4f, 0f, 0f);
    }

    private void AnimateNewText(float duration)
    {
        // The old cut-in is rewound to its start and then killed, so its tweens stop before the
        // new sequence animates the same objects.
        this.sequenceText.Goto(0, true);
        this.sequenceText.Kill();
        this.sequenceText = DOTween.Sequence().OnStart(() => {}).Append(this.BackGroundImg.DOFade(0.7f, 0.2f)).Join(Text.DOFade(1f, 0.2f).SetEase(Ease.InQuart)).Join(Text.rectTransform.DOLocalMoveX(0, 0.25f).SetEase(Ease.OutQuart)).AppendInterval(1.5f).Append(Text.rectTransform.DOLocalMoveX(-4, 0.25f));
        // The fade-outs join the slide-out at 1.75s, so the background finishes last at 2.1s.
        this.sequenceText = this.sequenceText.Join(Text.DOFade(0, 0.3f).SetEase(Ease.OutQuart)).Join(this.BackGroundImg.DOFade(0, 0.35f)).OnComplete(() => { });
    }
}
