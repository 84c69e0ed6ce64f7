/*
 * Chooses which tutorial to show. Battle tutorials are tied to fixed stage ids, while home
 * tutorials are picked from an ordered chain gated by cleared stages. Home tutorials come one at a
 * time: once the caller records one as played in the save, the next call moves on to the next
 * eligible entry.
 */
using UnityEngine;

public static class TutorialModel
{
    public static MasterDataManager MasterDataManager = null;


    public static Enums.Tutorial GetBattleTutorialEnum(int stageId)
    {
        // Only these stage ids have a battle tutorial; any other id gives None.
        switch (stageId) {
            case 10:
                return Enums.Tutorial.BattleBasic;
            case 20:
                return Enums.Tutorial.BattleRange;
            case 30:
                return Enums.Tutorial.BattleSynphony;
            case 50:
                return Enums.Tutorial.BattleFlag;
            case 80:
                return Enums.Tutorial.BattleFormation;
            case 130:
                return Enums.Tutorial.BattleAura;
            default:
                return Enums.Tutorial.None;
        }
    }


    public static Enums.Tutorial GetHomeTutorialFromPlayQueue(UsrSaveData saveData)
    {
        // HomeInitial has no stage condition, so a save where it is unplayed always gets it first.
        if (!saveData.IsTutorialPlayed(Enums.Tutorial.HomeInitial)) {
            return Enums.Tutorial.HomeInitial;
        }
        else if (!saveData.IsTutorialPlayed(Enums.Tutorial.HomeSecond) && StageModel.CheckStageClearedFlag(saveData, 10)) {
            // The chain order sets priority but does not gate later entries. An unplayed tutorial
            // whose stage is not yet cleared is skipped rather than waited on, so a later entry
            // can be returned before it.
            return Enums.Tutorial.HomeSecond;
        }
        else if (!saveData.IsTutorialPlayed(Enums.Tutorial.HomeHensei) && StageModel.CheckStageClearedFlag(saveData, 20)) {
            // E.g. with HomeInitial and HomeSecond played and stages 10 and 20 cleared, the first
            // two branches fail and HomeHensei is returned.
            return Enums.Tutorial.HomeHensei;
        }
        else if (!saveData.IsTutorialPlayed(Enums.Tutorial.HomeGacha) && StageModel.CheckStageClearedFlag(saveData, 30)) {
            return Enums.Tutorial.HomeGacha;

        }
        else if (!saveData.IsTutorialPlayed(Enums.Tutorial.HomePromotion) && StageModel.CheckStageClearedFlag(saveData, Const.STAGE_ID_UNLOCK_PROMOTION)) {
            return Enums.Tutorial.HomePromotion;
        }
        else if (!saveData.IsTutorialPlayed(Enums.Tutorial.HomePartySummary) && StageModel.CheckStageClearedFlag(saveData, 250)) {
            return Enums.Tutorial.HomePartySummary;
        }
        else if (!saveData.IsTutorialPlayed(Enums.Tutorial.Tour) && StageModel.CheckStageClearedFlag(saveData, 300)) {
            return Enums.Tutorial.Tour;
        }
        else if (!saveData.IsTutorialPlayed(Enums.Tutorial.HomePromotion2) && StageModel.CheckStageClearedFlag(saveData, 330)) {
            return Enums.Tutorial.HomePromotion2;
        }
        else if (!saveData.IsTutorialPlayed(Enums.Tutorial.HomeAura2) && StageModel.CheckStageClearedFlag(saveData, 370)) {
            return Enums.Tutorial.HomeAura2;
        }
        else if (!saveData.IsTutorialPlayed(Enums.Tutorial.AfterFloor3) && StageModel.CheckStageClearedFlag(saveData, 500)) {
            return Enums.Tutorial.AfterFloor3;
        }
        else if (!saveData.IsTutorialPlayed(Enums.Tutorial.BeforeTempLastStage) && StageModel.CheckStageClearedFlag(saveData, Const.STAGE_ID_BEFORE_TEMPLAST_STORY_STAGE)) {
            return Enums.Tutorial.BeforeTempLastStage;
        }
        else if (!saveData.IsTutorialPlayed(Enums.Tutorial.AfterFloor4TempLast) && StageModel.CheckStageClearedFlag(saveData, Const.STAGE_ID_TEMPLAST_STORY_STAGE)) {
            return Enums.Tutorial.AfterFloor4TempLast;
        }
        else if (!saveData.IsTutorialPlayed(Enums.Tutorial.BeforeLastStage) && StageModel.CheckStageClearedFlag(saveData, Const.STAGE_ID_BEFORE_LAST_STORY_STAGE)) {
            return Enums.Tutorial.BeforeLastStage;
        }
        else if (!saveData.IsTutorialPlayed(Enums.Tutorial.AfterLastStage) && StageModel.CheckStageClearedFlag(saveData, Const.STAGE_ID_LAST_STORY_STAGE)) {
            return Enums.Tutorial.AfterLastStage;
        }

        // None when every tutorial is played or each unplayed one still lacks its cleared stage.
        return Enums.Tutorial.None;
    }
}
