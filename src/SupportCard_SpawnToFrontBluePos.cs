/*
 * Support card that fires one prepared effect at the blue spawned unit farthest from the blue
 * spawner. Prepare creates the effect inactive on layer 8 and hands it the card entry and the blue
 * average level. Execute sorts blue units by distance, moves the effect to the farthest unit's x
 * at y 0, and activates it through ExecuteBase.
 */
using System.Linq;
using Cysharp.Threading.Tasks;
using UnityEngine;
using UniRx;
using GameModels.Unit;

public class SupportCard_SpawnToFrontBluePos : SupportCardBase
{
    [SerializeField]
    private GameObject SupEffectPrefab;
    
    private GameObject _supEffectObj;
    private SupportEffect_Base _supportEffectBase;

    private BlueTeamSpawner _blueTeamSpawner;
    private RedTeamSpawner _redTeamSpawner;
    
    public override async UniTask<UniRx.Unit> Prepare(MstSupportCardEntity mstSupportCardEntity)
    {
        _mstSupportCardEntity = mstSupportCardEntity;
        
        _blueTeamSpawner = SingletonMonoBehaviour<BlueTeamSpawner>.Instance;
        _redTeamSpawner = SingletonMonoBehaviour<RedTeamSpawner>.Instance;

        // Created once per Prepare and reused on every Execute.
        _supEffectObj = Instantiate(SupEffectPrefab);
        _supportEffectBase = _supEffectObj.GetComponent<SupportEffect_Base>();
        _supEffectObj.layer = 8;
        _supEffectObj.SetActive(false);
        
        transform.position = _blueTeamSpawner.transform.position;
        _supportEffectBase.SetParam(_mstSupportCardEntity, _blueTeamSpawner.AverageUnitLevel);
        return UniRx.Unit.Default;
    }

    public override void Execute()
    {
        var sortedList = SortByDistance(_blueTeamSpawner.SpawnedUnitList, transform.position.x);
        if (sortedList.Count <= 0)
        {
            return;
        }
        
        // Last in the ascending sort is the farthest unit; with none spawned, Execute returns
        // before touching the effect.
        var farthestUnit = sortedList.Last().Value;
        var pos = new Vector3(farthestUnit.transform.position.x, 0, 0);
        _supportEffectBase.SetPos(pos);
        _supportEffectBase.ExecuteBase();
    }
}
