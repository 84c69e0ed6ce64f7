/*
 * Damage-receiver contract: Initialize binds a UnitCore, SetState toggles damageability, two
 * update hooks step it, and Damage arrives via ApplyDamage, Interrupt or KnockBack.
 */
namespace GameModels.Unit
{
    public interface IDamageable
    {
        bool IsDamageable();
        void SetState(bool isDamageable);
        void Initialize(UnitCore unitCore);
        void DamageReceiverUpdate();
        void DamageReceiverFixedUpdate();
        int ApplyDamage(Damage damage);
        void Interrupt(Damage damage);
        void KnockBack(float knockBackPower, float forcePosition, float knockUpPowerDamage, Damage damage);
    }
}
