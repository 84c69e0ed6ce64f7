/*
 * On any trigger contact the coin hops once, 4 minus its world y high, then swells slightly and
 * shrinks to nothing.
 */
using UnityEngine;
using DG.Tweening;

public class RunMikoCoin : MonoBehaviour
{
    private void OnTriggerEnter2D(Collider2D col)
    {
        transform.DOLocalJump( transform.localPosition, 4.0f - gameObject.transform.position.y, 1, 0.55f );
        DOTween.Sequence().Append(
            transform.DOScale( 1.1f, 0.2f )
        ).Append(
            transform.DOScale( 0.0f, 0.15f )
        );
    }
}
