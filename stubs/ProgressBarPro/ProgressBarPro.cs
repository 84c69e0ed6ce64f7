// Stand-in for Progress Bar Pro's ProgressBarPro component: keeps its fill value, clamped to 0..1.
using UnityEngine;

public class ProgressBarPro : MonoBehaviour
{
    [SerializeField] float m_value = 1f;

    public float Value
    {
        get => m_value;
        set => m_value = Mathf.Clamp01(value);
    }

    public void SetValue(float value) => Value = value;
}
