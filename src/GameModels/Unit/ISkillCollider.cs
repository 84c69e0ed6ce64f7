/*
 * Contract for a skill's 2D hit area that callers start, position and end; OnTriggerEnter2D
 * matches Unity's trigger message signature.
 */
using UnityEngine;

namespace GameModels.Unit
{
    public interface ISkillCollider
    {
        void EndCollider();
        void AdjustColliderPos(Vector3 position, int direction, Vector3 targetPos, Vector3 weaponPos);
        void StartCollider();
        void PlayOnHitEffect(Collider2D collider);
        void OnTriggerEnter2D(Collider2D collider);
    }
}
