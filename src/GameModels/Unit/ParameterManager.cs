/*
 * Stores a unit's parameter sets under sequence ids that it hands out, and sums them on demand.
 * AddParameter returns the id that callers later pass to GetParameterBySeqId or RemoveParameter.
 * GetTotalParameter folds either all sets or the sets of one type through Parameter.SumParameter.
 */
using System.Collections.Generic;
using Sirenix.OdinInspector;
using UnityEngine;

namespace GameModels.Unit
{
    public class ParameterManager : SerializedMonoBehaviour
    {
        [SerializeField]
        Dictionary<int, Parameter> _parameters = new Dictionary<int, Parameter>();

        private int _seqId;
        /// <summary>
        /// Each read increments the counter before returning it, so ids start at 1 and a removed id
        /// is never handed out again. The setter discards its value.
        /// </summary>
        private int _parameterSeqId
        {
            get
            {
                _seqId += 1;
                return _seqId;
            }
            set
            {
            }
        }

        public Parameter GetTotalParameter
            (Enums.ParameterType parameterTypeConditon = Enums.ParameterType.Total
           )
        {
            Parameter totalParameter = new Parameter();

            foreach (var parameterWithSeq in _parameters)
            {
                // Total means no filter, so every entry is summed. An empty dictionary yields a
                // fresh Parameter.
                if (parameterTypeConditon == Enums.ParameterType.Total
                    || parameterWithSeq.Value.ParameterType == parameterTypeConditon)
                {
                    totalParameter = totalParameter.SumParameter(parameterWithSeq.Value);
                }
            }
            return totalParameter;
        }

        public Parameter GetParameterBySeqId(int seqId)
        {
            // The dictionary indexer throws KeyNotFoundException for an id that was never added or
            // was already removed.
            return _parameters[seqId];
        }

        public Dictionary<int,Parameter> GetParameterList()
        {
            // Returns the live dictionary, so a caller that edits it changes this manager's
            // totals.
            return _parameters;
        }

        public int AddParameter(Parameter parameter)
        {
            // Only one Unit-type set is kept. A second one is logged and not stored, and the
            // existing set's id is returned instead.
            if (parameter.ParameterType == Enums.ParameterType.Unit)
            {
                foreach (var param in _parameters)
                {
                    if (param.Value.ParameterType == Enums.ParameterType.Unit)
                    {
                        Debug.LogError("Duplicate UnitParam.");
                        return param.Key;
                    }
                }
            }
            int seqId = _parameterSeqId;
            _parameters.Add(seqId, parameter);
            return seqId;
        }

        public bool RemoveParameter(int seqId)
        {
            return _parameters.Remove(seqId);
        }
    }
}
