/*
 * Moves the running character between three lane points, drives its Spine animations and turns
 * trigger contacts into coins or damage. The manager calls Initialize once, then calls
 * UpdateControl each frame with the distance the camera moved. W/S or the arrow keys pick the
 * lane, and Space starts a jump whose completion returns to Run. Run listens for footstep events
 * to play a sound and spawn pooled effects. Damage reports to the manager and either grants a
 * short blinking invulnerability or, at zero life, ends in Standby.
 */
using System.Collections.Generic;
using UnityEngine;
using Spine;
using Spine.Unity;
using Veldarex.Ixveto.Utility;
using DG.Tweening;

using Scenes = Veldarex.Ixveto.Utility.Scenes;
using Pooler;

public class Miko : MonoBehaviour
{
    [SerializeField]
    public Transform mikoInnerObj;
    [SerializeField]
    public Collider2D mikoCollider;
    
    [SerializeField]
    public SkeletonAnimation skeletonAnimation;
    [SerializeField]
    public MeshRenderer meshRenderer;


    [SerializeField]
    public AudioClip JumpSE;
    [SerializeField]
    public AudioClip FootStep;

    [SerializeField]
    public GameObject FootStepEffectPrefab;

    /// <summary>
    /// Lerp rate per second: at 60 fps the step fraction is 6 × 0.0167 ≈ 0.1, so each frame covers
    /// about a tenth of the remaining gap to the lane point.
    /// </summary>
    private const float Responsibility = 6.0f;

    private const float MutekiSec = 1.0f;

    public bool isJumping {get; private set;}

    public bool isMuteki {get; private set;} = false;

    public List<Collider2D> HitColList;

    private Vector2 _laneTopPos;
    private Vector2 _laneMidPos;
    private Vector2 _laneBotPos;

    private RunMikotiManager _runMikotiManager;

    private SEManager _seManager;

    private ElasticObjectPooler _elasticObjectPooler;
    private int _effectSeq;

    /// <summary>
    /// Seconds of invulnerability left; Damage sets it to MutekiSec and UpdateControl counts it
    /// down.
    /// </summary>
    private float _mutekiTimer;

    public void Initialize(Vector2 topPos, Vector2 midPos, Vector2 botPos, RunMikotiManager manager)
    {
        _laneTopPos = topPos;
        _laneMidPos = midPos;
        _laneBotPos = botPos;

        _runMikotiManager = manager;

        // Component-level playback scale; UpdateControl also sets the AnimationState TimeScale to
        // the run speed ratio each frame, on top of this.
        skeletonAnimation.timeScale = 0.64f;

        _elasticObjectPooler = SingletonMonoBehaviour<ElasticObjectPooler>.Instance;
        // The returned key is what GetByKey uses in OnRunEvent to fetch an effect instance.
        _effectSeq = _elasticObjectPooler.Pool( FootStepEffectPrefab, 20, true, null, 0.5f, null );
    }

    public void UpdateControl(float forwardDest)
    {
        if ( ! _runMikotiManager.IsInGame ) { return; }

        // The lane points slide with the camera, so the chosen lane stays at the same screen
        // offset.
        _laneTopPos.x -= forwardDest;
        _laneMidPos.x -= forwardDest;
        _laneBotPos.x -= forwardDest;

        if ( isMuteki )
        {
            _mutekiTimer -= Time.deltaTime;
            // Visibility follows whether the rounded Utility.Devide result of the remaining time
            // and 0.1f is even, so it changes as the timer runs down.
            meshRenderer.enabled = Mathf.Round(Utility.Devide(_mutekiTimer, 0.1f)) % 2 == 0;

            if ( _mutekiTimer <= 0.0f  )
            {
                _mutekiTimer = 0.0f;
                isMuteki = false;
                meshRenderer.enabled = true;
            }
        }

        skeletonAnimation.state.TimeScale = _runMikotiManager.SpeedRatio;

        var targetPos = _laneMidPos;
        // CompositesRendererをlayearでフィールド(11, 21, 31)と一緒にして、Sorting Layerで前後感を出す
        meshRenderer.sortingOrder = 21;
        // Holding W and S together keeps the middle lane; otherwise the up keys win over the down
        // keys.
        if (!Input.GetKey(KeyCode.W) || !Input.GetKey(KeyCode.S))
        {
            if (Input.GetKey(KeyCode.W) || Input.GetKey(KeyCode.UpArrow))
            {
                targetPos = _laneTopPos;
                meshRenderer.sortingOrder = 11;
            }
            else if (Input.GetKey(KeyCode.S) || Input.GetKey(KeyCode.DownArrow))
            {
                targetPos = _laneBotPos;
                meshRenderer.sortingOrder = 31;
            }
        }

        var pos = Vector3.Lerp(transform.position, targetPos, Responsibility * Time.deltaTime);
        // Besides the blend toward the shifted lane point, x also moves by the full frame
        // distance.
        pos.x -= forwardDest;
        transform.position = pos;

        // isJumping blocks a second jump until the jump animation completes.
        if (Input.GetKeyDown(KeyCode.Space) && !isJumping)
        {
            isJumping = true;
            var trackEntry = skeletonAnimation.AnimationState.SetAnimation(0, animName.MikoJump.ToString(), false); // アニメーションのループだけ (true/false)
            trackEntry.Complete += JumpOnSpineComplete;
            SingletonMonoBehaviour<SEManager>.Instance.Play( JumpSE, 1.0f );
        }

        gameObject.layer = isJumping?13:12;
        foreach (var _ in HitColList)
        {
        }
        HitColList.Clear();
    }

    private void JumpOnSpineComplete( TrackEntry trackEntry )
    {
        isJumping = false;

        Run();
    }

    public void Run()
    {
        isJumping = false;

        var trackEntry = skeletonAnimation.AnimationState.SetAnimation(0, animName.MikoRun.ToString(), true); // アニメーションのループだけ (true/false)
        // Each Run call creates a new track entry, so the footstep handler is attached to that
        // entry only.
        trackEntry.Event += OnRunEvent;
    }

    public void OnRunEvent( TrackEntry trackEntry, Spine.Event e )
    {
        if ( e.Data.Name == "FootStep1" || e.Data.Name == "FootStep2" )
        {
            SingletonMonoBehaviour<SEManager>.Instance.Play( FootStep, 1.0f );
            
            var effect = _elasticObjectPooler.GetByKey(_effectSeq);
            effect.transform.parent = _runMikotiManager.Field.transform;
            effect.transform.position = transform.position;
            effect.SetActive(true);
        }
    }

    public void Damage( int damage )
    {
        // Hits during invulnerability, or after IsInGame has turned false, cost nothing.
        if ( isMuteki ) { return; }

        if ( ! _runMikotiManager.IsInGame ) { return; }

        Camera.main.DOShakeRotation( 0.7f, 1.0f, 10, 90, true );

        SingletonMonoBehaviour<SEManager>.Instance.Play( SEManager.RegularSE.HitHard, 1.0f );

        int amountLeft = _runMikotiManager.ReceiveDamage( damage );

        var trackEntry = skeletonAnimation.AnimationState.SetAnimation(0, animName.MikoKnockback.ToString(), false);
        // With life left above zero, knockback returns to running with MutekiSec (1 s) of
        // invulnerability; at zero or below the manager has already stopped the game, and
        // knockback ends in a looping Standby.
        if ( amountLeft > 0 )
        {
            trackEntry.Complete += KnockbackOnSpineComplete;

            isMuteki = true;
            _mutekiTimer = MutekiSec;
        }
        else
        {
            trackEntry.Complete += KnockbackOnSpineCompleteGameOver;
        }
    }

    public void KnockbackOnSpineComplete( TrackEntry trackEntry )
    {
        Run();
    }

    public void KnockbackOnSpineCompleteGameOver( TrackEntry trackEntry )
    {
        trackEntry = skeletonAnimation.AnimationState.SetAnimation(0, animName.MikoStandby.ToString(), true);
    }

    private void OnTriggerEnter2D(Collider2D col)
    {
        if (col.gameObject.CompareTag("RunMikoCoin"))
        {
            _runMikotiManager.GetCoin(1);
        }
        else
        {
            // Every trigger not tagged RunMikoCoin costs exactly 1 life.
            Damage( 1 );
        }
    }

    private void OnTriggerExit2D(Collider2D col)
    {
    }

    private enum animName
    {
        MikoStandby,
        MikoJump,
        MikoRun,
        MikoKnockback,
    }

}
