/*
 * Support card that drops a rain of bullet effects around the red unit nearest the blue spawner.
 * Prepare caches both spawners and the blue level stats, and moves this object onto the blue
 * spawner. Execute finds the nearest spawned red unit, places a circle marker just left of it and
 * starts ExecuteAsync. ExecuteAsync drops the bullets at random spots and intervals, then destroys
 * them and the circle.
 */
using System.Collections.Generic;
using System.Linq;
using Cysharp.Threading.Tasks;
using UnityEngine;
using UniRx;
using GameModels.Unit;
using Unity.VisualScripting;

public class SupportCard_AwsomeUlt : SupportCardBase
{
    /// <summary>
    /// Int Random.Range excludes the max, so each wait between bullets is 120 to 279 ms.
    /// </summary>
    private int NumOfBullet = 20;
    private int BulletDurationMin = 120;
    private int BulletDurationMax = 280;

    [SerializeField]
    private GameObject SupEffectCirclePrefab;
    [SerializeField]
    private GameObject SupEffectBulletPrefab;

    private GameObject _supEffectObj;
    private SupportEffect_Base _supportEffectBase;

    private float BulletRangeRadius = 4f;
    private BlueTeamSpawner _blueTeamSpawner;
    private RedTeamSpawner _redTeamSpawner;

    private Vector3 _centerPos;
    private int _totalUnitLevel;
    private float _avgUnitLevel;
    private GameObject _circleObj;

    private List<GameObject> _bulletObjs = new List<GameObject>();

    public override async UniTask<UniRx.Unit> Prepare(MstSupportCardEntity mstSupportCardEntity)
    {
        _mstSupportCardEntity = mstSupportCardEntity;

        _blueTeamSpawner = SingletonMonoBehaviour<BlueTeamSpawner>.Instance;
        _redTeamSpawner = SingletonMonoBehaviour<RedTeamSpawner>.Instance;
        _totalUnitLevel = _blueTeamSpawner.TotalUnitLevel;
        _avgUnitLevel = _blueTeamSpawner.AverageUnitLevel;

        transform.position = _blueTeamSpawner.transform.position;
        return UniRx.Unit.Default;
    }

    public override void Execute()
    {
        // Distance is measured from the x set in Prepare, so Prepare must run first; with no red
        // units Execute does nothing.
        var sortedList = SortByDistance(_redTeamSpawner.SpawnedUnitList, transform.position.x);
        if (sortedList.Count <= 0)
        {
            return;
        }

        var nearestUnit = sortedList.First().Value; // 現在一番近いユニット
        // The center is 1 unit left of that unit at y 0, e.g. a unit at x 6.5 gives 5.5, and
        // bullets then land between 1.5 and 9.5.
        _centerPos = new Vector3(nearestUnit.transform.position.x - 1f, 0, 0);

        _circleObj = Instantiate(SupEffectCirclePrefab);
        _circleObj.transform.position = _centerPos;
        _circleObj.SetActive(true);
        
        // Not awaited, so Execute returns at once while the sequence runs.
        ExecuteAsync();
    }

    /// <summary>
    /// Runs about 0.5 s, then the 20 bullet delays, then 3 s, plus 30 ms for each bullet still
    /// alive before it is destroyed.
    /// </summary>
    public async void ExecuteAsync()
    {
        await UniTask.Delay(500);
        for (int i = 0; i < NumOfBullet; i++)
        {
            await UniTask.Delay(Random.Range(BulletDurationMin, BulletDurationMax));
            var posX = _centerPos.x + Random.Range(BulletRangeRadius * -1f, BulletRangeRadius);
            DropBullet(posX);
        }

        await UniTask.Delay(3000);
        // Bullets already destroyed are skipped; the list is then replaced so the next run starts
        // empty.
        foreach (var bulletObj in _bulletObjs)
        {
            if (!bulletObj.IsUnityNull())
            {
                await UniTask.Delay(30);
                DestroyImmediate(bulletObj);
            }
        }

        await UniTask.Delay(50);
        _bulletObjs = new List<GameObject>();
        if (!_circleObj.IsUnityNull())
        {
            DestroyImmediate(_circleObj);
        }
    }

    /// <summary>
    /// Each bullet is set to layer 8 and y 0, given the card entry and the blue average level, and
    /// run at once. _supportEffectBase ends up pointing at the latest bullet.
    /// </summary>
    public void DropBullet(float posX)
    {
        var bulletObj = Instantiate(SupEffectBulletPrefab);
        bulletObj.layer = 8;
        bulletObj.transform.position = new Vector2(posX, 0);
        bulletObj.SetActive(true);
        _bulletObjs.Add(bulletObj);
        _supportEffectBase = bulletObj.GetComponent<SupportEffect_Base>();

        _supportEffectBase.SetParam(_mstSupportCardEntity, _avgUnitLevel);
        _supportEffectBase.Execute();
    }
}
