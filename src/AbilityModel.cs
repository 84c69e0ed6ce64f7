/*
 * Static helpers that turn ability ids into master-data ability rows and apply them. They resolve
 * id lists to rows, add talent bonuses to a unit's parameters, draw a rarity-weighted random
 * ability the caller does not yet hold, and sum walk-speed ratios. Every method first fills the
 * shared static MasterDataManager and SaveData fields from their singletons if those fields are
 * still null, so no setup call is needed. All lookups go through MasterDataManager.MstAbility.
 */
using System.Collections.Generic;
using System.Linq;
using Unity.VisualScripting;
using UnityEngine;
using Unit = GameModels.Unit;

public static class AbilityModel
{

    #region Public Params

    /// <summary>
    /// Assigning this before any call makes the methods use that instance, because the singleton is
    /// fetched only while the field is null.
    /// </summary>
    public static MasterDataManager MasterDataManager;
    public static UsrSaveData SaveData;

    #endregion

    #region Public Method

    /// <summary>
    /// Ids are resolved in input order, and any id whose lookup returns null is dropped, so the
    /// result can be shorter than the input. A duplicated id yields a duplicated entry. A null list
    /// gives an empty list, not null.
    /// </summary>
    public static List<MstAbilityEntity> GetAbilityEntities(List<int> abilityIdList)
    {
        if (SaveData == null) SaveData = SingletonMonoBehaviour<SaveDataManager>.Instance.SaveData;
        if (MasterDataManager == null) MasterDataManager = SingletonMonoBehaviour<MasterDataManager>.Instance;
        
        var resultList = new List<MstAbilityEntity>();
        if (abilityIdList == null) return resultList;
        
        foreach (int id in abilityIdList)
        {
            var entity = MasterDataManager.MstAbility.GetEntityFromId(id);
            if (entity != null) resultList.Add(entity);
        }

        return resultList;
    }

    /// <summary>
    /// Builds the result on a new Parameter seeded with SumParameter(paramOrig), then applies each
    /// talent in turn. Power and HP add a share of the original base, always read from paramOrig
    /// and not from the running total, so two 10% Power talents on Power 100 add 10 + 10. Every
    /// other listed type adds Ratio flat.
    /// </summary>
    public static Unit.Parameter SumTalentBonusToParam(Unit.Parameter paramOrig, List<int> mstTalentIdList)
    {
        if (SaveData == null) SaveData = SingletonMonoBehaviour<SaveDataManager>.Instance.SaveData;
        if (MasterDataManager == null) MasterDataManager = SingletonMonoBehaviour<MasterDataManager>.Instance;

        // A null list returns the same paramOrig instance rather than a new Parameter.
        if (mstTalentIdList.IsUnityNull()) return paramOrig;
        
        var parameter = new Unit.Parameter().SumParameter(paramOrig);
        foreach (var mstTalentId in mstTalentIdList)
        {
            var talentEntity = MasterDataManager.MstAbility.Entities.FirstOrDefault(data => data.Id == mstTalentId);
            
            // Unknown ids are logged and skipped, so the rest of the list still applies.
            if (talentEntity == null)
            {
                Debug.LogError("Unknown MstTalentId found :" + mstTalentId);
                continue;
            }

            // Types without a case here, such as Walk, fall through and leave the parameters
            // unchanged.
            switch (talentEntity.AbilityType)
            {
                case Enums.AbilityType.Power:
                    // Rounds up: Power 100 with Ratio 0.153 gives 15.3, and CeilToInt adds 16.
                    parameter.Power += Mathf.CeilToInt(paramOrig.Power * talentEntity.Ratio);
                    break;
                case Enums.AbilityType.HP:
                    parameter.HP += Mathf.CeilToInt(paramOrig.HP * talentEntity.Ratio);
                    break;
                case Enums.AbilityType.Defense:
                    // Ratio is added as is and is not scaled by the current value.
                    parameter.Defense += talentEntity.Ratio;
                    break;
                case Enums.AbilityType.Penetration:
                    parameter.Penetration += talentEntity.Ratio;
                    break;
                case Enums.AbilityType.BlueAttack:
                    parameter.BlueAttack += talentEntity.Ratio;
                    break;
                case Enums.AbilityType.BlueDefense:
                    parameter.BlueDefense += talentEntity.Ratio;
                    break;
                case Enums.AbilityType.RedAttack:
                    parameter.RedAttack += talentEntity.Ratio;
                    break;
                case Enums.AbilityType.RedDefense:
                    parameter.RedDefense += talentEntity.Ratio;
                    break;
                case Enums.AbilityType.BlackAttack:
                    parameter.BlackAttack += talentEntity.Ratio;
                    break;
                case Enums.AbilityType.BlackDefense:
                    parameter.BlackDefense += talentEntity.Ratio;
                    break;
                case Enums.AbilityType.GoldAttack:
                    parameter.GoldAttack += talentEntity.Ratio;
                    break;
                case Enums.AbilityType.GoldDefense:
                    parameter.GoldDefense += talentEntity.Ratio;
                    break;
            }
        }

        return parameter;
    }

    /// <summary>
    /// Each candidate id goes into a list as many times as its rarity weight, and then one entry is
    /// picked uniformly, so the chance is proportional to the weight. For example, weights 3 and 1
    /// give four entries and a 75%/25% split. Held ids are excluded, currentAbilityIds must not be
    /// null, and Rarity must be a valid key or index into Const.ABILITY_PROBABILITY.
    /// </summary>
    public static MstAbilityEntity GetRandomAbility(List<int> currentAbilityIds)
    {
        if (SaveData == null) SaveData = SingletonMonoBehaviour<SaveDataManager>.Instance.SaveData;
        if (MasterDataManager == null) MasterDataManager = SingletonMonoBehaviour<MasterDataManager>.Instance;
        
        var allAbilityEntities = MasterDataManager.MstAbility.Entities;
        
        List<int> weightedArray = new List<int>();
        
        foreach (var entity in allAbilityEntities)
        {
            if (currentAbilityIds.Contains(entity.Id)) continue;
            
            var weight = Const.ABILITY_PROBABILITY[entity.Rarity];
            
            // A weight of zero or less adds no entries, so that ability can never be drawn.
            for (int i = 0; i < weight; i++)
            {
                weightedArray.Add(entity.Id);
            }
        }

        // Null means no ability remains to draw.
        if (weightedArray.Count == 0) return null;

        // The integer Random.Range excludes its upper bound, so every index from 0 to Count - 1
        // can be picked.
        var mstAbilityId = weightedArray[Random.Range(0, weightedArray.Count)];
        
        return allAbilityEntities.FirstOrDefault(data => data.Id == mstAbilityId);
    }
    
    
    /// <summary>
    /// Sums Ratio over the held ids whose row has AbilityType Walk. Other types and unknown ids add
    /// nothing, an empty list gives 0, and a repeated id counts once per occurrence. For example,
    /// two Walk abilities at 0.1 give 0.2. The list must not be null.
    /// </summary>
    public static float GetMoveSpeedRatio(List<int> usrAbilityIdList)
    {
        if (SaveData == null) SaveData = SingletonMonoBehaviour<SaveDataManager>.Instance.SaveData;
        if (MasterDataManager == null) MasterDataManager = SingletonMonoBehaviour<MasterDataManager>.Instance;
        
        float walkSpeedRatio = 0;

        foreach (int id in usrAbilityIdList)
        {
            var ability = MasterDataManager.MstAbility.Entities.FirstOrDefault(data =>
                data.Id == id && data.AbilityType == Enums.AbilityType.Walk);

            if (ability != null)
            {
                walkSpeedRatio += ability.Ratio;
            }
        }

        return walkSpeedRatio;
    }

    #endregion

}
