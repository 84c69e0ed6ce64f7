/*
 * Handles a unit's defeat exactly once. KnockOutLateUpdate calls KnockedOut when HP reaches 0 or
 * below, and KnockedOut can also be called directly. It switches the state machine, spawns a
 * pooled effect, knocks the unit back, clears its buffs and makes it undamageable. It then removes
 * the unit from its team's spawner list and plays a sound. Red-team defeats give the blue spawner
 * motivation, and spawner or sub-flag defeats are reported to the battle scene manager. Initialize
 * must run first to set the unit and load the knockout effect prefab from Resources.
 */
using Pooler;
using UnityEngine;
using Veldarex.Ixveto.Utility;
using Sirenix.OdinInspector;
using Cysharp.Threading.Tasks;
using UniRx;
namespace GameModels.Unit
{
    public class KnockOut : SerializedMonoBehaviour
    {
        /// <summary>
        /// Once true it never resets here, so later KnockedOut calls return false without doing
        /// anything.
        /// </summary>
        protected bool knockOutFlag = false;

        protected GameObject OnKnockDownEffectPrefab;
        protected AudioClip OnKnockDownAudioClip;
        protected int _effectSeq = 0;

        protected int _audioSeq;

        protected AudioSource audioSource;


        /// <summary>
        /// Each read returns the current counter and then advances it; assigning has no effect.
        /// </summary>
        protected int EffectIndex{
            get
            {
                return _effectSeq++;
            }
            set{}}

        /// <summary>
        /// Works like EffectIndex: each read returns the current counter and then advances it.
        /// </summary>
        protected int AudioIndex{
            get
            {
                return _audioSeq++;
            }
            set{}
        }


        protected UnitCore UnitCore;

        /// <summary>
        /// Cached once in Initialize so PlayKnockoutEffect can skip the Unity null comparison each
        /// time.
        /// </summary>
        protected bool _isOnKnockDownEffectPrefabNotNull;

        public void Initialize(UnitCore unitCore)
        {
            UnitCore = unitCore;

            OnKnockDownEffectPrefab = Resources.Load<GameObject>(Const.RESOURCE_EFFECT_DIR + Const.RESOURCE_KNOCKOUT_EFFECT);

            _isOnKnockDownEffectPrefabNotNull = OnKnockDownEffectPrefab != null;
        }

        public virtual void KnockOutLateUpdate()
        {
            if (UnitCore.HealthManager.CurrentHP.Value <= 0 && knockOutFlag == false)
            {
                KnockedOut(false);
            }
        }

        public bool GetKnockOutFlag()
        {
            return knockOutFlag;
        }

        public virtual bool KnockedOut(bool withoutKB = false , bool withEffect = true) //エフェクト有 デフォルト 
        {
            if (knockOutFlag)
                return false;

            // Set before any other step, so re-entrant calls during the sequence below are
            // rejected.
            knockOutFlag = true;

            UnitCore.UnitStateMachine.ChangeToKnockOut(withoutKB);
            UnitCore.PlayKnockOutVoice().Forget();

            if (withEffect)
            {
                GameObject effect = RegularObjectPooler.Instance.GetPooledObject(RegularObjectPooler.PooledListEnum.KnockOut);
                var offset = UnitCore.DamageReceiver.GetHitAreaOffset();
                var trans = this.UnitCore.transform.position;

                Vector3 effectGeneratePoint = new Vector3(trans.x + offset.x, trans.y + offset.y, trans.z);
                effect.transform.position = effectGeneratePoint;
                effect.SetActive(true);
            }


            // Spawners are never pushed, and withoutKB suppresses the push.
            if (UnitCore.MstUnitEntity.UnitDivision != Enums.UnitDivision.Spawner && !withoutKB)
            {
                UnitCore.DamageReceiver.KnockBackManager.KnockBack(2);
            }

            // Buffs are cleared and damage disabled so the defeated unit takes no further hits and
            // keeps no modifiers.
            UnitCore.BuffManager.RemoveAllBuff();
            UnitCore.DamageReceiver.SetState(false);

            if (UnitCore.TeamColor == Enums.TeamColor.TeamBlue)
            {
                BlueTeamSpawner.Instance.RemoveKnockedUnitFromList(UnitCore);
            }
            else
            {
                RedTeamSpawner.Instance.RemoveKnockedUnitFromList(UnitCore);
                // Motivation gained is the defeated enemy's Cost ×
                // Const.ENEMY_KNOCK_MOTIVATE_RATIO.
                BlueTeamSpawner.Instance.GainMotivation(UnitCore.MstUnitEntity.Cost * Const.ENEMY_KNOCK_MOTIVATE_RATIO);
            }

            // withoutKB also silences the knockout sound, while the voice above still plays.
            if (!withoutKB)
            {
                if (UnitCore.TeamColor == Enums.TeamColor.TeamBlue)
                {
                    SEManager.Instance.Play(SEManager.RegularSE.KnockOutBlue);
                }
                else
                {
                    SEManager.Instance.Play(SEManager.RegularSE.KnockOutRed);
                }
            }

            // A spawner defeat ends in BaseBroken for its team; a sub-flag defeat calls
            // SubFlagBroken.
            if (this.UnitCore.MstUnitEntity.UnitDivision == Enums.UnitDivision.Spawner)
                BattleSceneManager.Instance.BaseBroken(this.UnitCore.TeamColor).Forget();
            else if (this.UnitCore.MstUnitEntity.UnitDivision == Enums.UnitDivision.SubFlag)
                BattleSceneManager.Instance.SubFlagBroken(this.UnitCore.TeamColor);

            return true;
        }

        public virtual void PlayKnockoutEffect()
        {
            if (_isOnKnockDownEffectPrefabNotNull)
            {
                // Placed one unit above this object's position.
                GameObject g =
                    ElasticObjectPooler.Instance.GetByObj(OnKnockDownEffectPrefab, true);

                Vector3 currentPos = transform.position;
                currentPos.y++;

                g.transform.position = currentPos;

                g.SetActive(true);
            }
        }
        protected virtual void AddAudioSourceComponent()
        {
            // The added source stays silent until played, bypasses all effects and reverb zones,
            // and routes through the SE mixer group.
            audioSource = gameObject.AddComponent<AudioSource>();
            audioSource.playOnAwake = false;
            audioSource.bypassEffects = true;
            audioSource.bypassListenerEffects = true;
            audioSource.bypassReverbZones = true;
            audioSource.outputAudioMixerGroup = SEManager.Instance.GetSeMixerGroup();
        }


    }
}
