/*
 * Plays the same looping animation on every Spine skeleton in anims, switched by a Standby button
 * and a Walk button; Start shows Standby before it wires the buttons.
 */
using System.Collections.Generic;
using Sirenix.OdinInspector;
using Spine.Unity;
using UnityEngine;
using UnityEngine.UI;

public class UnitDisplayAnimation : SerializedMonoBehaviour
{
    [SerializeField]
    public List<SkeletonAnimation> anims;

    public Button WalkButton;
    public Button StandbyButton;

    

    public void Standby()
    {
        foreach (var anim in anims)
        {
            // Each skeleton needs an animation with this exact name; an empty list does nothing.
            anim.AnimationState.SetAnimation(
                0, "Standby", true);
            anim.skeleton.SetToSetupPose();
        }
    }

    public void Walk()
    {
        foreach (var anim in anims)
        {
            anim.AnimationState.SetAnimation(
                0, "Walk", true);
            anim.skeleton.SetToSetupPose();
        }
        
    }
    
    
    void Start()
    {
        Standby();
        
        StandbyButton.onClick.AddListener(Standby);
        WalkButton.onClick.AddListener(Walk);
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
