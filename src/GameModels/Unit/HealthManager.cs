/*
 * Keeps a unit's maximum and current HP as reactive properties so that changes can be observed.
 * Initialize zeroes both values, and MinusHP subtracts while clamping to the range 0 to MaxHP.
 */
using UniRx;
using UnityEngine;

namespace GameModels.Unit
{
    public class HealthManager
    {
        private UnitCore UnitCore;

        public IntReactiveProperty MaxHP = new IntReactiveProperty(0);
        public IntReactiveProperty CurrentHP = new IntReactiveProperty(0);

        public void Initialize(UnitCore unitCore)
        {
            this.UnitCore = unitCore;
            this.MaxHP.Value = 0;
            this.CurrentHP.Value = 0;
        }
        
        public void HealthManagerUpdate()
        {
         
        }
            
        /// <summary>
        /// Returns the HP actually lost after clamping. For example, 30 HP minus 50 goes to 0 and
        /// returns 30. A negative amount raises HP but is capped at MaxHP: 90 with a max of 100 and
        /// an amount of -20 becomes 100 and returns -10.
        /// </summary>
        public int MinusHP(int Amount){

            int beforeHP= this.CurrentHP.Value;
            var value = this.CurrentHP.Value;
            value -= Amount;
            //0から最大HPの範囲に収める。
            if (value < 0)
            {
                value = 0;
            }
            else if (value > this.MaxHP.Value)
            {
                value = this.MaxHP.Value;
            }

            this.CurrentHP.Value = value;
            return beforeHP-this.CurrentHP.Value;

        }
    }
}
