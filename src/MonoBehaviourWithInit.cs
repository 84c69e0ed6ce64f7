/*
 * Adds a one-time Init hook: InitIfNeeded calls Init and sets the flag only after Init returns.
 */
using UnityEngine;
using Sirenix.OdinInspector;

public class MonoBehaviourWithInit : SerializedMonoBehaviour
{
    private bool _isInitialized;
    public void InitIfNeeded()
    {
        if (_isInitialized) return;
        Init();
        _isInitialized = true;
    }

    protected virtual void Init() { }

    protected virtual void Awake()
    {
    }
}
