/*
 * Turns held keyboard keys into the input state that AbstractInput exposes, read once per call to
 * InputUpdate. SetSkill and SetMagic register skills first, and each stores the skill id and its
 * pressed flag under the same sequence id. Avoid and guard each take a single skill id. Each
 * InputUpdate call overwrites the move value, five skill flags, avoid and the guard pair from the
 * current key state. Only the guard's held flag carries over from one update to the next.
 */
using UnityEngine;

namespace GameModels.Unit
{
    /// ------------------------------------------------------
    /// <summary>
    ///     キーボード入力
    /// </summary>
    /// ------------------------------------------------------
    public class KeyboardInput2 : AbstractInput
    {
        /// ------------------------------------------------------
        /// <summary>
        /// 通常スキル設定
        /// </summary>
        /// <param name="skillId">マスタデータのスキルId</param>
        /// ------------------------------------------------------
        public override void SetSkill(int skillId)
        {
            // SkillList and InputSkill share this id, so a skill's pressed flag is found by its
            // sequence id; it starts unpressed.
            var id = _incrementedSkillSeqId;
            SkillList.Add(id, skillId);
            InputSkill.Add(id, false);
        }

        /// ------------------------------------------------------
        /// <summary>
        /// マジックスキル設定
        /// </summary>
        /// <param name="skillId">マスタデータのスキルId</param>
        /// ------------------------------------------------------
        public override void SetMagic(int skillId)
        {
            // Same pairing as SetSkill, kept in MagicList and InputMagic under the magic sequence
            // id.
            var id = _incrementedMagicSeqId;
            MagicList.Add(id, skillId);
            InputMagic.Add(id, false);
        }

        /// ------------------------------------------------------
        /// <summary>
        /// 回避スキル設定
        /// </summary>
        /// <param name="skillId">マスタデータのスキルId</param>
        /// ------------------------------------------------------
        public override void SetAvoidSkill(int skillId)
        {
            AvoidSkill = skillId;
        }

        /// ------------------------------------------------------
        /// <summary>
        /// ガードスキル設定
        /// </summary>
        /// <param name="skillId">マスタデータのスキルId</param>
        /// ------------------------------------------------------
        public override void SetGuardSkill(int skillId)
        {
            GuardSkill = skillId;
        }

        /// ------------------------------------------------------
        /// <summary>
        ///     入力更新
        /// </summary>
        /// ------------------------------------------------------
        public override void InputUpdate()
        {
            // The first matching key wins in this order, so J beats = beats K beats L: J gives -2,
            // = gives 2, K gives -1, L gives 1, and no key gives 0.
            if (Input.GetKey(KeyCode.J))
            {
                InputMove = -2;
            }
            else if (Input.GetKey(KeyCode.Equals))
            {
                InputMove = 2;
            }
            else if (Input.GetKey(KeyCode.K))
            {
                InputMove = -1;
            }
            else if (Input.GetKey(KeyCode.L))
            {
                InputMove = 1;
            }
            else
            {
                InputMove = 0;
            }

            // Keys N, U, I, O and P drive the pressed flags stored under ids 1 to 5 in that order,
            // each true only while its key is held.
            if (Input.GetKey(KeyCode.N))
            {
                InputSkill[1] = true;
            }
            else
            {
                InputSkill[1] = false;
            }

            if (Input.GetKey(KeyCode.U))
            {
                InputSkill[2] = true;
            }
            else
            {
                InputSkill[2] = false;
            }

            if (Input.GetKey(KeyCode.I))
            {
                InputSkill[3] = true;
            }
            else
            {
                InputSkill[3] = false;
            }

            if (Input.GetKey(KeyCode.O))
            {
                InputSkill[4] = true;
            }
            else
            {
                InputSkill[4] = false;
            }

            if (Input.GetKey(KeyCode.P))
            {
                InputSkill[5] = true;
            }
            else
            {
                InputSkill[5] = false;
            }

            if (Input.GetKey(KeyCode.M))
            {
                InputAvoid = true;
            }
            else
            {
                InputAvoid = false;
            }

            // Guard fires only on the first update that H is held, and InputGuarding remembers the
            // hold; holding H for three updates gives InputGuard true, false, false.
            if (Input.GetKey(KeyCode.H))
            {
                if (!InputGuarding)
                {
                    InputGuard = true;
                    InputGuarding = true;
                }
                else
                {
                    InputGuard = false;
                }
            }
            else
            {
                // Releasing H clears both flags, so the next press fires InputGuard again.
                InputGuard = false;
                InputGuarding = false;
            }
        }
    }
}
