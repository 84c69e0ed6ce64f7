/*
 * Internal contract of walk, run, stop, attack and integer-id skill commands.
 */
using UnityEngine;

internal interface IControllable
{
    void WalkLeft();
    void RunLeft();
    void WalkRight();
    void RunRight();
    void StopMoving();
    void Attack();
    void Skill(int SkillId);
}
