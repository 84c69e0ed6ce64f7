/*
 * State machine for a unit's behaviour. Each ChangeTo method builds a new state object and passes
 * it to ChangeState from StateMachineBase. Each nested state forwards its enter, update and exit
 * calls to the matching handler on the UnitStateLogicBase given to Initialize. Initialize must run
 * before any change, because the states dereference _stateLogic.
 */
using UnityEngine;

namespace GameModels.Unit
{
    public class UnitStateMachine : StateMachineBase<UnitStateMachine>
    {
        [HideInInspector]
        public UnitCore UnitCore;

        protected SymphonyManager _symphonyManager;
        protected UnitStateLogicBase _stateLogic;

        public void Initialize(UnitCore unitCore, SymphonyManager symphonyManager, UnitStateLogicBase stateLogic)
        {
            UnitCore = unitCore;
            _symphonyManager = symphonyManager;
            // _stateLogic must be assigned before InitializeLogic, because that method immediately
            // calls ChangeToStandby, which enters through it.
            _stateLogic = stateLogic;
            _stateLogic.InitializeLogic(unitCore, _symphonyManager,this);
        }

        public StateBase<UnitStateMachine>.State currState()
        {
            // Returns the State enum value of the current state.
            return m_currentState.stateName;
        }

        public virtual void ChangeToStandby()
        {
            // A new state object is built on every change, so no per-state field carries over from
            // an earlier visit.
            ChangeState(new Standby(this), true);
        }

        public virtual void ChangeToKnockback()
        {
            ChangeState(new Knockback(this), true);
        }

        public virtual void ChangeToKnockOut(bool skipAnim = false)
        {
            ChangeState(new Knockout(this, skipAnim), true);
            // freezeState is raised only after ChangeState has entered Knockout. Nothing in this
            // class clears it again.
            freezeState = true;
        }

        public virtual void ChangeToAttack()
        {
            ChangeState(new Attack(this), true);
        }

        public virtual void ChangeToWalk()
        {
            ChangeState(new Walk(this), true);
        }

        /// <summary>
        /// The nested states hold no logic themselves; they only route to the matching handler.
        /// </summary>
        protected class Standby : StateBase<UnitStateMachine>
        {
            public Standby(UnitStateMachine machine) : base(machine)
            {
                stateName = State.Standby;
            }

            public override void OnEnterState()
            {
                machine._stateLogic.StandyOnEnter();
            }

            public override void OnUpdate()
            {
                machine._stateLogic.StandyOnUpdate();
            }

            public override void OnExitState()
            {
                machine._stateLogic.StandyOnExit();
            }
        }

        protected class Walk : StateBase<UnitStateMachine>
        {
            public Walk(UnitStateMachine machine) : base(machine)
            {
                stateName = State.Walk;
            }

            public override void OnEnterState()
            {
                machine._stateLogic.WalkOnEnter();
            }

            public override void OnUpdate()
            {
                machine._stateLogic.WalkOnUpdate();
            }

            public override void OnExitState()
            {
                machine._stateLogic.WalkOnExit();
            }
        }

        protected class Attack : StateBase<UnitStateMachine>
        {
            public Attack(UnitStateMachine machine) : base(machine)
            {
                stateName = State.Attack;
            }

            public override void OnEnterState()
            {
                machine._stateLogic.AttackOnEnter();
            }

            public override void OnUpdate()
            {
                machine._stateLogic.AttackOnUpdate();
            }

            public override void OnExitState()
            {
                machine._stateLogic.AttackOnExit();
            }
        }

        private class Knockback : StateBase<UnitStateMachine>
        {
            public Knockback(UnitStateMachine machine) : base(machine)
            {
                stateName = State.Knockback;
            }

            public override void OnEnterState()
            {
                machine._stateLogic.KnockbackOnEnter();
            }

            public override void OnUpdate()
            {
                machine._stateLogic.KnockbackOnUpdate();
            }

            public override void OnExitState()
            {
                machine._stateLogic.KnockbackOnExit();
            }
        }

        protected class Knockout : StateBase<UnitStateMachine>
        {
            /// <summary>
            /// Captured at construction and handed to KnockoutOnEnter when the state is entered.
            /// </summary>
            protected bool SkipAnim;

            public Knockout(UnitStateMachine machine, bool skipAnim = false) : base(machine)
            {
                stateName = State.Knockout;
                SkipAnim = skipAnim;
            }

            public override void OnEnterState()
            {
                machine._stateLogic.KnockoutOnEnter(SkipAnim);
            }

            public override void OnUpdate()
            {
                machine._stateLogic.KnockoutOnUpdate();
            }

            public override void OnExitState()
            {
                machine._stateLogic.KnockoutOnExit();
            }
        }
    }
}
