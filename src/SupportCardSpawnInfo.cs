/// <summary>
/// 戦闘に持ち込んだサポートカードの情報（生成済みのカードとそのマスター）
/// </summary>
public class SupportCardSpawnInfo
{
    public SupportCardBase SupportCardBase;
    public MstSupportCardEntity MstSupportCardEntity;

    /// <summary>
    /// Stores both references exactly as given, pairing a spawned card with its master entry. Both
    /// fields stay public and can be reassigned later.
    /// </summary>
    public SupportCardSpawnInfo(SupportCardBase supportCardBase, MstSupportCardEntity mstSupportCardEntity)
    {
        SupportCardBase = supportCardBase;
        MstSupportCardEntity = mstSupportCardEntity;
    }
}
