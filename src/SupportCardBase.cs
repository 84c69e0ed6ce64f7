/*
 * Base for support cards. Prepare stores the master entry and Execute does nothing, both for
 * subclasses to override. SortByDistance orders units by horizontal distance from a given x.
 */
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using UnityEngine;
using UniRx;
using GameModels.Unit;
using Unity.VisualScripting;

public class SupportCardBase : MonoBehaviour
{
    protected MstSupportCardEntity _mstSupportCardEntity;
    
    public virtual async UniTask<UniRx.Unit> Prepare(MstSupportCardEntity mstSupportCardEntity)
    {
        _mstSupportCardEntity = mstSupportCardEntity;
        
        return UniRx.Unit.Default;
    }

    public virtual void Execute()
    {
    }
    
    /// <summary>
    /// Null or destroyed units are skipped. Keys are distances, so First is the nearest and Last
    /// the farthest, e.g. base 0 with units at x 3 and -1 gives keys 1 then 3.
    /// </summary>
    protected SortedList<float, UnitCore> SortByDistance(List<UnitCore> unitCores, float basePos)
    {
        SortedList<float, UnitCore> sortedList = new SortedList<float, UnitCore>();
        foreach (var unit in unitCores)
        {
            if (unit.IsUnityNull())
            {
                continue;
            }
            
            var dist = Mathf.Abs(unit.transform.position.x - basePos);
            var unUsedDistKey = SearchUnUsedDistanceKey(sortedList, dist);
            sortedList.Add(unUsedDistKey, unit);
        }
        return sortedList;
    }

    /// <summary>
    /// SortedList keys must be unique, so a tied distance is raised by 0.001 until it is free, e.g.
    /// two units at distance 2 get keys 2 and 2.001.
    /// </summary>
    private float SearchUnUsedDistanceKey(SortedList<float, UnitCore> list, float dist)
    {
        if (list.ContainsKey(dist))
        {
            dist += 0.001f;
            return SearchUnUsedDistanceKey(list, dist);
        }

        return dist;
    }
}
