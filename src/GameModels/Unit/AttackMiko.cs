/*
 * Handles Spine animation events for this attack. Events named ShootDamage1 to ShootDamage3 run a
 * hit with power multipliers 1, 1.3 and 1.8. Any other event returns before the cooldown is set.
 */
using System.Collections.Generic;
using Pooler;
using Spine;
using Spine.Unity;
using UnityEngine;

namespace GameModels.Unit
{
    public class AttackMiko : AttackBase {
      
        public override void ShootDamage(TrackEntry trackEntry, Spine.Event e)
        {
            float spPowRatio = 1;
            if (e.Data.Name == "ShootDamage1")
            {
                spPowRatio = 1;
            } else if (e.Data.Name == "ShootDamage2")
            {
                spPowRatio = 1.3f;
            } else if (e.Data.Name == "ShootDamage3")
            {
                spPowRatio = 1.8f;
            } else
            {
                //上記いずれでもなければ単に抜ける
                return;
            }
            // The cooldown starts before targets are checked, so a hit that finds no targets still
            // triggers it.
            SetCoolTime();

            List<UnitCore> unitCores = GetTargetUnits();
            if (unitCores.Count <= 0) return;

            float symphonyRatio = GetSymphonyPowerRatio();
            AttackLogic(unitCores, symphonyRatio,spPowRatio);
            AttackPostLogic();
        }
    }
}
