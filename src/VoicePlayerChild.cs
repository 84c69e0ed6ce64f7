/*
 * Links one unit to the AudioSource its voice lines play on.
 */
using GameModels.Unit;
using UnityEngine;

public class VoicePlayerChild : MonoBehaviour
{
    [SerializeField]
    public AudioSource AudioSource;

    public UnitCore UnitCore;
}
