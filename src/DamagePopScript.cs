/*
 * Shows a damage or heal number with a tween played on every enable. The text color is chosen
 * first. Then the number scales from half size to its base size over 20% of duration while rising
 * floatHeight over the full duration. After that it fades over a further 30%, which totals 1.04 s
 * at the default 0.8 s, and then it deactivates itself. OnDisable kills the tween and restores the
 * scale, so a reused instance starts clean.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;

/// <summary>
/// ダメージ・回復量のポップアップ表示。
/// 有効になると拡大しながら浮き上がり、フェードアウトして自分で非アクティブになる（プールへ戻る）
/// </summary>
public class DamagePopScript : MonoBehaviour
{
    [SerializeField] public TextMeshProUGUI textComponent;

    [HideInInspector] public Enums.TeamColor ReceiverTeamColor;
    [HideInInspector] public bool isHeal;

    [SerializeField] private float floatHeight = 0.6f;
    [SerializeField] private float duration = 0.8f;
    [SerializeField] private Color blueTeamDamageColor = new Color(1f, 0.35f, 0.35f);   // 味方が受けたダメージ
    [SerializeField] private Color redTeamDamageColor = new Color(1f, 1f, 1f);          // 敵に与えたダメージ
    [SerializeField] private Color healColor = new Color(0.4f, 1f, 0.5f);

    private Vector3 _baseScale;
    private Sequence _sequence;

    private void Awake()
    {
        // The base scale is captured once, so each enable scales relative to the original, not to
        // a half-scaled leftover.
        _baseScale = transform.localScale;
    }

    private void OnEnable()
    {
        // Reassigning an opaque color here also undoes the previous run's fade to alpha 0.
        if (isHeal)
        {
            textComponent.color = healColor;
        }
        else
        {
            // Damage to a TeamBlue receiver uses blueTeamDamageColor; every other team uses
            // redTeamDamageColor.
            textComponent.color = ReceiverTeamColor == Enums.TeamColor.TeamBlue ? blueTeamDamageColor : redTeamDamageColor;
        }

        var startPos = transform.position;
        transform.localScale = _baseScale * 0.5f;

        // A sequence still running from an earlier enable is killed before a new one starts.
        _sequence?.Kill();
        _sequence = DOTween.Sequence()
            .Append(transform.DOScale(_baseScale, duration * 0.2f))
            .Join(transform.DOMove(startPos + Vector3.up * floatHeight, duration))
            .Append(textComponent.DOFade(0f, duration * 0.3f))
            .OnComplete(() => gameObject.SetActive(false));
    }

    private void OnDisable()
    {
        _sequence?.Kill();
        _sequence = null;
        transform.localScale = _baseScale;
    }
}
