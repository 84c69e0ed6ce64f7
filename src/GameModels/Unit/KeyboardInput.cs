/*
 * Keyboard input. SetSkill and SetMagic register ids under new sequence numbers, and the avoid and
 * guard setters store single ids. InputUpdate polls the keys on each call: it sets a move value,
 * the pressed flags for skill slots 1 to 5, avoid, and a guard flag that fires once per press.
 */
using Unity.VisualScripting;
using UnityEngine;

namespace GameModels.Unit
{
public class KeyboardInput : AbstractInput
{
    
    /// <summary>
    /// Sequence ids start at 1, so the first registered skill pairs with Space, the second with R,
    /// and so on.
    /// </summary>
    public override void SetSkill(int skillId)
    {
        // Add throws on an existing key, so SetSkill must run before InputUpdate first writes
        // slots 1 to 5 through the indexer.
        int tmpSeqId = _incrementedSkillSeqId;
        this.SkillList.Add(tmpSeqId, skillId);
        this.InputSkill.Add(tmpSeqId,false);
    }
    
    public override void SetMagic(int skillId)
    {
        int tmpSeqId = _incrementedMagicSeqId;
        this.MagicList.Add(tmpSeqId, skillId);
        this.InputMagic.Add(tmpSeqId,false);
    }
    public override void SetAvoidSkill(int skillId)
    {
        this.AvoidSkill =skillId;
    }
    public override void SetGuardSkill(int skillId)
    {
        this.GuardSkill =skillId;
    }
    public override void InputUpdate()
    {
        {
            //移動キー
            if (Input.GetKey(KeyCode.A))
            {
                // Keys are checked in the order A, F, S, D, so if A and D are both held, the move
                // value is -2.
                this.InputMove =-2;
            }
            else if (Input.GetKey(KeyCode.F))
            {
                this.InputMove =2;
            }
            else if (Input.GetKey(KeyCode.S))
            {
                this.InputMove =-1;
            }
            else if (Input.GetKey(KeyCode.D))
            {
                this.InputMove =1;
            }else
            {
                this.InputMove =0;
            }

            //攻撃キー
            if (Input.GetKey(KeyCode.Space))
            {
                // The indexer adds or overwrites, so slots 1 to 5 exist after the first update
                // even if fewer skills were registered.
                this.InputSkill[1] = true;
            }
            else
            {
                this.InputSkill[1] = false;
            }
            if (Input.GetKey(KeyCode.R))
            {
                this.InputSkill[2] = true;
            }
            else
            {
                this.InputSkill[2] = false;
            }

            if (Input.GetKey(KeyCode.E))
            {
                this.InputSkill[3] = true;
            }
            else
            {
                this.InputSkill[3]= false;
            }

            if (Input.GetKey(KeyCode.W))
            {
                this.InputSkill[4] = true;
            }
            else
            {
                this.InputSkill[4] = false;
            }

            if (Input.GetKey(KeyCode.Q))
            {
                this.InputSkill[5] = true;
            }
            else
            {
                this.InputSkill[5] = false;
            }
            if (Input.GetKey(KeyCode.V))
            {
                this.InputAvoid = true;
            }
            else
            {
                this.InputAvoid = false;
            }
             if (Input.GetKey(KeyCode.G))
            {
                // InputGuard is true only on the first update that G is held. InputGuarding stays
                // true until G is released, and the release clears both flags.
                if(!this.InputGuarding)
                {
                    this.InputGuard = true;
                    this.InputGuarding = true;
                }else 
                {
                    this.InputGuard = false;
                }
            }
            else
            {
                this.InputGuard = false;
                this.InputGuarding = false;
            }
        }

     
       }
}
}
