/*
 * Pairs a damage number with the kind of outcome the damage causes. The enum values are spaced 0,
 * 20, 40, 50.
 */
namespace GameModels.Unit
{
    public class Damage
    {
        public int DamageNum;
        public DamageAffectTypeEnum DamageAffectType;
        public Damage(int damageNum, DamageAffectTypeEnum damageAffectType)
        {
            DamageNum = damageNum;
            DamageAffectType = damageAffectType;
        }
        public enum DamageAffectTypeEnum //ダメージによって起こるイベント
        {
            Hit = 0,
            Guarded = 20,
            NoDamage = 40, //完全にダメージ無効
            Disabled = 50, //スキル無効
        }
    }
}
