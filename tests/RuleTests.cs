/*
 * Checks three rules through the game's singletons. Inside a fresh Session, a save written by the
 * save manager is read back both by the manager and from raw storage, and removing it leaves a
 * new-user save. Switching locale changes unit names and localized text together and stores the
 * choice. The home tutorial queue, tested on an in-memory new-user save without a Session, hands
 * out each home tutorial in turn.
 */
using System.Linq;
using Cysharp.Threading.Tasks;
using Veldarex.Ixveto.Utility;
using Xunit;

// The rules the start rests on: the save store, the locale of master data, the home tutorial queue.
public class RuleTests
{
    [Fact]
    public void SaveDataManagerWritesTheSaveToTheFolderAndReadsItBack()
    {
        // The Session's new temp save folder means the first read gives a new player's save, whose
        // name is empty.
        using var s = new Session();
        var manager = SaveDataManager.Instance;
        Assert.Equal("", manager.GetUsrSaveData().PlayerName);
        manager.SaveData.Coin = 4321;
        manager.SaveData.AddToPlayedTutorials(Enums.Tutorial.HomeGacha);
        // The returned task is not awaited, so the reads below expect the save to be written
        // already.
        manager.SaveUsrData().Forget();

        // Dropping the in-memory save makes the values checked next come from storage alone.
        manager.SaveData = null;
        Assert.True(manager.ReloadSaveData());
        Assert.Equal(4321, manager.SaveData.Coin);
        Assert.True(manager.SaveData.IsTutorialPlayed(Enums.Tutorial.HomeGacha));
        // Saved parses the raw stored entry, so this also checks the stored form.
        Assert.Equal(4321, s.Saved().Coin);

        manager.DebugRemoveGameData();
        // With the stored data removed, reload reports false. GetUsrSaveData then gives a new save
        // with 0 coins, and the test expects a later reload to find data again.
        Assert.False(manager.ReloadSaveData());
        Assert.Equal(0, manager.GetUsrSaveData().Coin);
        Assert.True(manager.ReloadSaveData());
    }

    [Fact]
    public void MasterDataAndLocalizedTextFollowTheChosenLocale()
    {
        using var s = new Session();
        var master = MasterDataManager.Instance;
        var localization = LocalizationManager.Instance;
        // The unit's three names must differ, so each locale has its own expected name.
        var unit = master.MstUnit.Entities.First(u => u.Name_jp != u.Name_en && u.Name_en != u.Name_id);
        var key = master.MstLocalization.Entities.First(e => e.ja != e.en);
        foreach (var (locale, name, text) in new[] { (Enums.Locale.ja, unit.Name_jp, key.ja), (Enums.Locale.en, unit.Name_en, key.en), (Enums.Locale.id, unit.Name_id, key.id) })
        {
            localization.SetLocale(locale);
            Assert.Equal(name, master.MstUnit.Entities.First(u => u.Id == unit.Id).Name);
            Assert.Equal(text, localization.Localize(key.Key));
            Assert.Equal(locale, s.Saved().Lang);
        }
    }

    [Fact]
    public void HomeTutorialsQueueInStageOrderAndEachPlaysOnce()
    {
        // HomeInitial comes first and stays first after stages 10 and 20 are cleared. Each
        // tutorial marked played advances the queue: Initial, Second, Hensei, then None.
        // HomePromotion appears only once the promotion unlock stage is cleared.
        var save = SaveDataModel.GetNewUserData();
        void Clear(int stage) => save.UsrStages.UsrStageStatusList.Add(new UsrStageStatus { MstStageId = stage, ClearedNum = 1 });

        Assert.Equal(Enums.Tutorial.HomeInitial, TutorialModel.GetHomeTutorialFromPlayQueue(save));
        Clear(10);
        Clear(20);
        Assert.Equal(Enums.Tutorial.HomeInitial, TutorialModel.GetHomeTutorialFromPlayQueue(save));
        save.AddToPlayedTutorials(Enums.Tutorial.HomeInitial);
        Assert.Equal(Enums.Tutorial.HomeSecond, TutorialModel.GetHomeTutorialFromPlayQueue(save));
        save.AddToPlayedTutorials(Enums.Tutorial.HomeSecond);
        Assert.Equal(Enums.Tutorial.HomeHensei, TutorialModel.GetHomeTutorialFromPlayQueue(save));
        save.AddToPlayedTutorials(Enums.Tutorial.HomeHensei);
        Assert.Equal(Enums.Tutorial.None, TutorialModel.GetHomeTutorialFromPlayQueue(save));
        Clear(Const.STAGE_ID_UNLOCK_PROMOTION);
        Assert.Equal(Enums.Tutorial.HomePromotion, TutorialModel.GetHomeTutorialFromPlayQueue(save));
    }
}
