/*
 * Serializable settings for placing an effect prefab: what it is positioned relative to, an offset
 * and rotation, and flags for mirroring position, scale and Z rotation. The base constructor turns
 * on the X-scale, X-position and Z-rotation flips by default. The subclasses add timing fields for
 * a single start or an on/off window.
 */
using UnityEngine;

namespace GameModels.Unit
{
    [System.Serializable]
    public class EffectClassBase
    {

        [SerializeField]
        public GameObject EffectPrefab;
        public Enums.SkillAppearPosDependency DependsOn;
        public Vector3 OffsetPosition;
        public Vector3 Rotation;
        public bool FlipPosY;
        public bool FlipScaleX;
        public bool FlipPosX;
        public bool FlipRotZ;

        public EffectClassBase(){
            FlipScaleX = true;
            FlipPosX = true;
            FlipRotZ = true;
        }
    }

    public class EffectClass : EffectClassBase
    {

    }


    public class EffectOnTimerClass : EffectClassBase
    {
        public float StartTiming;
        public bool alreadyPlayed;

        public EffectOnTimerClass(){
        }
    }

    public class EffectOnTimerToggleClass : EffectClassBase
    {
        public float ToggleOnTiming;
        public float ToggleOffTiming;
        public bool IsToggleOn;

        public EffectOnTimerToggleClass(){
        }
    }
}
