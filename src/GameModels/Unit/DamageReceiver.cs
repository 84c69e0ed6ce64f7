/*
 * Handles incoming hits for one unit. Calc, called on the target's receiver, rolls a guard and
 * turns the attacker's power into a Damage value using aura bonuses and symphony buffs.
 * ApplyDamage subtracts HP, may trigger knockback, and plays pooled hit effects, a sound, a damage
 * popup and a flash. Heals and damage-over-time also go through HealthManager.MinusHP. Initialize
 * must run first, since nearly every method reads the unit, its hit collider or the symphony
 * manager.
 */
using UnityEngine;
using Pooler;
using Veldarex.Ixveto.Utility;
using Cysharp.Threading.Tasks;
using UniRx;

namespace GameModels.Unit
{
    public class DamageReceiver : MonoBehaviour
    {
        #region basic parameter
        [SerializeField]
        private bool _isDamagable = true;

        public KnockBackManager KnockBackManager;

        #endregion
        #region vals
        protected UnitCore UnitCore;
        protected Collider2D HitAreaCollider;

        protected SymphonyManager _symphonyManager;
        protected RegularObjectPooler _regularObjectPooler;

        #endregion
        #region basic process
        public void Initialize(UnitCore unitCore, SymphonyManager symphonyManager)
        {
            UnitCore = unitCore;

            KnockBackManager = new KnockBackManager(unitCore);

            HitAreaCollider = unitCore.hitAreaCollier;

            _symphonyManager = symphonyManager;
            _regularObjectPooler = RegularObjectPooler.Instance;
        }

        public void DamageReceiverUpdate()
        {
        }

        public Vector2 GetHitAreaOffset()
        {
            return HitAreaCollider.offset;
        }


        #endregion
        #region 被ダメ判定系
        public bool IsDamageable()
        {
            return _isDamagable;
        }
        public void SetState(bool isDamageable)
        {
            _isDamagable = isDamageable;
        }

        public Damage Calc(
            Parameter applierParameter, 
            Parameter receiverParameter, 
            Enums.Aura receiverAura, 
            Enums.Aura applierAura, 
            float symAtkBonusSum, 
            Enums.AttackTargetType attackTargetType,
            float spPowRatio = 1f
            )
        {
            // Two independent rolls are made, so the chance of a guard is Defense × (1 −
            // Penetration): with Defense 0.3 and Penetration 0.5 it is 0.15. A guarded hit deals 0
            // and is marked Guarded.
            if (Random.value < receiverParameter.Defense && Random.value > applierParameter.Penetration)
                return new Damage(0, Damage.DamageAffectTypeEnum.Guarded);

            // Example with Power 100: an aura attack bonus of 0.2 gives 120, an aura defense of
            // 0.25 gives 90, a symphony attack of 0.1 gives 99, and a symphony defense of 0.1
            // gives 89.1. With spPowRatio 1, that is floored to 89.
            var damageNum = getPowByAntiAuraPowerBonus(applierParameter, receiverAura);
            damageNum = getPowByAntiAuraDefenseBonus(receiverParameter, damageNum, applierAura);
            damageNum *= (1f + symAtkBonusSum);

            var symphonyDefenseBonus = 0f;
            // UnitCore here is the receiver, so the defensive symphony bonus applies only when the
            // defending unit is on the blue team.
            if (UnitCore.TeamColor == Enums.TeamColor.TeamBlue)
            {
                symphonyDefenseBonus = _symphonyManager.GetSymphonyBuffPower(Enums.InstrumentType.Trombone);

                switch (attackTargetType)
                {
                    case Enums.AttackTargetType.Single:
                        symphonyDefenseBonus += _symphonyManager.GetSymphonyBuffPower(Enums.InstrumentType.Euphonium);
                        break;
                    case Enums.AttackTargetType.Multiple:
                        symphonyDefenseBonus += _symphonyManager.GetSymphonyBuffPower(Enums.InstrumentType.Tuba);
                        break;
                }
            }

            damageNum *= 1f - symphonyDefenseBonus;

            return new Damage(Mathf.FloorToInt(damageNum * spPowRatio), Damage.DamageAffectTypeEnum.Hit);
        }
        #region calc
        /// <summary>
        /// Returns Power × (1 + the attacker's bonus against the receiver's aura); any aura other
        /// than the four listed leaves the multiplier at 1.
        /// </summary>
        public float getPowByAntiAuraPowerBonus(Parameter applierParameter, Enums.Aura receiverAura)
        {
            float powerBonus = 1f;

            switch (receiverAura)
            {
                case  Enums.Aura.Blue:
                    powerBonus += applierParameter.BlueAttack;
                    break;
                case Enums.Aura.Red:
                    powerBonus += applierParameter.RedAttack;
                    break;
                case  Enums.Aura.Black:
                    powerBonus += applierParameter.BlackAttack;
                    break;
                case  Enums.Aura.Gold:
                    powerBonus += applierParameter.GoldAttack;
                    break;
            }

            return applierParameter.Power * powerBonus;
        }

        /// <summary>
        /// Scales already-boosted power by (1 − the receiver's resistance to the attacker's aura);
        /// a resistance of 0.25 keeps 75%.
        /// </summary>
        public float getPowByAntiAuraDefenseBonus(Parameter receiverParameter, float applierPower, Enums.Aura applierAura)
        {
            float defBonus = 1f;

            switch (applierAura)
            {
                case  Enums.Aura.Blue:
                    defBonus -= receiverParameter.BlueDefense;
                    break;
                case  Enums.Aura.Red:
                    defBonus -= receiverParameter.RedDefense;
                    break;
                case  Enums.Aura.Black:
                    defBonus -= receiverParameter.BlackDefense;
                    break;
                case Enums.Aura.Gold:
                    defBonus -= receiverParameter.GoldDefense;
                    break;
            }

            return applierPower * defBonus;
        }

        /// <summary>
        /// Power × (1 + symphony bonus), from the raw Power parameter alone.
        /// </summary>
        public float getPowBySymphonyPowerBonus(Parameter applierParameter, float SymPowBonus)
        {
            var finalPowerBonus = 1f + SymPowBonus;

            return applierParameter.Power * finalPowerBonus;
        }

        /// <summary>
        /// Same aura-resistance scaling as getPowByAntiAuraDefenseBonus, but rounded up to an
        /// integer.
        /// </summary>
        public int getPowBySymphonyDefenseBonus(Parameter receiverParameter, float applierPower, Enums.Aura applierAura)
        {
            float defBonus = 1f;

            switch (applierAura)
            {
                case  Enums.Aura.Blue:
                    defBonus -= receiverParameter.BlueDefense;
                    break;
                case  Enums.Aura.Red:
                    defBonus -= receiverParameter.RedDefense;
                    break;
                case  Enums.Aura.Black:
                    defBonus -= receiverParameter.BlackDefense;
                    break;
                case Enums.Aura.Gold:
                    defBonus -= receiverParameter.GoldDefense;
                    break;
            }

            return Mathf.CeilToInt(applierPower * defBonus);
        }
        #endregion

        //ダメージ適応
        public virtual int ApplyDamage(Damage damage, Parameter applierParameterForVsAuraKnock)
        {
			// A null attacker parameter is replaced by a new Parameter, so the aura knockback roll
			// below always has an object to read.
			if(applierParameterForVsAuraKnock == null) applierParameterForVsAuraKnock = new Parameter();
	        // Despite the name, this is the fraction of HP already lost (0 = full health), taken
	        // before and after subtracting HP.
	        var oldHPPercentage = (1f - ((float)UnitCore.HealthManager.CurrentHP.Value ) / (float)UnitCore.HealthManager.MaxHP.Value);
            var minusHP = UnitCore.HealthManager.MinusHP(damage.DamageNum);
            var currentHpPercentage = 1f - ( (float)UnitCore.HealthManager.CurrentHP.Value / (float)UnitCore.HealthManager.MaxHP.Value);
	        var knockbackRatio = UnitCore.ParameterManager.GetTotalParameter(Enums.ParameterType.Total).KnockbackRatio;
            
            // Only living units that are not spawners can be knocked back.
            if (UnitCore.HealthManager.CurrentHP.Value > 0 && UnitCore.MstUnitEntity.UnitDivision != Enums.UnitDivision.Spawner)
            {
                // A knockback happens each time lost HP crosses a multiple of KnockbackRatio: with
                // a ratio of 0.25 and max HP 100, going from 80 to 70 moves lost HP from 0.2 to
                // 0.3, and floor(0.8) = 0 < floor(1.2) = 1.
                bool BattleKnock = Mathf.Floor(oldHPPercentage / (knockbackRatio)) < Mathf.Floor(currentHpPercentage / (knockbackRatio));
                // A second, independent chance comes from the attacker's knock value against this
                // unit's aura.
                bool VSAuraKnock = Random.value < CalcKnockbackRatioFromVsAura(UnitCore.Aura, applierParameterForVsAuraKnock);
                if(BattleKnock || VSAuraKnock){
                    UnitCore.UnitStateMachine.ChangeToKnockback();
                    KnockBackManager.KnockBack(1.5f);

                    UnitCore.PlayKnockBackVoice().Forget();
                }
            }
            // Effects and the popup play for every outcome, including guarded hits; the flash is
            // reserved for real hits.
            PlayElementDamageEffect(damage);
            DamagePopup(damage);
            if (damage.DamageAffectType == Damage.DamageAffectTypeEnum.Hit)
            {
                UnitCore.FlashEffectStart(0.07f);
            }
            return minusHP;
        }

        public float CalcKnockbackRatioFromVsAura(Enums.Aura receiverAura, Parameter parameter)
        {
            var ratio = 0f;
            switch (receiverAura)
            {
                case  Enums.Aura.Blue:
                    ratio += parameter.BlueKnock;
                    break;
                case  Enums.Aura.Red:
                    ratio += parameter.RedKnock;
                    break;
                case  Enums.Aura.Black:
                    ratio += parameter.BlackKnock;
                    break;
                case  Enums.Aura.Gold:
                    ratio += parameter.GoldKnock;
                    break;
            }

            return ratio;
        }


        /// <summary>
        /// Subtracts HP with no knockback, effect, sound or popup.
        /// </summary>
        public int ApplyDoTDamage(Damage damage)
        {
            var damageRatio = damage.DamageNum / (float)UnitCore.HealthManager.MaxHP.Value;
            return UnitCore.HealthManager.MinusHP(damage.DamageNum);
        }

        public int ApplyHeal(int healNum)
        {
            // Heals are refused for units that cannot be damaged or are already knocked out.
            if (!IsDamageable() || UnitCore.KnockOut.GetKnockOutFlag())
                return 0;
            // A heal is passed to MinusHP as negative damage; a 0 result skips the effect and
            // popup.
            var minusHP = UnitCore.HealthManager.MinusHP(healNum * -1);
            if (minusHP == 0) return 0;
            else
            {
                PlayHealEffect();
                DamagePopup(new Damage(minusHP * -1, Damage.DamageAffectTypeEnum.Hit), true);

                return minusHP;
            }
        }

        #endregion
        #region 演出系
        public void PlayElementDamageEffect(Damage damage)
        {
            GameObject damageEffect;
            // The sound depends on the share of max HP dealt: 0.5 or more plays HitHard, 0.15 or
            // more plays one of two normal sounds at random, and anything less plays HitWeak. For
            // example, 40 damage against 200 max HP (0.2) plays a normal sound.
            var seName = SEManager.RegularSE.HitWeak;

            damageEffect = RegularObjectPooler.Instance.GetPooledObject(RegularObjectPooler.PooledListEnum.HitNormal);

            if (Utility.Devide(damage.DamageNum, UnitCore.HealthManager.MaxHP.Value) >= 0.5f)
            {
                seName =  SEManager.RegularSE.HitHard;
            }
            else if (Utility.Devide(damage.DamageNum, UnitCore.HealthManager.MaxHP.Value) >= 0.15f)
            {
                seName = Random.value > 0.5f ? SEManager.RegularSE.HitNormal_1 : SEManager.RegularSE.HitNormal_2;
            }

            // A guarded hit overrides both the effect and the sound chosen above.
            if (damage.DamageAffectType == Damage.DamageAffectTypeEnum.Guarded)
            {
                damageEffect = RegularObjectPooler.Instance.GetPooledObject(RegularObjectPooler.PooledListEnum.HitGuarded);
                seName = SEManager.RegularSE.HitGuard;
            }

            SEManager.Instance.Play(seName);

            // The sound has already played, so a missing pooled effect skips only the visual.
            if (damageEffect == null) return;

            var offset = HitAreaCollider.offset;
            var trans = this.UnitCore.transform.position;

            // The effect is placed at the hit collider's centre, not at the unit's pivot.
            Vector3 effectGeneratePoint = new Vector3(trans.x + offset.x, trans.y + offset.y, trans.z);
            damageEffect.transform.position = effectGeneratePoint;
            damageEffect.SetActive(true);
        }


        public void DamagePopup(Damage damage, bool isHeal = false)
        {
            GameObject damagePopup;
            TMPro.TextMeshProUGUI damageText;

            damagePopup = RegularObjectPooler.Instance.GetPooledObject(RegularObjectPooler.PooledListEnum.DamagePopup);
            var damagePopupScript = damagePopup.GetComponent<DamagePopScript>();
            damageText = damagePopupScript.textComponent;


            damagePopupScript.ReceiverTeamColor = UnitCore.TeamColor;
            damagePopupScript.isHeal = isHeal;


            // The popup appears 0.5 units above the unit's position.
            damagePopup.transform.position = new Vector3(UnitCore.transform.position.x, UnitCore.transform.position.y + 0.5f, UnitCore.transform.position.z);

            switch (damage.DamageAffectType)
            {
                case Damage.DamageAffectTypeEnum.Guarded:
                    damageText.text = "Blocked";
                    break;

                case Damage.DamageAffectTypeEnum.Disabled:
                    damageText.text = "Disable";
                    break;

                case Damage.DamageAffectTypeEnum.NoDamage:
                    damageText.text = "NoDamage";
                    break;

                // Hit, and any other type not listed, shows the number, including 0.
                default:
                    damageText.text = damage.DamageNum.ToString();
                    break;
            }

            damagePopup.SetActive(true);
        }

        public void PlayHealEffect()
        {
            GameObject damageEffect = null;

            damageEffect = RegularObjectPooler.Instance.GetPooledObject(RegularObjectPooler.PooledListEnum.HitHeal);

            if (damageEffect == null) return;

            var offset = HitAreaCollider.offset;
            var trans = this.UnitCore.transform.position;

            Vector3 effectGeneratePoint = new Vector3(trans.x + offset.x, trans.y + offset.y, trans.z);
            damageEffect.transform.position = effectGeneratePoint;
            damageEffect.SetActive(true);
        }
        #endregion
    }
}
