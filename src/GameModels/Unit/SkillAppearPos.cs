/*
 * Places a spawned skill object relative to its unit or its target. AdjustAll runs the three steps
 * in the order they depend on: reparent for AddToSelf, mirror the offset for units facing
 * negative, then write the world or local position. The rotation, scale and angle helpers work on
 * their own, each driven by a flip flag and unitDirection. In those helpers any negative direction
 * means the mirrored facing.
 */
using UnityEngine;

namespace GameModels.Unit
{
    public static class SkillAppearPos
    {
        /// ------------------------------------------------------
        /// <summary>
        ///  攻撃位置の設定
        /// </summary>
        /// <param name="gameObject"></param>
        /// <param name="dependsOn"></param>
        /// <param name="offsetPosition"></param>
        /// <param name="offsetRotation"></param>
        /// <param name="unitCore"></param>
        /// <param name="selfPosition"></param>
        /// <param name="flipPosX"></param>
        /// <param name="flipPosY"></param>
        /// <param name="unitDirection"></param>
        /// <param name="parentObj"></param>
        /// <param name="targetObj"></param>
        /// ------------------------------------------------------
        public static void AdjustAll(GameObject gameObject,
            Enums.SkillAppearPosDependency dependsOn,
            Vector3 offsetPosition,
            Vector3 offsetRotation,
            UnitCore unitCore,
            Vector3 selfPosition,
            bool flipPosX,
            bool flipPosY,
            int unitDirection,
            GameObject parentObj = null,
            GameObject targetObj = null)
        {
            // Parenting comes first because the AddToSelf position below is written as a local
            // position relative to the new parent.
            AdjustObjectDependency(gameObject, dependsOn, unitCore, parentObj);
            // The returned vector replaces the local copy; Vector3 is a struct, so the caller's
            // offset is unchanged.
            offsetPosition = AdjustOffsetAsDirection(offsetPosition, flipPosX, flipPosY, unitDirection, dependsOn);
            AdjustObjectPos(gameObject, dependsOn, offsetPosition, selfPosition, targetObj);
        }

        /// ------------------------------------------------------
        /// <summary>
        /// Offset位置を向き・場所に合わせて変更する処理
        /// </summary>
        /// <param name="offsetPosition">オフセット位置</param>
        /// <param name="flipPosX">オフセットを左右反転するか</param>
        /// <param name="flipPosY">オフセットを上下反転するか</param>
        /// <param name="unitDirection"></param>
        /// <param name="dependsOn">オフセット位置の依存先</param>
        /// ------------------------------------------------------
        public static Vector3 AdjustOffsetAsDirection(Vector3 offsetPosition, bool flipPosX, bool flipPosY,
            int unitDirection, Enums.SkillAppearPosDependency dependsOn)
        {
            // AddToSelf offsets come back unflipped whatever the flags; for the other modes x and
            // y are each negated when their own flag is set and unitDirection is negative.
            if (dependsOn == Enums.SkillAppearPosDependency.AddToSelf)
            {
                return offsetPosition;
            }

            // Offset (1.5, 2, 0) with only flipPosX set and direction -1 becomes (-1.5, 2, 0); a
            // direction of 0 or above leaves it as is.
            if (flipPosX && unitDirection < 0)
            {
                offsetPosition.x = offsetPosition.x * -1;
            }

            if (flipPosY && unitDirection < 0)
            {
                offsetPosition.y = offsetPosition.y * -1;
            }

            return offsetPosition;
        }

        /// ------------------------------------------------------
        /// <summary>
        /// Offset回転角度を向き・場所に合わせて変更する処理
        /// </summary>
        /// <param name="offsetRotation">オフセット回転角度</param>
        /// <param name="flipRotZ">回転角度を180度回転するか</param>
        /// <param name="unitDirection"></param>
        /// ------------------------------------------------------
        public static Vector3 AdjustOffsetRotationAsDirection(Vector3 offsetRotation, bool flipRotZ, int unitDirection)
        {
            // Only z is mirrored, by negating it: 30 becomes -30 when flipRotZ is set and the
            // direction is -1 or lower.
            if (flipRotZ && unitDirection <= -1)
            {
                offsetRotation.z = offsetRotation.z * -1;
            }

            return offsetRotation;
        }

        /// ------------------------------------------------------
        /// <summary>
        /// 攻撃用オブジェクトの親を変更する。大まかな設置場所を決まる
        /// </summary>
        /// <param name="gameObject">攻撃オブジェクト</param>
        /// <param name="dependsOn">オフセット位置の依存先</param>
        /// <param name="unitCore"></param>
        /// <param name="parentObj"></param>
        /// ------------------------------------------------------
        public static void AdjustObjectDependency(GameObject gameObject,
            Enums.SkillAppearPosDependency dependsOn, UnitCore unitCore, GameObject parentObj = null)
        {
            switch (dependsOn)
            {
                // スキル生成時の親をユニットにする
                case Enums.SkillAppearPosDependency.AddToSelf:
                    // With worldPositionStays false the object keeps its local position, rotation
                    // and scale, so they now apply relative to the unit.
                    gameObject.transform.SetParent(unitCore.transform, false);
                    break;
                // The independent modes leave the parent as it is.
                case Enums.SkillAppearPosDependency.Independ:
                    break;
                case Enums.SkillAppearPosDependency.IndependTargetPos:
                    break;
                case Enums.SkillAppearPosDependency.IndependSelfPos:
                    break;
            }
        }

        /// ------------------------------------------------------
        /// <summary>
        /// 攻撃オブジェクトのスケールを、右向きか左向きかによって変更。LAndRによって変換する。
        /// </summary>
        /// <param name="gameObject">攻撃オブジェクト</param>
        /// <param name="flipScaleX">スケールを反転するか</param>
        /// <param name="unitDirection"></param>
        /// ------------------------------------------------------
        public static void AdjustObjectScaleAsDirection(GameObject gameObject, bool flipScaleX, int unitDirection)
        {
            // With the flag off the scale is never changed.
            if (!flipScaleX)
            {
                return;
            }
            
            // 向きと違っていたらFlip
            if ((unitDirection <= -1 && gameObject.transform.lossyScale.x > 0) || 
                (unitDirection >= 1 && gameObject.transform.lossyScale.x < 0))
            {
                FlipScale(gameObject);
            }
        }

        /// ------------------------------------------------------
        /// <summary>
        /// 攻撃オブジェクトのポジションを、正式に適用する場所に変更する
        /// </summary>
        /// <param name="gameObject">攻撃オブジェクト</param>
        /// <param name="dependsOn">オフセット位置の依存先</param>
        /// <param name="Offset">オフセット位置</param>
        /// <param name="selfPosition"></param>
        /// <param name="targetObj"></param>
        /// ------------------------------------------------------
        public static void AdjustObjectPos(GameObject gameObject,
            Enums.SkillAppearPosDependency dependsOn, Vector3 Offset, Vector3 selfPosition, GameObject targetObj = null)
        {
            Vector3 position;
            switch (dependsOn)
            {
                // スキル生成時の親をPoolにする
                case Enums.SkillAppearPosDependency.Independ:
                    // Independ takes the offset as an absolute world position.
                    gameObject.transform.position = Offset;
                    break;
                // スキル生成時の親をユニットにする
                case Enums.SkillAppearPosDependency.AddToSelf:
                    // AddToSelf writes the offset as a local position under the parent set by
                    // AdjustObjectDependency.
                    gameObject.transform.localPosition = Offset;
                    break;
                case Enums.SkillAppearPosDependency.IndependTargetPos:
                    // スキル生成時の親をPoolの敵オブジェクト下にする
                    if (targetObj != null)
                    {
                        // A target at (5, 0, 0) with offset (-1, 2, 0) lands at (4, 2, 0); Unity's
                        // overloaded null check also sends a destroyed target to the selfPosition
                        // fallback.
                        position = new Vector3
                        {
                            x = targetObj.transform.position.x + Offset.x,
                            y = targetObj.transform.position.y + Offset.y,
                            z = targetObj.transform.position.z + Offset.z
                        };
                    }
                    else // もしターゲットがいなければ自分の位置をベースに調整する
                    {
                        position = new Vector3
                        {
                            x = selfPosition.x + Offset.x,
                            y = selfPosition.y + Offset.y,
                            z = selfPosition.z + Offset.z
                        };
                    }

                    // Both branches write a world position, so any parent has no effect on where
                    // the object lands.
                    gameObject.transform.position = position;
                    break;
                // スキル生成時の親をPoolのユニットオブジェクト下にする
                case Enums.SkillAppearPosDependency.IndependSelfPos:
                    // selfPosition is a value passed in rather than read from the unit, so it
                    // reflects the moment the caller sampled it.
                    position = new Vector3
                    {
                        x = selfPosition.x + Offset.x,
                        y = selfPosition.y + Offset.y,
                        z = selfPosition.z + Offset.z
                    };
                    gameObject.transform.position = position;
                    break;
            }
        }

        /// ------------------------------------------------------
        /// <summary>
        /// 攻撃オブジェクトの角度を変更する
        /// </summary>
        /// <param name="gameObject">攻撃オブジェクト</param>
        /// <param name="Offset">オフセット回転角度</param>
        /// ------------------------------------------------------
        public static void AdjustObjectAngle(GameObject gameObject, Vector3 Offset)
        {
            // Angles are Euler degrees set as the local rotation, so under a parent they add to
            // the parent's rotation.
            var rotation = new Vector3
            {
                x = Offset.x,
                y = Offset.y,
                z = Offset.z
            };
            gameObject.transform.localRotation = Quaternion.Euler(rotation);
        }

        /// ------------------------------------------------------
        /// <summary>
        /// 攻撃オブジェクトの向きを左右で反転する処理
        /// </summary>
        /// <param name="gameObject">攻撃オブジェクト</param>
        /// ------------------------------------------------------
        private static void FlipScale(GameObject gameObject)
        {
            // Only the local x is negated while y and z are kept, so calling this twice restores
            // the original scale.
            gameObject.transform.localScale = new Vector3(gameObject.transform.localScale.x * -1,
                gameObject.transform.localScale.y,
                gameObject.transform.localScale.z);
        }
    }
}
