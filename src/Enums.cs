/// <summary>
/// Groups the program's enumerations in one static class, so each is reached as Enums.Name. Most of
/// them set explicit values in steps of ten, which leaves gaps between members. InstrumentType,
/// AttackType, Locale, BuffIcon, PromDirectionType and VsAuraType count up by one from zero
/// instead. Casting a member to int yields its number, so editing a value changes what such casts
/// produce.
/// </summary>
public static class Enums
{
    public enum TeamColor
    {
        /// <summary>
        /// TeamBlue takes the default 0, so an unset TeamColor reads as TeamBlue.
        /// </summary>
        TeamBlue,
        TeamRed = 10,
        TeamYellow = 20,
    }

    public enum Element
    {
        Normal,
        Fire = 10,
        Water = 20,
        Nature = 30,
    }

    public enum Season
    {
        None,
        Fall = 10,
        Winter = 20,
        Spring = 30,
        Summer = 40,
    }

    public enum InstrumentType
    {
        /// <summary>
        /// These members have no explicit values, so they run from None = 0 to Bell = 11.
        /// </summary>
        None,
        Flute,
        Trumpet,
        Sax,
        Horn,
        Trombone,
        Euphonium,
        Tuba,
        SnareDrum,
        BassDrum,
        Cymbal,
        Bell,
    }

    public enum Formation
    {
        None,
        Front = 10,
        Back = 20,
        Mid = 30,
        Random = 40,
    }

    public enum AbilityType
    {
        None,
        /// <summary>
        /// Values climb by ten, from Power = 10 to GoldDefense = 130.
        /// </summary>
        Power = 10,
        HP = 20,
        Defense = 30,
        Penetration = 40,
        Walk = 50,
        BlueAttack = 60,
        BlueDefense = 70,
        RedAttack = 80,
        RedDefense = 90,
        BlackAttack = 100,
        BlackDefense = 110,
        GoldAttack = 120,
        GoldDefense = 130,
    }

    public enum Aura
    {
        None,
        Blue = 10,
        Red = 20,
        Black = 30,
        Gold = 40,
    }

    public enum AttackType
    {
        /// <summary>
        /// These members are unnumbered, running from Attack = 0 to Heal = 3.
        /// </summary>
        Attack,
        Buff,
        Debuff,
        Heal,
    };

    public enum SkillAppearPosDependency
    {
        Independ,
        AddToSelf = 10,
        /// <summary>
        /// IndependTargetPos and IndependSelfPos continue from AddToSelf, so they take 11 and 12.
        /// </summary>
        IndependTargetPos,
        IndependSelfPos
    };

    public enum AttackTargetType
    {
        Single,
        Multiple = 10,
    }

    public enum UnitDivision
    {
        Character,
        Monster = 10,
        Mascot = 20,
        Spawner = 30,
        SubFlag = 40,
    }

    public enum Animation
    {
        Standby,
        Walk = 10,
        Attack = 20,
        Knockback = 30,
    }

    public enum RandomAura
    {
        None,
        NoneOrBlue = 10,
        BlueOrRed = 20,
        RedOrBlack = 30,
        BlackOrGold = 40,
    }

    public enum CostRange
    {
        None,
        c1to3 = 10,
        c4to7 = 20,
        c8to11 = 30,
        c12to17 = 40,
        c18to22 = 50,
        c23to28 = 60,
    }

    public enum TrophyType
    {
        Total,
        Stage = 10,
        Level = 20,
        Collect = 30,
    }

    public enum FloorType
    {
        Story,
        Tour = 10,
        Challenge = 20,
    }

    public enum Locale
    {
        /// <summary>
        /// Unnumbered, so ja = 0, en = 1 and id = 2; ToString returns these lowercase names.
        /// </summary>
        ja,
        en,
        id,
    }

    public enum Tutorial
    {
        None,
        HomeInitial = 10,
        /// <summary>
        /// Steps are uneven, from 10 up to 1000, but values rise in declaration order, so comparing
        /// two members numerically matches their order in this list.
        /// </summary>
        BattleBasic = 100,
        HomeSecond = 110,
        BattleRange = 160,
        HomeHensei = 200,
        BattleSynphony = 300,
        HomeGacha = 400,
        BattleFlag = 410,
        BattleAura = 420,
        BattleFormation = 430,
        HomePromotion = 450,
        HomePartySummary = 480,
        Tour = 500,
        HomePromotion2 = 520,
        HomeAura2 = 550,
        AfterFloor3 = 600,
        BeforeTempLastStage = 680,
        AfterFloor4TempLast = 700,
        BeforeLastStage = 800,
        AfterLastStage = 900,
        MiniGameRunMikoti = 1000,
    }

    public enum BuffType
    {
        /// <summary>
        /// Invalide is 0, the value an unset BuffType holds.
        /// </summary>
        Invalide,
        Buff = 10,
        Debuff = 20,
    }

    public enum BuffId
    {
        /// <summary>
        /// No member is 0, so default(BuffId) matches none of these names.
        /// </summary>
        PowerBuff = 10,
        PowerDebuff = 20,
        DefenseBuff = 30,
        DefenseDebuff = 40,
    }

    public enum BuffIcon
    {
        None,
        Sword,
        Shield,
    }

    public enum ParameterType
    {
        Total,
        Unit = 10,
        SkillBuff = 20,
        SkillDebuff = 30
    }

    public enum PromDirectionType
    {
        /// <summary>
        /// Strategy is 0 and Process is 1, set implicitly.
        /// </summary>
        Strategy,
        Process
    }

    public enum VsAuraType
    {
        None,
        /// <summary>
        /// Unnumbered, so members run from None = 0 to GoldKnock = 12, unlike Aura's steps of ten.
        /// </summary>
        BlueAttack,
        BlueDefense,
        BlueKnock,
        RedAttack,
        RedDefense,
        RedKnock,
        BlackAttack,
        BlackDefense,
        BlackKnock,
        GoldAttack,
        GoldDefense,
        GoldKnock
    };
}
