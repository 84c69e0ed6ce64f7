/*
 * Keeps a unit's active buffs keyed by BuffId and applies each buff's Parameter through the unit's
 * ParameterManager. The sequence number returned by AddParameter is kept so the same parameter can
 * be withdrawn when the buff ends. BuffUpdate runs each frame, ticking durations on the unit's
 * local time scale and removing expired buffs, or every buff once HP is 0 or below. Adds and
 * removals to the reactive dictionary refresh the icons through subscriptions made in Initialize,
 * which must run before any buff is added.
 */
using System.Collections.Generic;
using UnityEngine;
using UniRx;

namespace GameModels.Unit
{
    public class BuffManager : MonoBehaviour
    {
        [SerializeField]
        public BuffIcons BuffIcons;

        public ReactiveDictionary<int, Buff> BuffList = new ReactiveDictionary<int, Buff>();
        [HideInInspector]
        public UnitCore UnitCore;

        /// <summary>
        /// Maps BuffId to the sequence number needed by ParameterManager.RemoveParameter.
        /// </summary>
        private Dictionary<int, int> _parameterSeqList = new Dictionary<int, int>();


        public void Initialize(UnitCore unitCore)
        {
            this.UnitCore = unitCore;

            BuffList.ObserveAdd().Subscribe(buffList =>
            {
                RefreshBuffIcon();
            });

            BuffList.ObserveRemove().Subscribe(buffList =>
            {
                RefreshBuffIcon();
            });
        }


        public bool AddBuff(Buff buff)
        {
            // A buff with an existing id replaces the old one; removing it first also keeps
            // _parameterSeqList.Add from failing on a duplicate key.
            if (BuffList.ContainsKey(buff.BuffId))
                RemoveBuff(buff.BuffId);

            _parameterSeqList.Add(buff.BuffId, UnitCore.ParameterManager.AddParameter(buff.Parameter));

            BuffList.Add(buff.BuffId, buff);

            return true;
        }

        public void BuffUpdate()
        {
            // Iterates over a copy of the keys because RemoveBuff changes the dictionary during
            // the loop.
            foreach (var key in new List<int>(BuffList.Keys))
            {
                // Duration counts down in unit time, so a LocalTimeScale of 0.5 makes a buff last
                // twice as long in real seconds.
                BuffList[key].Duration -= Time.deltaTime * UnitCore.LocalTimeScale;

                if (BuffList[key].Duration <= 0 || UnitCore.HealthManager.CurrentHP.Value <= 0) RemoveBuff(key);
            }
        }

        public void RemoveBuff(int buffId)
        {
            if (_parameterSeqList.ContainsKey(buffId))
                UnitCore.ParameterManager.RemoveParameter(_parameterSeqList[buffId]);

            BuffList.Remove(buffId);
            _parameterSeqList.Remove(buffId);
        }

        public void RemoveAllBuff()
        {
            foreach (var key in new List<int>(BuffList.Keys))
                RemoveBuff(key);
        }

        public void RefreshBuffIcon()
        {
            // All four icons are cleared first, then switched on if any remaining buff calls for
            // them; Up and Down can both show at once.
            BuffIcons.SwordIcon.SetActive(false);
            BuffIcons.ShieldIcon.SetActive(false);

            BuffIcons.Up.SetActive(false);
            BuffIcons.Down.SetActive(false);
            foreach (var buffItem in BuffList)
            {
                if (buffItem.Value.BuffIcon == Enums.BuffIcon.Sword) BuffIcons.SwordIcon.SetActive(true);
                if (buffItem.Value.BuffIcon == Enums.BuffIcon.Shield) BuffIcons.ShieldIcon.SetActive(true);

                if (buffItem.Value.BuffType == Enums.BuffType.Buff) BuffIcons.Up.SetActive(true);
                
                if (buffItem.Value.BuffType == Enums.BuffType.Debuff) BuffIcons.Down.SetActive(true);

            }
                
        }
    }

}
