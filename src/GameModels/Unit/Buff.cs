/*
 * Data holder for one buff or debuff: its id, name, type, duration, parameter changes and icon,
 * all set by the constructor.
 */
using Cysharp.Threading.Tasks;
using static Enums;

using UnityEngine;

namespace GameModels.Unit
{
    public class Buff
    {
        public int BuffId;
        public string BuffName;
        public BuffType BuffType;
        public float Duration;
        public Parameter Parameter;
        
         public BuffIcon BuffIcon;

        public Buff(int buffId, string buffName, BuffType buffType, float duration, Parameter parameter,BuffIcon buffIcon)
        {
            this.BuffId = buffId;
            this.BuffName = buffName;
            this.BuffType = buffType;
            this.Duration = duration;
            this.Parameter = parameter;
            this.BuffIcon = buffIcon;
        }

    }
}
