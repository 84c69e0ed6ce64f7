/*
 * Holds game-wide constants: Resources folder prefixes, master-data IDs for stages, units and BGM,
 * and tuning tables for abilities, ranks, scouting, battle and promotion. The tables are static
 * readonly collections built once when the class initializes, and AURA_VS_ICON_PATH is derived
 * from the VsAuraType enum rather than written out.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// ゲーム全体で使う定数
/// ID はマスターデータ（MstStage / MstUnit / MstBgm）の行と一致させること
/// </summary>
public static class Const
{
    #region Resources フォルダ（Resources/ 配下、末尾は "/"）
    /// <summary>
    /// Prefixes end with "/" so a file name is appended directly: RESOURCE_UNIT_DIR plus
    /// "Unit_1000" gives "Unit/Unit_1000".
    /// </summary>
    public const string RESOURCE_MST_DIR = "MstData/";
    public const string RESOURCE_UNIT_DIR = "Unit/";                    // Unit_{mstUnitId}
    public const string RESOURCE_UIUNIT_DIR = "UIUnit/";                // UIUnit_{mstUnitId}
    public const string RESOURCE_UI_UNITICON_DIR = "UI/UnitIcon/";      // UnitIcon_{mstUnitId}
    public const string RESOURCE_INSTRUMENT_ICON_DIR = "UI/InstrumentIcon/";   // {InstrumentType}
    public const string RESOURCE_SUPPORT_ICON_DIR = "UI/SupportIcon/";  // SupportIcon_{mstSupportCardId}
    public const string RESOURCE_SUPPORT_CARD_DIR = "SupportCard/";     // SupportCard_{mstSupportCardId}
    public const string RESOURCE_UI_AURAICON_DIR = "UI/AuraIcon/";      // AuraIcon_{Aura}
    public const string RESOURCE_HP_BAR_DIR = "HpBar/";                 // BossHpBar / BlueHpBar
    public const string RESOURCE_INPUT_DIR = "Input/";                  // SemiAutoInput / ManualInput / UnControllableInput
    public const string RESOURCE_FIELD_DIR = "Field/";                  // MstStageEntity.FieldPrefabName
    public const string RESOURCE_EFFECT_DIR = "Effect/";
    public const string RESOURCE_KNOCKOUT_EFFECT = "KnockOutEffect";
    /// <summary>
    /// Game.Start types every asset path starting with this prefix as an AudioClip.
    /// </summary>
    public const string RESOURCE_BGM_DIR = "Bgm/";                      // MstBgmEntity.FileName

    /// <summary>
    /// Built from every VsAuraType value, so a value added to the enum gets its path without
    /// editing this table.
    /// </summary>
    public static readonly Dictionary<Enums.VsAuraType, string> AURA_VS_ICON_PATH =   // UI/AuraVsIcon/AuraVs_{VsAuraType}
        ((Enums.VsAuraType[])System.Enum.GetValues(typeof(Enums.VsAuraType)))
        .ToDictionary(type => type, type => "UI/AuraVsIcon/AuraVs_" + type);
    #endregion

    #region ステージID（MstStage）
    public const int STAGE_ID_OPENING = 1;                       // 1F 最初の「ステージ」= オープニング（Opening シーン）
    public const int STAGE_ID_UNLOCK_PROMOTION = 200;            // クリアでプロモーション（PR）解放
    public const int STAGE_ID_UNLOCK_GAME = 400;                 // クリアでミニゲーム解放
    public const int STAGE_ID_BEFORE_TEMPLAST_STORY_STAGE = 690; // 仮ラストの一つ前
    public const int STAGE_ID_TEMPLAST_STORY_STAGE = 700;        // 4F 最終ステージ（初回クリアでエンドロールへ）
    public const int STAGE_ID_ENDROLL = 710;                     // エンドロール（Staffroll シーン）、条件 700
    public const int STAGE_ID_DEV_MESSAGE = 720;                 // 開発者メッセージ（FromVeldarex シーン）、条件 710
    public const int STAGE_ID_BEFORE_LAST_STORY_STAGE = 890;     // ラストの一つ前
    public const int STAGE_ID_LAST_STORY_STAGE = 900;            // 5F 最終ステージ
    #endregion

    #region ユニットID（MstUnit）
    public const int PEKOMON_MST_ID = 1000;         // 初期ユニット
    public const int DANINSAN_MST_ID = 1001;        // 初期ユニット
    public const int ELFRIEND_MST_ID = 1002;        // 初期ユニット
    public const int POYOYO_MST_ID = 1003;          // オーラのチュートリアル（ステージ130）より前に解放
    public const int MOONA_MST_ID = 1020;           // ステージクリアでは解放しない
    public const int ELFRIEND_ENEMY_MST_ID = 2002;  // 敵側のエルフレンド
    public const string UI_ICON_ID_LOCKED = "Locked";  // UnitIcon_Locked
    #endregion

    #region BGM ID（MstBgm。1 は無音、9 はオープニング・開発者メッセージ、10 はエンディング）
    public const int BGM_ID_HOME = 2;
    public const int BGM_ID_RUNMIKO = 8;
    #endregion

    #region ユニット・アビリティ
    /// <summary>
    /// ABILITY_GET_TIMING's last entry, 30, equals this cap.
    /// </summary>
    public const int UNIT_LEVEL_MAX = 30;
    public const int UNIT_LIMITBREAK_MAX = 5;
    public const int SUPP_CARD_LIMITBREAK_MAX = 4;
    /// <summary>
    /// The same count as the entries of ABILITY_GET_TIMING.
    /// </summary>
    public const int ABILITY_MAX_COUNT = 3;
    public const int ABILITY_GET_COST = 5000;       // 最大レベル時のアビリティ再抽選コイン
    public static readonly List<int> ABILITY_GET_TIMING = new List<int> { 10, 20, 30 };

    // Rarity → 抽選の重み
    public static readonly Dictionary<int, int> ABILITY_PROBABILITY = new Dictionary<int, int>
    {
        { 1, 60 }, { 2, 30 }, { 3, 10 },
    };

    // Rarity → 文字色
    public static readonly Dictionary<int, string> ABILITY_TEXT_COLOR = new Dictionary<int, string>
    {
        { 1, "#3C8CE6" }, { 2, "#B45AE6" }, { 3, "#E6A014" },
    };

    // Rank → 表示
    public static readonly Dictionary<int, string> UNIT_RANK_TEXT = new Dictionary<int, string>
    {
        { 0, "-" }, { 1, "R" }, { 2, "SR" }, { 3, "SSR" },
    };

    /// <summary>
    /// Keyed by the same ranks 0 to 3 as UNIT_RANK_TEXT; each colour has alpha 1, and rank 0 is
    /// grey.
    /// </summary>
    public static readonly Dictionary<int, Color> UNIT_RANK_COLOR = new Dictionary<int, Color>
    {
        { 0, new Color(0.6f, 0.6f, 0.6f) },
        { 1, new Color(0.55f, 0.75f, 1f) },
        { 2, new Color(0.85f, 0.55f, 1f) },
        { 3, new Color(1f, 0.8f, 0.2f) },
    };

    public const string UI_TEXT_COLOR_RED = "#FF4040";
    #endregion

    #region スカウト
    // 乱数(0-1)がこの値を超えたら Rank 以上。R 70% / SR 25% / SSR 5%
    public static readonly Dictionary<int, float> SCOUT_RANK_BORDER = new Dictionary<int, float>
    {
        { 2, 0.7f }, { 3, 0.95f },
    };
    public const int SCOUT_UR_TENJOU = 30;          // 天井（この回数で最高ランク確定）
    #endregion

    #region バトル
    /// <summary>
    /// Walking speed 2 moves 2 × 0.5 = 1 world unit per second.
    /// </summary>
    public const float MOVEMENT_BASE = 0.5f;                // 歩行速度 1 あたりの移動量（ワールド単位/秒）
    /// <summary>
    /// From 0, the cap of 99 is reached after 99 / 1.5 = 66 seconds on natural gain alone.
    /// </summary>
    public const float MOTIVATE_SPEED = 1.5f;               // モチベーション自然増加量/秒（上限 99）
    /// <summary>
    /// An enemy costing 100 gives 100 × 0.3 = 30 motivation.
    /// </summary>
    public const float ENEMY_KNOCK_MOTIVATE_RATIO = 0.3f;   // 敵撃破時、敵コスト × この値を獲得
    public const float ENEMY_TIMER_BUFF_RATIO = 0.1f;       // 時間経過1段階ごとの敵HP・攻撃力上昇率
    /// <summary>
    /// A base of 100 becomes 150 with the advantage and 70 with the disadvantage.
    /// </summary>
    public const float HIGH_EFFECT_ELEMENT_RETIO = 1.5f;    // 属性有利
    public const float WORST_EFFECT_ELEMENT_RETIO = 0.7f;   // 属性不利
    /// <summary>
    /// A reward of 500 from a story two or more floors below becomes 500 × 0.2 = 100.
    /// </summary>
    public const float LOW_RANK_STORY_EXP_RATIO = 0.2f;     // 2階層以上下のストーリー
    public const float LOW_RANK_STORY_TICKET_RATIO = 0.2f;
    #endregion

    #region プロモーション
    public const int PR_POINT_MAX = 10;
    /// <summary>
    /// A hit box 1.5 high is at least 1.2 but under 2.0, so it takes the M frame.
    /// </summary>
    public const float PR_UNIT_L_SIZE = 2.0f;   // 当たり判定の高さがこれ以上なら L 枠
    public const float PR_UNIT_M_SIZE = 1.2f;   // これ以上なら M 枠、未満は S 枠

    // バズイベント発生確率（イベントフェーズ毎）。フェーズ0は投稿そのもの（必ず発生、Id 1 は通常投稿）
    public static readonly Dictionary<int, float> PR_BUZZ_EVENT_PERCENT = new Dictionary<int, float>
    {
        { 0, 1f }, { 1, 0.2f }, { 2, 0.1f }, { 3, 0.05f },
    };

    // プロセスID（MstPromDirection）→ ローカライズキー
    public static readonly Dictionary<int, string> PR_PROCESS_LOCALIZE_KEYS = new Dictionary<int, string>
    {
        { 7, "PromProcess7" }, { 8, "PromProcess8" }, { 9, "PromProcess9" }, { 10, "PromProcess10" },
    };
    #endregion
}
