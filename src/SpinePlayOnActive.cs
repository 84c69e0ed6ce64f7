/*
 * On each enable, plays AnimName once on track 0 and deactivates the object when it completes.
 */
using UnityEngine;
using Spine;
using Spine.Unity;

public class SpinePlayOnActive : MonoBehaviour
{
    public string AnimName = "animation";
    public SkeletonAnimation SkeletonAnimation;
    public virtual void OnEnable()
    {
        Spine.TrackEntry trackEntry = SkeletonAnimation.AnimationState.SetAnimation(0, AnimName, false);
        // Resets the skeleton to its setup pose, so a repeated enable does not start from the pose
        // left by the last play.
        SkeletonAnimation.skeleton.SetToSetupPose();
        trackEntry.Complete += AttackOnSpineComplete;

    }
    public virtual void AttackOnSpineComplete(TrackEntry trackEntry)
    {
        gameObject.SetActive(false);
    }
}
