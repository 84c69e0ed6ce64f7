/*
 * Keeps one child pool per source prefab and hands out copies of it by an integer key. Pool or
 * GetByObj registers a prefab by creating an ObjectPoolerChild, which instantiates inactive copies
 * under its own container object. GetByKey then returns a free copy and marks it in use through
 * the ObjectUsingFlag on that copy. Key 0 is never issued and means not registered.
 * DisableAllByKey only deactivates copies and leaves their in-use marks as they are.
 */
using UnityEngine;
using System.Collections.Generic;

using Sirenix.OdinInspector;

namespace Pooler
{
    public class ElasticObjectPooler : SingletonMonoBehaviour<ElasticObjectPooler>
    {
        Dictionary<int,ObjectPoolerChild> PooledList = new Dictionary<int,ObjectPoolerChild>();

        /// <summary>
        /// Last key issued; keys start at 1 because the counter is incremented before use.
        /// </summary>
        int _poolKey;
        /// <summary>
        /// オブジェクトをプールする。プールキーを返却する。既に同じオブジェクトが指定された場合は以前作成したプールを指すキーを返却する。
        /// </summary>
        /// <param name="targetObj">プールの参加を行うオブジェクト</param>
        /// <returns>PoolKey。オブジェクト取得時に必要。</returns>
        public int Pool(GameObject targetObj,int poolAmount = 10,bool willGrow = true,
                        AudioClip audio = null,float volume = .5f, UnityEngine.Audio.AudioMixerGroup mixerGroup = null){

            if(targetObj == null){
                Debug.LogError("GameObject in requested param for ElasticObjectPooler.Pool() was null.");
            }

            // A prefab that is already pooled gets poolAmount more copies under its old key, and
            // the other arguments are then ignored; e.g. pooling a prefab with 3 and then again
            // with 3 gives 6 copies and the same key.
            int poolKey = GetPoolKeyFromObject(targetObj);
            if(poolKey != 0){
                PooledList[poolKey].AddAmountOfPool(poolAmount);
            }else{
                poolKey = ++_poolKey;
                PooledList[poolKey] = CreateChild(poolKey,targetObj,poolAmount,willGrow,audio,volume,mixerGroup);
            }

            return poolKey;
        }

        /// <summary>
        /// 指定のプールキーからオブジェクトを取得する。プールキーが未登録の場合、エラーログを表示しnullを返却する。
        /// </summary>
        /// <param name="poolKey">プール登録時に返却されたプールキー</param>
        /// <returns>空いているオブジェクト。プールキーが未登録や、空きが無い(スポーンエフェクト等)場合はnull。</returns>
        public GameObject GetByKey(int poolKey){
            // Returns null with an error log for key 0 or an unknown key; it also returns null
            // when the pool has no free copy and was made with willGrow false.
            if(poolKey == 0 || ! PooledList.ContainsKey(poolKey)){
                Debug.LogError("Unknown poolKey has requested to GetByKey(). poolKey:" + poolKey);
                return null;
            }
            return PooledList[poolKey].GetPooledObject();
        }

        /// <summary>
        /// プール登録時に渡されたオブジェクトを指定して、オブジェクトを取得する。
        /// elasticGet フラグをTrueにすると、プール登録がされていない場合は、
        /// プール登録を自動的に行い、オブジェクトを取得する。(プール数は１)
        /// </summary>
        /// <param name="obj">プール登録時に渡されたオブジェクトを指定</param>
        /// <param name="elasticGet">プール登録が必要か？</param>
        /// <returns></returns>
        public GameObject GetByObj(GameObject obj,bool elasticGet = true){
            if(obj == null){
                Debug.LogError("GameObject in requested param for ElasticObjectPooler.Pool() was null.");
            }

            int poolKey = GetPoolKeyFromObject(obj);
            // With elasticGet, an unregistered prefab gets a new pool of one growable copy with no
            // audio.
            if(elasticGet && poolKey == 0){
                poolKey = ++_poolKey;
                PooledList[poolKey] = CreateChild(poolKey,obj,1,true,null,.5f,null);
            }

            if(poolKey == 0){
                Debug.Log("UnPooled Object has requested to GetByObj() with elasticGet=false. Object Name :" + obj.name);
                return null;
            }

            return GetByKey(poolKey);
        }

        /// <summary>
        /// Linear scan that compares each pool's source object by reference; it returns 0 when none
        /// matches.
        /// </summary>
        public int GetPoolKeyFromObject(GameObject Obj){
            int poolKey = 0;
            foreach (var kvp in PooledList){
                if (kvp.Value.PooledObject == Obj){
                    poolKey = kvp.Key;
                }    
            }
            return poolKey;
        }

        ObjectPoolerChild CreateChild(int poolKey,GameObject targetObj,int poolAmount = 10,bool willGrow = true,
                                       AudioClip audio = null,float volume = .5f,
                                       UnityEngine.Audio.AudioMixerGroup mixerGroup = null){

            // Container named key_prefab_Pooler under this pooler; the copies are created under
            // it.
            GameObject GO = new GameObject(poolKey + "_" + targetObj.name + "_Pooler");
            GO.transform.parent = transform;

            ObjectPoolerChild objPooler = GO.AddComponent<ObjectPoolerChild>();
            objPooler.PooledObject = targetObj;
            objPooler.PooledAmount = poolAmount;
            objPooler.WillGrow = willGrow;
            objPooler.Audio = audio;
            objPooler.Volume = volume;
            objPooler.AudioMixerGroup = mixerGroup;
            // Prepare has to come after the fields are set, because it instantiates PooledAmount
            // copies using that audio setup.
            objPooler.Prepare();
            return objPooler;
        }

        public void DisableAllByKey(int poolKey){
            if(poolKey == 0 || ! PooledList.ContainsKey(poolKey)){
                Debug.LogError("Unknown poolKey has requested to DisableAllByKey(). poolKey:" + poolKey);
                return;
            }

            // Only deactivates; the copies keep their in-use flags.
            foreach (KeyValuePair<int, GameObject> kvp in PooledList[poolKey].GetAllPooledObjects()){
                kvp.Value.SetActive(false);
            }            
        }
    }

    /// <summary>
    /// One pool for a single source prefab; each copy is stored under a sequence number together
    /// with its ObjectUsingFlag component.
    /// </summary>
    public class ObjectPoolerChild : SerializedMonoBehaviour
    {

        public GameObject PooledObject;
        public int PooledAmount = 10;
        public bool WillGrow = true;
        public AudioClip Audio;
        public float Volume = .5f;
        public UnityEngine.Audio.AudioMixerGroup AudioMixerGroup;

        Dictionary<int, GameObject> pooledObjects = new Dictionary<int, GameObject>();
        Dictionary<int, ObjectUsingFlag> pooledObjUsingFlags = new Dictionary<int, ObjectUsingFlag>();

        /// <summary>
        /// Reading PoolSeq increments the counter first, so each read gives a new number starting
        /// at 1.
        /// </summary>
        int _poolSeq;
        int PoolSeq{
            get {
                return ++_poolSeq;
            }
        }

        public void Prepare(){
            for (var i = 0; i < PooledAmount; i++){
                InstantiateEffect();
            }
        }

        public void AddAmountOfPool(int amount){
            PooledAmount += amount;
            for (var i = 0; i < amount; i++){
                InstantiateEffect();
            }            
        }

        public GameObject GetPooledObject(){
            GameObject retObj = null;
            // Takes the first copy not in use, in dictionary order, and marks it in use before
            // returning it.
            foreach (KeyValuePair<int, GameObject> kvp in pooledObjects){
                if(! pooledObjUsingFlags[kvp.Key].IsUsing){
                    retObj = kvp.Value;
                    pooledObjUsingFlags[kvp.Key].IsUsing = true;
                    break;
                }
            }

            // もし、使用されているオブジェクトしか無い場合
            // Poolの数を増やしてオブジェクトを使用する。(WillGrow フラグオン)
            if (retObj == null && WillGrow){
                // The new copy is marked through its own ObjectUsingFlag, which is the same
                // component InstantiateEffect stored in pooledObjUsingFlags.
                retObj = InstantiateEffect();
                retObj.GetComponent<ObjectUsingFlag>().IsUsing = true;
            }

            return retObj;
        }

        public Dictionary<int, GameObject> GetAllPooledObjects(){
            return pooledObjects;
        }

        GameObject InstantiateEffect(){
            // The source is switched off around Instantiate so the copy is created inactive and
            // its components only wake when it is activated; the source is then set active again.
            PooledObject.SetActive(false);
            GameObject InsObj = Instantiate(PooledObject,transform);
            PooledObject.SetActive(true);

            ObjectUsingFlag OUF = InsObj.AddComponent<ObjectUsingFlag>();

            if (Audio != null){
                AudioSource AS = InsObj.AddComponent<AudioSource>();
                // With playOnAwake the clip starts when the copy is activated; it bypasses effects
                // and reverb zones and goes out through the given mixer group.
                AS.playOnAwake = true;
                AS.bypassEffects = true;
                AS.bypassListenerEffects = true;
                AS.bypassReverbZones = true;
                AS.volume = Volume;
                AS.clip = Audio;
                AS.outputAudioMixerGroup = AudioMixerGroup;
            }

            // Copies are named after the prefab plus their sequence number, e.g. the third copy is
            // named prefab name_3.
            int poolSeq = PoolSeq;
            pooledObjects.Add(poolSeq, InsObj);
            pooledObjUsingFlags.Add(poolSeq,OUF);
            InsObj.name = PooledObject.name + "_" + poolSeq;

            return InsObj;
        }
    }
}
