/*
 * Base for support effects. SetParam stores the card entry, the average level and the sound
 * manager; SetPos moves the object; ExecuteBase activates it before calling the overridable
 * Execute.
 */
using Sirenix.OdinInspector;
using UnityEngine;

public class SupportEffect_Base : SerializedMonoBehaviour
{
    protected MstSupportCardEntity _mstSupportCard;
    protected Veldarex.Ixveto.Utility.SEManager SEManager;
    protected float _avgLevel;

    public virtual void SetParam(MstSupportCardEntity mstSupportCard, float avgLevel)
    {
        _mstSupportCard = mstSupportCard;
        _avgLevel = avgLevel;
        SEManager = Veldarex.Ixveto.Utility.SEManager.Instance;
    }

    public virtual void SetPos(Vector3 pos)
    {
        transform.position = pos;
    }

    public virtual void ExecuteBase()
    {
        gameObject.SetActive(true);
        Execute();
    }

    public virtual void Execute()
    {
    }
}
