/*
 * Damage receiver that lowers HP, plays the element damage effect and flashes the unit on a plain
 * Hit.
 */
using static Enums;
using UnityEngine;

namespace GameModels.Unit
{
   public class UnMoveableDamageReceiver : DamageReceiver
    {
        public override int ApplyDamage(Damage damage,Parameter applierParameterForVsAuraKnock)
        {
            float beforeHpRate = UnitCore.HealthManager.CurrentHP.Value  / (float) UnitCore.HealthManager.MaxHP.Value;        
            // The result is the HP actually lost after MinusHP clamps it to the range 0 to MaxHP.
            int damagedAmount = UnitCore.HealthManager.MinusHP(damage.DamageNum);  
            float afterHpRate = UnitCore.HealthManager.CurrentHP.Value /(float)UnitCore.HealthManager.MaxHP.Value;

            float knockType=UnitCore.ParameterManager.GetTotalParameter(ParameterType.Total).KnockbackRatio;

            
               
            PlayElementDamageEffect(damage);
            

            // Guarded, NoDamage and Disabled results skip the flash.
            if (damage.DamageAffectType == Damage.DamageAffectTypeEnum.Hit)
            {
                //ヒット点滅
                UnitCore.FlashEffectStart(0.07f);
            }

            return damagedAmount;
        }
    }
   }
