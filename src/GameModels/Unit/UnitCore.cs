/*
 * Central component of a battle unit: it holds the unit's team and master data, holds references
 * to its sibling components, and drives them each frame. Initialize must finish before any
 * per-frame work. It stores its inputs, registers the base parameter, initializes the subsystems,
 * mirrors the sprite by team and seeds HP from the summed parameters, and only then sets
 * IsInitialized. Update and LateUpdate then tick the flash, health, damage, buffs, state machine,
 * attack and knockout. The preview methods step the Spine animation by hand so it can be inspected
 * outside normal play.
 */
using Cysharp.Threading.Tasks;
using Sirenix.OdinInspector;
using UnityEngine;
using UniRx;
using Spine.Unity;
using UnityEngine.SocialPlatforms;
using static Enums;

namespace GameModels.Unit
{
    [RequireComponent(typeof(DamageReceiver))]
    [RequireComponent(typeof(ParameterManager))]
    [RequireComponent(typeof(BuffManager))]
    [RequireComponent(typeof(KnockOut))]
    [RequireComponent(typeof(Rigidbody2D))]
    [RequireComponent(typeof(AttackBase))]
    [RequireComponent(typeof(BoxCollider2D))]
    [RequireComponent(typeof(UnitStateMachine))]
    [RequireComponent(typeof(UnitStateLogicBase))]
    [RequireComponent(typeof(UnitVoices))]
    [RequireComponent(typeof(MiniHealthBarPresenter))]

    public class UnitCore : SerializedMonoBehaviour
    {
        // Core
        public Vector3 SpawnPosition;
        public TeamColor TeamColor;
        public InstrumentType InstrumentType;
        public MstUnitEntity MstUnitEntity;
        public Aura Aura;
        /// <summary>
        /// Extra walk-speed ratio, read by UnitStateLogicBase.Move and applied only to TeamBlue.
        /// </summary>
        public float AbilityWalkSpeedRatio = 0;
        
        public bool IsBoss;

        [SerializeField]
        protected string PreviewAnimName;

        // Component
        public Renderer Renderer;
        public DamageReceiver DamageReceiver;
        public ParameterManager ParameterManager;
        public BuffManager BuffManager;
        public KnockOut KnockOut;
        public Rigidbody2D Rigidbody2D;
        public SkeletonAnimation SkeletonAnimation;
        public UnitStateMachine UnitStateMachine;
        public UnitStateLogicBase UnitStateLogicBase;
        public AttackBase Attack;
        public BoxCollider2D hitAreaCollier;
        public UnitVoices UnitVoices;
        public MiniHealthBarPresenter MiniHealthBarPresenter;

        /******** Debug用パラメーター ********/

        [SerializeField]
        public TeamColor TestTeamColor;
        [SerializeField]
        public InstrumentType TestInstrument;
        [SerializeField]
        public MstUnitEntity TestMstUnitEntity;
        [SerializeField]
        public int TestSpawnPreparedSeq;
        [SerializeField]
        public Parameter TestParameter;
        [SerializeField]
        public Aura TestAura;

        /******** /. ********/

        public HealthManager HealthManager;
        public bool IsInitialized = false;
        private float flashRemainTime;
        private bool _isAnimPreviewMode;
        private bool _isAnimPreviewPlaying;
        public float LocalTimeScale = 1f;

        private SymphonyManager _symphonyManager;

        [SerializeField]
        protected void PreviewAnimStepBackButton() { PreviewAnimStepBack(); }

        [SerializeField]
        protected void PreviewAnimToggleButton() { PreviewAnimToggle(); }

        [SerializeField]
        protected void PreviewAnimStepForwardButton() { PreviewAnimStepForward(); }

        [SerializeField]
        protected void PreviewAnimEndButton() { PreviewAnimEnd(); }

        protected void InitialSetUpButton() { InitialSetUp(); }

        protected void RefreshStateMachineButton() { RefreshStateMachineComponent(); }

        public bool IsForceStandby { get; private set; }

        // Start is called before the first frame update
        void Start()
        {
            StartAsync();
        }

        async void StartAsync()
        {
            // Spawners sit far back at -50000. For other units, a lower y gives a higher order, so
            // they draw in front. For example, y = -1.2 gives 1200 plus a random 1 to 99; the
            // integer Random.Range excludes its upper bound.
            GetComponent<MeshRenderer>().sortingOrder = MstUnitEntity.UnitDivision == UnitDivision.Spawner ? 
                -50000 : Mathf.CeilToInt(-1000f * gameObject.transform.position.y) + Random.Range(1,100);
        }


        void Reset()
        {
        }

        public async UniTask<UniRx.Unit> Initialize
            (Vector3 spawnPosition
           , TeamColor teamColor
           , InstrumentType instrumentType
           , MstUnitEntity mstUnitEntity
           , int spawnPreparedSeq
           , Parameter parameter
           , Aura aura
           , SymphonyManager symphonyManager
           , float MoveSpeedBonusRatio = 0
           , bool isBoss = false
           )
        {
            SpawnPosition = spawnPosition;
            TeamColor = teamColor;
            InstrumentType = instrumentType;
            MstUnitEntity = mstUnitEntity;
            // Adds the base parameter first so the GetTotalParameter call below includes it. The
            // returned id is not kept.
            ParameterManager.AddParameter(parameter);
            Aura = aura;
            _symphonyManager = symphonyManager;
            AbilityWalkSpeedRatio = MoveSpeedBonusRatio;
            IsBoss = isBoss;

            // HealthManager is created before the subsystems, and the same instance is later
            // handed to the health bar presenter.
            HealthManager = new HealthManager();
            HealthManager.Initialize(this);
            DamageReceiver.Initialize(this, _symphonyManager);
            KnockOut.Initialize(this);
            BuffManager.Initialize(this);
            // This call runs InitializeLogic, which switches straight to Standby and sets its
            // animation. Update still does nothing until IsInitialized is set.
            UnitStateMachine.Initialize(this, _symphonyManager, UnitStateLogicBase);
            Attack.Init(this, MstUnitEntity.AtkDuration, _symphonyManager);
            await UnitVoices.Initialize(this);
            // TeamRed is the only team treated as an enemy for the health bar.
            await MiniHealthBarPresenter.Initialize(HealthManager, IsBoss, TeamColor == TeamColor.TeamRed, MstUnitEntity.Rank);

            gameObject.layer = Team.Layer(TeamColor);

            var scale = this.transform.localScale;
            // Abs makes the result independent of the current sign. TeamBlue faces positive x and
            // every other team is mirrored, so calling this twice does not flip the unit back.
            var newScale = new Vector3(Mathf.Abs(scale.x) * (TeamColor == TeamColor.TeamBlue ? 1 : -1), scale.y, scale.z);
            this.transform.localScale = newScale;

            var totalParameter = ParameterManager.GetTotalParameter();

            // MaxHP is set before CurrentHP, so the bar's intermediate redraw uses the new
            // maximum. Both values come from the sum of all parameter sets.
            HealthManager.MaxHP.Value = totalParameter.HP;
            HealthManager.CurrentHP.Value = totalParameter.HP;

            // Set last, after both awaits, so Update and LateUpdate skip the unit until every
            // subsystem is ready.
            IsInitialized = true;

            return default;
        }

        void OnEnable()
        {
            PlayReadyVoice().Forget();
        }

        // Update is called once per frame
        void Update()
        {
            // A zero delta, for example while the time scale is 0, skips the whole tick, including
            // the flash countdown.
            if (Time.deltaTime == 0)
                return;
            if (!IsInitialized)
                return;
            // Fixed order: flash, health, damage, buffs, state, then attack.
            FlashingUpdate();
            HealthManager.HealthManagerUpdate();
            DamageReceiver.DamageReceiverUpdate();
            BuffManager.BuffUpdate();
            UnitStateMachine.StateUpdate();
            Attack.AttackUpdate();
        }

        private void LateUpdate()
        {
            if (Time.deltaTime == 0)
                return;
            if (!IsInitialized)
                return;
            // Knockout handling runs in LateUpdate, after every component's Update work for the
            // frame.
            KnockOut.KnockOutLateUpdate();
        }

        public void ForceStandby()
        {
            // Nothing here sets it back to false. The state logic reads it to stop searching for
            // targets and to leave Walk.
            IsForceStandby = true;
        }

        private void FlashingUpdate()
        {
            // Counts down only while a flash is running and ends the effect once, when the timer
            // crosses zero. A zero or negative duration passed to FlashEffectStart is never ended
            // by this countdown.
            if (flashRemainTime > 0)
            {
                flashRemainTime -= Time.deltaTime;
                if (flashRemainTime <= 0)
                {
                    flashRemainTime = 0;
                    FlashEffectEnd();
                }
            }
        }

        public void FlashEffectStart(float duration)
        {
            flashRemainTime = duration;
            // Renderer.material returns this renderer's own material instance, so the fill affects
            // only this unit.
            Renderer.material.SetFloat("_FillPhase", 0.9f);
        }

        public void FlashEffectEnd()
        {
            Renderer.material.SetFloat("_FillPhase", 0f);
        }

        public async UniTask<UniRx.Unit> PlayReadyVoice()
        {
            return await UnitVoices.PlayReadyVoice();
        }

        public async UniTask<UniRx.Unit> PlayAttackVoice()
        {
            return await UnitVoices.PlayAttackVoice();
        }

        public async UniTask<UniRx.Unit> PlayKnockBackVoice()
        {
            return await UnitVoices.PlayKnockBackVoice();
        }

        public async UniTask<UniRx.Unit> PlayKnockOutVoice()
        {
            return await UnitVoices.PlayKnockOutVoice();
        }

        public void InitialSetUp()
        {
        }

        public void RefreshStateMachineComponent()
        {
        }

        /////////////////////  AnimationPreview用メソッド群  /////////////////////

        private void PreviewAnimToggle()
        {
            // The first toggle enters preview mode, loops PreviewAnimName from the setup pose and
            // starts playing. Later toggles only switch between play and pause.
            if (!_isAnimPreviewMode)
            {
                SkeletonAnimation.state.ClearTracks();
                SkeletonAnimation.state.SetAnimation(0, PreviewAnimName, true);
                SkeletonAnimation.skeleton.SetToSetupPose();
                _isAnimPreviewMode = true;
                PreviewAnimPlay();
            }
            else
            {
                if (_isAnimPreviewPlaying)
                {
                    PreviewAnimPause();
                }
                else
                {
                    PreviewAnimPlay();
                }
            }
        }

        private void PreviewAnimPlay()
        {
            SkeletonAnimation.state.TimeScale = 1f;
            _isAnimPreviewPlaying = true;
            PlayAnimAsync(15).Forget();
        }

        /// <summary>
        /// Advances the skeleton manually by awaitMsec (15 ms gives 0.015 s) and then schedules
        /// itself again. After a pause or end, the loop performs one final step and then stops.
        /// </summary>
        private async UniTask<UniRx.Unit> PlayAnimAsync(int awaitMsec)
        {
            SkeletonAnimation.Update(awaitMsec / 1000f);
            SkeletonAnimation.LateUpdate();
            if (_isAnimPreviewMode && _isAnimPreviewPlaying)
            {
                await UniTask.Delay(awaitMsec);
                await PlayAnimAsync(awaitMsec);
            }
            return default;
        }

        private void PreviewAnimPause()
        {
            _isAnimPreviewPlaying = false;
        }

        private void PreviewAnimEnd()
        {
            _isAnimPreviewMode = false;
            SkeletonAnimation.state.ClearTracks();
            // Leaves an empty animation on track 0 and the setup pose, so the unit is no longer
            // posed.
            SkeletonAnimation.state.SetEmptyAnimation(0, 0);
            SkeletonAnimation.skeleton.SetToSetupPose();
        }

        private void PreviewAnimStepBack()
        {
            // Stepping enters preview mode in the same way as the toggle, but stays paused.
            if (!_isAnimPreviewMode)
            {
                SkeletonAnimation.state.ClearTracks();
                SkeletonAnimation.state.SetAnimation(0, PreviewAnimName, true);
                SkeletonAnimation.skeleton.SetToSetupPose();
                _isAnimPreviewMode = true;
            }
            PreviewAnimPause();
            // A negative delta moves the animation 0.02 s backward.
            SkeletonAnimation.Update(-0.02f);
            SkeletonAnimation.LateUpdate();
        }

        private void PreviewAnimStepForward()
        {
            if (!_isAnimPreviewMode)
            {
                SkeletonAnimation.state.ClearTracks();
                SkeletonAnimation.state.SetAnimation(0, PreviewAnimName, true);
                SkeletonAnimation.skeleton.SetToSetupPose();
                _isAnimPreviewMode = true;
            }
            PreviewAnimPause();
            SkeletonAnimation.Update(0.02f);
            SkeletonAnimation.LateUpdate();
        }
    }
}
