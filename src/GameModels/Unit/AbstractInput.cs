/*
 * Holds one unit's input state: a move value, attack, avoid, guard and target-lock flags, and
 * skill and magic tables keyed by sequence ids. Every virtual method is empty, so a subclass
 * supplies the behaviour. A subclass registers skills through the Set methods, then refreshes the
 * flags by calling InputUpdate.
 */
using System.Collections.Generic;
using UnityEngine;

namespace GameModels.Unit
{
public class AbstractInput: MonoBehaviour
{

   
    //manager.csでhandling trainsiton関数で移動方向定数で移動先判定。動く方向とは使われ方が違う。
    
    public int InputMove { get; set; }
    public bool InputAttack { get; set; }
    public bool InputAvoid { get; set; }
    public bool InputGuard { get; set; }
    public bool InputGuarding { get; set; }
    public int InputTargetLock { get; set; }

    protected int _skillSeqId;
    protected int _magicSeqId;
   
    /// <summary>
    /// InputSkill and SkillList share keys: each sequence id maps to a pressed flag in one and to a
    /// skill id in the other.
    /// </summary>
    public Dictionary<int, bool> InputSkill = new Dictionary<int, bool>();
    public Dictionary<int, int> SkillList = new Dictionary<int, int>();
    public Dictionary<int, bool> InputMagic = new Dictionary<int, bool>();
    public Dictionary<int, int> MagicList = new Dictionary<int, int>();
    

    /// <summary>
    /// Each read increments the field before returning it, so successive reads from a fresh object
    /// give 1, 2, 3. The empty setter discards any assigned value.
    /// </summary>
    protected int _incrementedSkillSeqId
    {
        get => ++this._skillSeqId;
        set { }
    }
    protected int _incrementedMagicSeqId
    {
        get => ++this._magicSeqId;
        set { }
    }
    
        public int AvoidSkill { get;  set; }
    public int GuardSkill { get;  set; }
    public virtual void InputInitialize(UnitCore unitCore)
    {
    }
    public virtual void InputPostInitialize()
    {
    }
    public virtual void SetSkill(int skillId)
    {
    }
    public virtual void SetMagic(int skillId)
    {
    }
    public virtual void SetAvoidSkill(int skillId)
    {

    }
    public virtual void SetGuardSkill(int skillId)
    {
    }
    public virtual void InputUpdate() {
    
    }
    public virtual void EnableInput() { }
    public virtual void DisableInput() { }
    public virtual void ResetInput() { }
}
}
