using UnityEngine;

namespace GameModels.Unit
{
    public class AudioClassBase
    {
        [SerializeField] public AudioClip AudioClip;
        [Range(0, 1)] public float Volume = 0.5f;
    }

    public class AudioClass : AudioClassBase
    {
    }
}
