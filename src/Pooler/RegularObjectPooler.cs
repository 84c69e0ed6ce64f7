/*
 * Keeps one list of pooled GameObjects for each effect kind, and at startup fills each list with
 * InitialPoolAmount inactive copies. A request hands out an inactive copy and grows the list when
 * none is free. Handing out any kind other than DamagePopup also starts a lifetime countdown.
 * Update counts it down only while the object is active and deactivates it at zero, which returns
 * the object to the pool because GetPooledObject looks for inactive entries. A kind whose prefab
 * is unset gets an empty list and yields null.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Pooler
{
    /// <summary>
    /// 戦闘中に常に使うエフェクト類のプール。種類ごとにプレハブを1つ持ち、非アクティブなものを使い回す。
    /// 取得したオブジェクトは非アクティブのまま返すので、位置等を設定してから SetActive(true) すること。
    /// </summary>
    public class RegularObjectPooler : SingletonMonoBehaviour<RegularObjectPooler>
    {
        public enum PooledListEnum
        {
            HitNormal,
            HitGuarded,
            HitHeal,
            DamagePopup,
            KnockOut,
        }

        [SerializeField] public GameObject HitNormalPrefab;
        [SerializeField] public GameObject HitGuardedPrefab;
        [SerializeField] public GameObject HitHealPrefab;
        [SerializeField] public GameObject DamagePopupPrefab;
        [SerializeField] public GameObject KnockOutPrefab;

        // 最初に用意しておく数（種類ごと）
        [SerializeField] public int InitialPoolAmount = 10;

        // エフェクトの表示時間。これを過ぎたら非アクティブにしてプールへ戻す（ダメージ表示は自分で消える）
        [SerializeField] public float EffectLifeTime = 1.0f;

        /// <summary>
        /// Init gives every enum value a list, even when its prefab is unset, so GetPooledObject
        /// can index any kind without a missing-key error.
        /// </summary>
        Dictionary<PooledListEnum, List<GameObject>> pooledObjects = new Dictionary<PooledListEnum, List<GameObject>>();
        /// <summary>
        /// Seconds left for each handed-out effect. An entry stays here until Update expires it or
        /// finds its object destroyed.
        /// </summary>
        Dictionary<GameObject, float> activeTimers = new Dictionary<GameObject, float>();

        protected override void Init()
        {
            foreach (PooledListEnum kind in System.Enum.GetValues(typeof(PooledListEnum)))
            {
                pooledObjects[kind] = new List<GameObject>();
                if (GetPrefab(kind) == null) continue;
                for (var i = 0; i < InitialPoolAmount; i++)
                {
                    InstantiatePooled(kind);
                }
            }
        }

        /// <summary>
        /// 空いている（非アクティブな）オブジェクトを返す。空きが無ければ増やす。プレハブ未設定なら null。
        /// </summary>
        public GameObject GetPooledObject(PooledListEnum which)
        {
            GameObject retObj = null;
            foreach (var obj in pooledObjects[which])
            {
                if (obj != null && !obj.activeSelf)
                {
                    retObj = obj;
                    break;
                }
            }

            if (retObj == null)
            {
                retObj = InstantiatePooled(which);
            }

            // Fetching again an object that is still waiting inactive in this table resets its
            // countdown to the full lifetime.
            if (retObj != null && which != PooledListEnum.DamagePopup)
            {
                activeTimers[retObj] = EffectLifeTime;
            }
            return retObj;
        }

        void Update()
        {
            if (activeTimers.Count == 0) return;

            // Loops over a copy of the keys because entries are removed and their values
            // reassigned inside the loop.
            foreach (var obj in new List<GameObject>(activeTimers.Keys))
            {
                if (obj == null)
                {
                    activeTimers.Remove(obj);
                    continue;
                }
                // 取得後まだ使われていないものは待つ
                if (!obj.activeSelf) continue;

                // Example: with EffectLifeTime 1.0 at 60 frames per second, about 60 active frames
                // pass before the value reaches zero and the object is turned off.
                activeTimers[obj] -= Time.deltaTime;
                if (activeTimers[obj] <= 0f)
                {
                    activeTimers.Remove(obj);
                    obj.SetActive(false);
                }
            }
        }

        GameObject GetPrefab(PooledListEnum which)
        {
            switch (which)
            {
                case PooledListEnum.HitNormal: return HitNormalPrefab;
                case PooledListEnum.HitGuarded: return HitGuardedPrefab;
                case PooledListEnum.HitHeal: return HitHealPrefab;
                case PooledListEnum.DamagePopup: return DamagePopupPrefab;
                case PooledListEnum.KnockOut: return KnockOutPrefab;
                default: return null;
            }
        }

        GameObject InstantiatePooled(PooledListEnum which)
        {
            var prefab = GetPrefab(which);
            if (prefab == null)
            {
                Debug.LogError("RegularObjectPooler: prefab is not set. " + which);
                return null;
            }

            // 生成時に Awake/OnEnable が走らないよう、非アクティブにしてから複製する
            var prefabActive = prefab.activeSelf;
            prefab.SetActive(false);
            var obj = Instantiate(prefab, transform);
            prefab.SetActive(prefabActive);

            // The suffix is the list index the object is about to take, so the first HitNormal
            // copy is named after the prefab plus _0.
            obj.name = prefab.name + "_" + pooledObjects[which].Count;
            pooledObjects[which].Add(obj);
            return obj;
        }
    }
}
