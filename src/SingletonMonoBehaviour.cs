/*
 * Gives each T one shared instance. Instance finds an object of type T in the loaded scenes, runs
 * its one-time Init and caches it in a static field, and Awake destroys the GameObject of any
 * other copy.
 */
using UnityEngine;

public class SingletonMonoBehaviour<T> : MonoBehaviourWithInit where T : MonoBehaviourWithInit
{
    private static T _instance;

    public static T Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = (T)FindObjectOfType(typeof(T));

                if (_instance == null)
                {
                    Debug.Log("Couldn't find " + typeof(T));
                }
                else
                {
                    _instance.InitIfNeeded();
                }
            }
            return _instance;
        }
    }

    /// <summary>
    /// Awake は、ルート配下のすべてのゲームオブジェクトが生成された時点で実行される。
    /// シーン上にアセットが呼ばれて最初に実行されるメソッド。
    /// </summary>
    protected sealed override void Awake()
    {
        // Reading Instance here triggers the lookup and Init, so the surviving object is
        // initialized no later than its own Awake.
        if (this == Instance)
        {
            return;
        }
        Destroy(gameObject);
    }
}
