/*
 * Master-data row for one stage. It holds the FloorId, localized names, the CondStageId unlock
 * link, normal and boss BGM ids, base HP and sub-flag HP, coin and EXP drops, and the first-clear
 * ticket. By the field notes, the total length is FlagDistance + 400, so 1600 gives 2000.
 * ScoutTicketPercent and TrophyPercent are 0 to 1 chances, so 0.25 means 25% at battle end.
 */
using System;
using Sirenix.OdinInspector;
using UnityEngine;

/// <summary>ステージマスターデータ
/// </summary>
[Serializable]
public class MstStageEntity
{   
    #region Master参照部    
    [TableColumnWidth(50)] public int Id;
    public int FloorId;

    /// <summary>特に未使用</summary>
    public string StageName;
    public string StageName_ja;
    public string StageName_en;
    public string StageName_id;

    /// <summary>攻略済みで解禁されるステージ、0ならデフォルトで挑戦可能</summary>
    public int CondStageId;

    /// <summary>BGM1 ...</summary>
    public int BgmId;

    /// <summary>基地HP0で開戦</summary>
    public int BossBgmId;

    /// <summary>特に未使用、Unityシーン内に各ルートプレハブを個別設置しているので動的読み込みできない</summary>
    public string FieldPrefabName;

    /// <summary>初期HP</summary>
    public int FlagHp;

    /// <summary>全長はこの値+400の値、ゲーム空間上の0地点から右方向に進んだ距離を設定する</summary>
    public float FlagDistance;

    /// <summary>サブフラグ無しなら要,サブフラグ数がこの値で分割され基地バーに表示</summary>
    public int SubFlagHp;

    /// <summary>クリア時にもらえるコイン</summary>
    public int DropCoin;

    /// <summary>クリア時にもらえるEXP</summary>
    public int DropExp;

    /// <summary>スカウトチケットをドロップする確率（バトル終了時）0〜1で設定の事</summary>
    public float ScoutTicketPercent;

    /// <summary>戦歴通知（トロフィー）をドロップする確率（バトル終了時）0〜1で設定の事</summary>
    public float TrophyPercent;

    /// <summary>初回クリア時にもらえるスカウトチケット</summary>
    public int FirstBonusTicket;

    /// <summary>true ならクリア時にキーステージprogressが増える、順番に左から攻略を促す目的のキーステージという概念</summary>
    public bool KeyStage;
    #endregion

}
