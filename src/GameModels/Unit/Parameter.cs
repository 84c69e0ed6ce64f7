/*
 * Holds a unit's combat stats, both general and per color, and merges another set into them field
 * by field. SumParameter changes the receiver itself and returns it, so chained calls all add into
 * the first object.
 */
using System;
using UnityEngine;

namespace GameModels.Unit
{
    /// ------------------------------------------------------
    /// <summary>
    /// 合体RPGのパラメーターを管理する
    /// </summary>
    /// ------------------------------------------------------
    [System.Serializable]
    public class Parameter
    {
        public int HP;
        public int Power;
        public float Defense;
        public float Penetration;
        public float KnockbackRatio;
        public float BlueAttack;
        public float BlueDefense;
        public float BlueKnock;
        public float RedAttack;
        public float RedDefense;
        public float RedKnock;
        public float BlackAttack;
        public float BlackDefense;
        public float BlackKnock;
        public float GoldAttack;
        public float GoldDefense;
        public float GoldKnock;
        /// <summary>
        /// Starts as Unit; SumParameter changes it to Total once sets of different types are
        /// merged.
        /// </summary>
        public Enums.ParameterType ParameterType = Enums.ParameterType.Unit;

        public Parameter SumParameter(Parameter sumParameter)
        {
            // Differing types mark the sum as Total; matching types keep the receiver's type, so
            // merging two Unit sets still reads Unit.
            if (ParameterType != sumParameter.ParameterType)
            {
                ParameterType = Enums.ParameterType.Total;
            }

            // Every field is added in place, HP and Power as ints and the rest as floats; the
            // argument is left unchanged.
            HP += sumParameter.HP;
            Power += sumParameter.Power;
            Defense += sumParameter.Defense;
            Penetration += sumParameter.Penetration;
            KnockbackRatio += sumParameter.KnockbackRatio;
            BlueAttack += sumParameter.BlueAttack;
            BlueDefense += sumParameter.BlueDefense;
            BlueKnock += sumParameter.BlueKnock;
            RedAttack += sumParameter.RedAttack;
            RedDefense += sumParameter.RedDefense;
            RedKnock += sumParameter.RedKnock;
            BlackAttack += sumParameter.BlackAttack;
            BlackDefense += sumParameter.BlackDefense;
            BlackKnock += sumParameter.BlackKnock;
            GoldAttack += sumParameter.GoldAttack;
            GoldDefense += sumParameter.GoldDefense;
            GoldKnock += sumParameter.GoldKnock;

            return this;
        }
    }
}
