/*
 * Runs one unit's basic attack: cooldown timing, target detection and damage dealing. Init must
 * run first, because every other method reads the unit, the symphony manager and the attack time
 * it stores. Each frame AttackUpdate counts the cooldown down, and AttackOnUpdate counts up how
 * long the current attack has lasted. When a Spine animation event named "ShootDamage" reaches
 * ShootDamage, it restarts the cooldown and gathers damageable units from AttackArea. It then
 * passes them to AttackLogic, which asks each target's DamageReceiver to calculate and apply
 * damage. Empty virtual hooks let subclasses add their own steps at fixed points in this sequence.
 */
using System.Collections.Generic;
using System.Linq;
using Cysharp.Threading.Tasks;
using Veldarex.Ixveto.Utility;
using Sirenix.OdinInspector;
using UnityEngine;
using Spine;
using Event = Spine.Event;
using Spine.Unity;

namespace GameModels.Unit
{
    public class AttackBase : SerializedMonoBehaviour
    {
        #region Basic Attack Parameters

        /// <summary>
        /// EnemySearchArea only decides whether a target is in range (IsTargetInsideRange);
        /// AttackArea decides who is actually hit when the damage event fires.
        /// </summary>
        public EnemySearchArea EnemySearchArea;
        public AttackArea AttackArea;

        /// <summary>
        /// Full cooldown length, set once in Init and read by SetCoolTime.
        /// </summary>
        public float AttackCT { get; protected set; }
        /// <summary>
        /// Remaining cooldown; 0 means the unit may attack again (IsCoolTimeRefreashed).
        /// </summary>
        public float CountDownTimer { get; protected set; }
        /// <summary>
        /// Seconds since OnEnter, advanced by AttackOnUpdate and subtracted from AttackCT when the
        /// cooldown restarts.
        /// </summary>
        public float InAttackCountUpTimer { get; protected set; }


        #endregion

        protected UnitCore _unitCore;
        protected SymphonyManager _symphonyManager;
        protected SEManager _seManager;

        #region basic Process

        public virtual void Init(UnitCore unitCore, float attackCT, SymphonyManager symphonyManager)
        {
            _unitCore = unitCore;
            AttackCT = attackCT;
            _symphonyManager = symphonyManager;

            _seManager = SEManager.Instance;

            // The blue team puts both areas on layer 8 and every other team puts them on layer 9,
            // so the two teams' areas sit on separate layers.
            EnemySearchArea.gameObject.layer = _unitCore.TeamColor == Enums.TeamColor.TeamBlue ? 8 : 9;
            AttackArea.gameObject.layer = _unitCore.TeamColor == Enums.TeamColor.TeamBlue ? 8 : 9;

            // Called last so that overrides can already use the unit, cooldown and symphony
            // manager set above.
            InitPostLogic();
        }

        public virtual void InitPostLogic()
        {
        }

        public virtual void OnEnter() //開始直後
        {
            // Reset at the start of every attack so SetCoolTime measures only this attack's
            // elapsed time.
            InAttackCountUpTimer = 0;
            _unitCore.PlayAttackVoice().Forget();

            OnEnterLogic();
        }

        public virtual void OnEnterLogic() //固有処理
        {
        }
        

        /// <summary>
        /// Returns true as soon as one collider in the search area belongs to a damageable unit; an
        /// empty area, or only knocked-out or disabled units, gives false.
        /// </summary>
        public virtual bool IsTargetInsideRange()
        {
            var hasTarget = false;
            foreach (var col in EnemySearchArea.ColliderList)
                if (col.gameObject.GetComponent<UnitCore>().DamageReceiver.IsDamageable())
                {
                    hasTarget = true;
                    break;
                }

            return hasTarget;
        }

        #endregion

        #region Get

        /// <summary>
        /// Also true before any attack has happened, since CountDownTimer starts at 0.
        /// </summary>
        public virtual bool IsCoolTimeRefreashed()
        {
            return CountDownTimer <= 0;
        }

        #endregion

        #region Attack Time Control

        public virtual float CountDown(float duration)
        {
            // A timer already at 0 is left alone, and an overshoot is clamped; with 0.05 s left
            // and a 0.1 s frame the result is 0, not -0.05.
            if (CountDownTimer > 0)
            {
                CountDownTimer -= duration;

                if (CountDownTimer < 0) CountDownTimer = 0;
            }

            return CountDownTimer;
        }

        #endregion

        #region 攻撃

        public virtual void ShootDamage(TrackEntry trackEntry, Event e)
        {
            // The handler receives every Spine event on the track, so anything other than
            // "ShootDamage" is ignored.
            if (e.Data.Name != "ShootDamage") return;
            // The cooldown restarts even when the attack area turns out to be empty.
            SetCoolTime();

            var unitCores = GetTargetUnits();
            // This hook runs before the empty check, so it fires whether or not any target was
            // found.
            AttackLogicAfterGetTargetUnits();

            if (unitCores.Count <= 0)
                return;

            var symPowRatio = GetSymphonyPowerRatio();
            var spPowRatio = GetSpPowRatio();

            AttackLogic(unitCores, symPowRatio, spPowRatio);

            AttackPostLogic();
        }

        protected virtual void SetCoolTime()
        {
            // Time already spent in the attack counts toward the cooldown: with AttackCT 3 and the
            // event arriving 0.8 s after OnEnter, the timer becomes 2.2.
            CountDownTimer = AttackCT - InAttackCountUpTimer;
        }

        protected virtual List<UnitCore> GetTargetUnits()
        {
            var unitCores = new List<UnitCore>();
            foreach (var col in AttackArea.ColliderList)
            {
                var target = col.gameObject.GetComponent<UnitCore>();
                if (target.DamageReceiver.IsDamageable()) unitCores.Add(target);
            }

            return unitCores;
        }

        /// <summary>
        /// Only blue-team attackers get a bonus: Horn always, plus Trumpet for single-target units
        /// or Sax for multi-target units; other teams return 0. DamageReceiver.Calc multiplies
        /// damage by 1 plus this sum.
        /// </summary>
        protected virtual float GetSymphonyPowerRatio()
        {
            var symphonyAtkBonus = 0f;
            if (_unitCore.TeamColor == Enums.TeamColor.TeamBlue)
            {
                symphonyAtkBonus = _symphonyManager.GetSymphonyBuffPower(Enums.InstrumentType.Horn);

                switch (_unitCore.MstUnitEntity.AtkTargetType)
                {
                    case Enums.AttackTargetType.Single:
                        symphonyAtkBonus += _symphonyManager.GetSymphonyBuffPower(Enums.InstrumentType.Trumpet);
                        break;
                    case Enums.AttackTargetType.Multiple:
                        symphonyAtkBonus += _symphonyManager.GetSymphonyBuffPower(Enums.InstrumentType.Sax);
                        break;
                }
            }

            return symphonyAtkBonus;
        }

        protected virtual float GetSpPowRatio()
        {
            return 1f;
        }

        protected virtual void AttackLogic(List<UnitCore> unitCores, float symphonyPowRatio, float spPowRatio = 1f)
        {
            switch (_unitCore.MstUnitEntity.AtkTargetType)
            {
                case Enums.AttackTargetType.Single:
                    // For a single-target attack, only the nearest damageable unit by horizontal
                    // distance is hit; First() is the smallest key.
                    var sortedList = SortByDistance(unitCores);

                    if (sortedList.Count > 0)
                    {
                        var unitCore = sortedList.First().Value;

                        var damage = unitCore.DamageReceiver.Calc(
                            _unitCore.ParameterManager.GetTotalParameter(Enums.ParameterType.Total),
                            unitCore.ParameterManager.GetTotalParameter(Enums.ParameterType.Total), unitCore.Aura,
                            _unitCore.Aura, symphonyPowRatio, Enums.AttackTargetType.Single, spPowRatio);
                        // The attacker's parameters are passed along so the receiver can roll an
                        // aura-based knockback chance.
                        unitCore.DamageReceiver.ApplyDamage(damage,
                            _unitCore.ParameterManager.GetTotalParameter(Enums.ParameterType.Total));
                    }

                    return;

                case Enums.AttackTargetType.Multiple:
                    // A multi-target attack hits every gathered unit, and each gets its own Calc,
                    // including its own guard roll.
                    foreach (var unitCore in unitCores)
                    {
                        var damage = unitCore.DamageReceiver.Calc(
                            _unitCore.ParameterManager.GetTotalParameter(Enums.ParameterType.Total),
                            unitCore.ParameterManager.GetTotalParameter(Enums.ParameterType.Total), unitCore.Aura,
                            _unitCore.Aura, symphonyPowRatio, Enums.AttackTargetType.Multiple, spPowRatio);
                        unitCore.DamageReceiver.ApplyDamage(damage,
                            _unitCore.ParameterManager.GetTotalParameter(Enums.ParameterType.Total));
                    }

                    return;
            }
        }

        protected virtual void AttackPostLogic()
        {
        }

        protected virtual void AttackLogicAfterGetTargetUnits()
        {
        }

        //_sortedListにユニットを距離の短い順に0から格納
        protected SortedList<float, UnitCore> SortByDistance(List<UnitCore> unitCores)
        {
            // Keys are absolute x-distances, so height difference is ignored; equal distances are
            // made unique before insertion because SortedList rejects duplicate keys.
            var _sortedList = new SortedList<float, UnitCore>();
            foreach (var unit in unitCores)
            {
                var key = Mathf.Abs(unit.transform.position.x -
                                    _unitCore.transform.position.x);
                //キーの重複を避ける
                _sortedList.Add(SearchUnUsedDistanceKey(_sortedList, key), unit);
            }

            return _sortedList;
        }

        #endregion

        public void AttackUpdate()
        {
            // The cooldown only advances while the unit is not walking.
            if (_unitCore.UnitStateMachine.currState() != StateBase<UnitStateMachine>.State.Walk)
                CountDown(Time.deltaTime);

            AttackUpdateLogic();
        }

        public void AttackOnUpdate()
        {
            // Called while the attack state is active; it feeds SetCoolTime's subtraction.
            InAttackCountUpTimer += Time.deltaTime;

            AttackOnUpdateLogic();
        }

        public virtual void AttackOnUpdateLogic()
        {
        }

        protected virtual void AttackUpdateLogic()
        {
        }

        /// <summary>
        /// Adds 0.001 repeatedly until the key is free: if 2.0 and 2.001 are taken, a third unit at
        /// 2.0 gets 2.002, so earlier-added units stay first among ties.
        /// </summary>
        protected float SearchUnUsedDistanceKey(SortedList<float, UnitCore> list, float dist)
        {
            if (list.ContainsKey(dist))
            {
                dist += 0.001f;
                return SearchUnUsedDistanceKey(list, dist);
            }

            return dist;
        }
    }
}
