/*
 * Serializable audio clip with a volume the Inspector limits to 0–1, defaulting to 0.5; AudioClass
 * adds nothing to its base.
 */
using UnityEngine;

namespace GameModels.Unit
{
    [System.Serializable]
    public class AudioClassBase
    {
        [SerializeField] public AudioClip AudioClip;
        [Range(0, 1)] public float Volume = 0.5f;
    }

    [System.Serializable]
    public class AudioClass : AudioClassBase
    {
    }
}
