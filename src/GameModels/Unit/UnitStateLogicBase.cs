/*
 * Holds the per-state behaviour that UnitStateMachine's states call into: the enter, update and
 * exit handlers for Standby, Walk, Attack, Knockback and Knockout, plus target search and
 * movement. The handlers set Spine animations on track 0. Attack and Knockback register Complete
 * callbacks that return the unit to Standby, and Knockout ends by destroying the unit. The methods
 * are virtual so a subclass on the unit can replace single states.
 */
using UnityEngine;
using static Enums;
using Spine;

namespace GameModels.Unit
{
    public class UnitStateLogicBase : MonoBehaviour
    {
        [HideInInspector]
        public UnitCore UnitCore;

        protected SymphonyManager _symphonyManager;
        protected UnitStateMachine _unitStateMachine;

        public virtual void InitializeLogic(UnitCore unitCore, SymphonyManager symphonyManager, UnitStateMachine unitStateMachine)
        {
            UnitCore = unitCore;
            _symphonyManager = symphonyManager;
            _unitStateMachine = unitStateMachine;
            // Every unit begins in Standby.
            _unitStateMachine.ChangeToStandby();
        }

        public virtual void SearchEnemy()
        {
            // Spawners never change state through search, so they stay in Standby.
            if (UnitCore.MstUnitEntity.UnitDivision == UnitDivision.Spawner)
                return;
            // Cooldown ready and target in range leads to Attack. Cooldown pending and target in
            // range leads to Standby. A target out of range leads to Walk in either case.
            if (UnitCore.Attack.IsCoolTimeRefreashed())
            {
                if (UnitCore.Attack.IsTargetInsideRange())
                {
                    _unitStateMachine.ChangeToAttack();
                    return;
                }
                else if (UnitCore.MstUnitEntity.UnitDivision != UnitDivision.Spawner)
                {
                    _unitStateMachine.ChangeToWalk();
                    return;
                }
            }
            else
            {
                if (UnitCore.Attack.IsTargetInsideRange())
                {
                    _unitStateMachine.ChangeToStandby();
                    return;
                }
                else if (UnitCore.MstUnitEntity.UnitDivision != UnitDivision.Spawner)
                {
                    _unitStateMachine.ChangeToWalk();
                    return;
                }
            }
        }

        public virtual void StandyOnEnter()
        {
            UnitCore.SkeletonAnimation.AnimationState.SetAnimation(0, Enums.Animation.Standby.ToString(), true);
            UnitCore.SkeletonAnimation.skeleton.SetToSetupPose();
        }

        public virtual void StandyOnUpdate()
        {
            // While forced standby is set, Standby stops searching, so the unit stays put.
            if (UnitCore.IsForceStandby)
                return;
            SearchEnemy();
        }

        public virtual void StandyOnExit()
        {
        }

        public virtual void WalkOnEnter()
        {
            UnitCore.SkeletonAnimation.AnimationState.SetAnimation(0, Enums.Animation.Walk.ToString(), true);
            UnitCore.SkeletonAnimation.skeleton.SetToSetupPose();
        }

        public virtual void WalkOnUpdate()
        {
            // Forced standby pulls a walking unit back into Standby before it moves.
            if(UnitCore.IsForceStandby)
            {
                _unitStateMachine.ChangeToStandby();
                return;
            }

            Move();
            SearchEnemy();
        }

        public virtual void WalkOnExit()
        {
        }

        public void Move()
        {
            // For example, a base of 2 with a Flute buff of 0.1 and an ability ratio of 0.2 gives
            // a speed of 2.6 for TeamBlue and 2 for other teams.
            float speed = Const.MOVEMENT_BASE * UnitCore.MstUnitEntity.WalkSpeed;

            //eTeamBlueの時のみ効果を適用する
            if (UnitCore.TeamColor == TeamColor.TeamBlue)
            {
                speed = speed * (1 + _symphonyManager.GetSymphonyBuffPower(InstrumentType.Flute) + UnitCore.AbilityWalkSpeedRatio);
            }

            // TeamBlue walks toward negative x and every other team walks toward positive x.
            float direction = UnitCore.TeamColor == TeamColor.TeamBlue ? -1 : 1;
            Transform transform = UnitCore.transform;
            Vector3 pos = transform.position;
            pos.x += speed * direction * Time.deltaTime;
            transform.position = pos;
        }

        public virtual void AttackOnEnter()
        {
            // Non-looping, so the Complete event fires. Spine events on this track call
            // ShootDamage, and completion returns the unit to Standby.
            TrackEntry track = UnitCore.SkeletonAnimation.AnimationState.SetAnimation(
                0, Enums.Animation.Attack.ToString(), false);

            UnitCore.SkeletonAnimation.skeleton.SetToSetupPose();
            track.Event += UnitCore.Attack.ShootDamage;
            track.Complete += AttackOnSpineComplete;
            UnitCore.Attack.OnEnter();
        }

        public virtual void AttackOnUpdate()
        {
            UnitCore.Attack.AttackOnUpdate();
        }

        public virtual void AttackOnExit()
        {

        }

        public virtual void AttackOnSpineComplete(TrackEntry trackEntry)
        {
            _unitStateMachine.ChangeToStandby();
        }

        public virtual void KnockbackOnEnter()
        {
            TrackEntry track = UnitCore.SkeletonAnimation.AnimationState.SetAnimation(0, Enums.Animation.Knockback.ToString(), false);
            UnitCore.SkeletonAnimation.skeleton.SetToSetupPose();
            track.Complete += KnockbackOnSpineComplete;
        }

        public virtual void KnockbackOnUpdate() { }

        public virtual void KnockbackOnExit() { }

        public virtual void KnockbackOnSpineComplete(TrackEntry trackEntry)
        {
            _unitStateMachine.ChangeToStandby();
        }
        public virtual void KnockoutOnEnter(bool skipAnim)
        {
            // Turns off damage receipt before the animation so a falling unit takes no further
            // hits.
            UnitCore.DamageReceiver.SetState(false);
            if (skipAnim)
            {
                // Skipping runs the completion handler at once with a null entry, which the
                // handler does not read.
                KnockoutOnSpineComplete(null);
            }
            else
            {
                // Knockout reuses the Knockback animation.
                TrackEntry track = UnitCore.SkeletonAnimation.AnimationState.SetAnimation(0, Enums.Animation.Knockback.ToString(), false);
                UnitCore.SkeletonAnimation.skeleton.SetToSetupPose();
                track.Complete += KnockoutOnSpineComplete;
            }
        }

        public virtual void KnockoutOnUpdate() { }

        public virtual void KnockoutOnExit() { }

        public virtual void KnockoutOnSpineComplete(TrackEntry trackEntry)
        {
            UnitCore.KnockOut.PlayKnockoutEffect();
            // Destroying the GameObject removes the unit with all its components. Unity runs the
            // destroy at the end of the frame.
            Destroy(UnitCore.gameObject);
        }
    }
}
