/*
 * Loads unit prefabs by id, then creates and initializes inactive unit instances ahead of use,
 * handing each one a sequence number. That number is the key for collecting the finished object
 * with GetObject, which removes it so each prepared object is handed out once. Preparation can be
 * awaited or left running, in which case the object becomes collectable only after its
 * initialization completes.
 */
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using UniRx;
using UnityEngine;
using Sirenix.OdinInspector;
using GameModels.Unit;
using Unit = GameModels.Unit;


/// <summary>
/// ユニットオブジェクトを事前生成
/// </summary>
public class UnitObjectPreparator : SerializedMonoBehaviour
{
    /// <summary>
    /// プレハブのリスト
    /// </summary>
    public Dictionary<int, GameObject> UnitPrefabs = new Dictionary<int, GameObject>();

    /// <summary>
    /// シーケンス番号
    /// </summary>
    private int _seq = 0;

    /// <summary>
    /// 準備したオブジェクト
    /// </summary>
    public Dictionary<int, GameObject> PreparedObjects = new Dictionary<int, GameObject>();

    SymphonyManager _symphonyManager;

    /// <summary>
    /// プレハブ読み込み
    /// </summary>
    public async UniTask<UniRx.Unit> LoadPrefab(string prefabPath, int prefabId)
    {
        // The as cast yields null both for a missing path and for an asset that is not a
        // GameObject; a repeated prefabId makes Add throw.
        var prefab = await Resources.LoadAsync(prefabPath) as GameObject;
        if (prefab == null)
        {
            Debug.LogError("Prefab not found : " + prefabPath);
            return UniRx.Unit.Default;
        }
        this.UnitPrefabs.Add(prefabId, prefab);
        return UniRx.Unit.Default;
    }

    /// <summary>
    /// prefabIdで指定したオブジェクト準備
    /// </summary>
    public async UniTask<int> PrepareObject(int prefabId, Unit.SpawnInfo spawnInfo, bool waitInitialize = true, Unit.Parameter additionalParam = null)
    {
        // プレハブ未登録時の処理
        if (!UnitPrefabs.ContainsKey(prefabId))
        {
            Debug.LogError("Requested unknown prefabId: " + prefabId);
            // 99999 comes back instead of a sequence number; no prepared object is stored for it.
            return 99999;
        }

        // Pre-increment, so numbers start at 1 and rise by one per accepted request, including
        // ones whose initialization is still running.
        var seq = ++_seq;

        // プレハブ複製
        var newObj = GameObject.Instantiate(this.UnitPrefabs[prefabId]);
        newObj.SetActive(false);

        // 初期化終了を待つかどうか
        if (waitInitialize)
        {
            await PrepareCore(spawnInfo, seq, newObj, additionalParam);
            return seq;
        }
        else
        {
            // Not awaited: GetObject with this seq logs and returns null until Initialize finishes
            // and PreparedObjects gets the entry.
            PrepareCore(spawnInfo, seq, newObj, additionalParam).Forget();
            return seq;
        }
    }

    /// <summary>
    /// UnitCore初期化処理
    /// </summary>
    private async UniTask<int> PrepareCore(Unit.SpawnInfo spawnInfo, int seq, GameObject obj, Unit.Parameter additionalParam)
    {
        if(_symphonyManager == null)
        {
            // Looked up once and reused for every later unit.
            _symphonyManager = SymphonyManager.Instance;
        }

        var param = new Parameter().SumParameter(spawnInfo.Parameter);
        if(additionalParam != null){
            param.SumParameter(additionalParam);
        }
        await obj.GetComponent<Unit.UnitCore>().Initialize(spawnInfo.SpawnPos, spawnInfo.TeamColor, spawnInfo.InstrumentType, spawnInfo.MstUnitEntity, seq, param, spawnInfo.Aura, this._symphonyManager, spawnInfo.AbilityMoveSpeedRatio, spawnInfo.IsBoss);
        PreparedObjects.Add(seq, obj);

        return seq;
    }


    /// <summary>
    /// 準備済みオブジェクト取得
    /// </summary>
    public GameObject GetObject(int preparedSeq)
    {
        if (!PreparedObjects.ContainsKey(preparedSeq))
        {
            Debug.LogError("Requested unknown seq: " + preparedSeq);
            return null;
        }

        var ret = PreparedObjects[preparedSeq];
        // Removed on retrieval, so a second GetObject with the same seq logs an error and returns
        // null.
        PreparedObjects.Remove(preparedSeq); // seqで引いて削除
        return ret;
    }
}
