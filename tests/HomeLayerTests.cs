/*
 * Drives Home through a Session: each test builds a save, opens Home, then sends the host text
 * commands such as click, wait, type, slide, select, key and tap. It then reads back the rendered
 * listing and the saved data. The static helpers turn that listing into counts of images or
 * buttons and reach into live scene objects, master data and serialized text fields. The J tests
 * walk whole layers from Home's buttons, and several close back to "layers: none". The later tests
 * pin the rules under them, some by calling managers and models directly, and many end by
 * asserting the session logged no errors.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Cysharp.Threading.Tasks;
using Spine.Unity;
using TMPro;
using UnityEngine;
using UnityEngine.StandIn;
using Veldarex.Ixveto.Utility;
using Xunit;

// J19–J24 and J32: Home's hub layers and room, played through the host's commands; then the rules they rest on.
public class HomeLayerTests
{
    // A returning English player with every tutorial played and these stages cleared, at Home.
    static Session Home(Action<UsrSaveData> prepare = null, int lastStage = Const.STAGE_ID_OPENING)
    {
        // The prepare callback runs after the played save is built and its locale set to English,
        // but before AtHome opens Home, so its edits are what Home first reads.
        var data = Session.Played(lastStage);
        data.Lang = Enums.Locale.en;
        prepare?.Invoke(data);
        return Session.AtHome(data);
    }

    /// <summary>
    /// Counts exact matches of name in the show's "images" listing, so a name listed twice counts 2
    /// and a partial name counts 0.
    /// </summary>
    static int Images(string show, string name) => Session.Listed(show, "images").Count(i => i == name);
    static T Find<T>() where T : UnityEngine.Object => UnityEngine.Object.FindObjectOfType<T>();
    /// <summary>
    /// Reads the text of the TextMeshProUGUI held in the owner's serialized field of that name, for
    /// values the show listing doesn't print.
    /// </summary>
    static string Text(Component owner, string field) => Serialized.Get<TextMeshProUGUI>(owner, field).text;
    /// <summary>
    /// Name of the animation playing on that Spine track, or null when the track has no current
    /// entry.
    /// </summary>
    static string Anim(SkeletonAnimation skeleton, int track = 0) => skeleton.AnimationState.GetCurrent(track)?.Animation.Name;
    static MasterDataManager Mst => MasterDataManager.Instance;

    [Fact]
    public void J19_MailGrantsItsPresentsOnceAndMarksItOpened()
    {
        // Marking mail 3 opened before Home loads means the unread icons must number the active
        // mails other than id 3, while the Home mailbox badge still shows.
        using var s = Home(d => d.OpenedEmails.Add(3));
        Assert.Equal(1, Images(s.Show(), "NewMailIcon"));
        var mails = Mst.MstMail.GetActiveMails();
        var show = s.Do("click MailBoxButton", "wait 1", "show");
        Assert.Contains("layers: ULMailList", show);
        foreach (var m in mails) Assert.Contains("Title: " + m.Title, show);
        Assert.Equal(mails.Count(m => m.Id != 3), Images(show, "UnreadIcon"));

        // The first listed mail is expected to carry coins and tickets; opening it shows them and
        // writes them to the save with its id marked opened, and the reopen below checks the grant
        // isn't paid twice.
        var gift = mails[0];
        show = s.Do("click MailButton 1", "wait 1", "show");
        Assert.Contains("layers: ULMailList > ULMailDetail", show);
        Assert.Contains("BodyText: " + gift.Message, show);
        // The expected text uses N0 under the current culture, so 12345 reads "12,345" in an
        // English culture.
        Assert.Contains("HoloCoinText: " + gift.Coin.ToString("N0"), show);
        Assert.Contains("ScoutTicketText: " + gift.Ticket, show);
        Assert.Equal((gift.Coin, gift.Ticket, true), (s.Saved().Coin, s.Saved().ScoutTicket, s.Saved().OpenedEmails.Contains(gift.Id)));

        show = s.Do("click CloseButton", "wait 1", "click MailButton 1", "wait 1", "show");
        Assert.Equal(1, Images(show, "AlreadyReceivedObj"));
        Assert.Equal(gift.Coin, s.Saved().Coin);

        // The second listed mail grants a unit; Assert.Single fails if opening it added none or
        // more than one unit of that id.
        s.Do("click CloseButton", "wait 1", "click MailButton 2", "wait 1");
        Assert.Single(s.Saved().UsrUnitList, u => u.MstUnitId == mails[1].MstUnitId);
        show = s.Do("click CloseButton", "wait 1", "show");
        // Once the first two listed mails are read, the test expects neither unread marks nor the
        // Home badge to remain.
        Assert.Equal((0, 0), (Images(show, "UnreadIcon"), Images(show, "NewMailIcon")));
        Assert.Contains("layers: none", s.Do("click CloseButton", "wait 1", "show"));
        Assert.Empty(s.Errors());
    }

    [Fact]
    public void J20_TrophiesShowReachedBonusesAndTheirSumAndClearTheNewMark()
    {
        using var s = Home(d =>
        {
            // The flag drives Home's new-trophy badge; counts of 5, 3 and 1 feed both the
            // reached-bonus filter and the three count texts.
            d.HaveNewTrophyBonus = true;
            d.UsrTrophyNumList = new List<UsrTrophyNum> { new UsrTrophyNum { Type = Enums.TrophyType.Level, Num = 5 },
                new UsrTrophyNum { Type = Enums.TrophyType.Stage, Num = 3 }, new UsrTrophyNum { Type = Enums.TrophyType.Collect, Num = 1 } };
        });
        Assert.Equal(1, Images(s.Show(), "NewTrophyIcon"));
        var show = s.Do("click TrophyButton", "wait 1", "show");
        Assert.Contains("layers: ULTrophy", show);
        Assert.Equal(0, Images(show, "NewTrophyIcon"));
        // Opening the trophy layer clears the flag in the save, not just the icon.
        Assert.False(s.Saved().HaveNewTrophyBonus);

        var rows = Mst.MstTrophyBonus.Entities;
        // A bonus row is reached when the player's count for its type meets its condition, e.g. a
        // Stage row needing 3 is reached with count 3 while one needing 4 is masked.
        var reached = rows.Where(r => r.TrophyNumCond <= s.Saved().GetTrophyNum(r.Type)).ToList();
        Assert.Equal(rows.Count - reached.Count, Images(show, "NotReachedMask"));
        var layer = Find<ULTrophy>();
        // Ratio bonuses are summed as fractions and shown as rounded percents, e.g. rows of 0.05
        // and 0.10 give "+15%"; the initial bonus is a plain integer sum.
        Assert.Equal("+" + Mathf.RoundToInt(reached.Sum(r => r.HpRatioBonus) * 100) + "%", Text(layer, "HpText"));
        Assert.Equal("+" + Mathf.RoundToInt(reached.Sum(r => r.PowerRatioBonus) * 100) + "%", Text(layer, "PowText"));
        Assert.Equal("+" + reached.Sum(r => r.VltInitialBonus), Text(layer, "VltInitText"));
        Assert.Equal("5 3 1", Text(layer, "TrophyPlyrLvNumText") + " " + Text(layer, "TrophyStgNumText") + " " + Text(layer, "TrophyCollectNumText"));
        Assert.Contains("layers: none", s.Do("click CloseButton", "wait 1", "show"));
        Assert.Empty(s.Errors());
    }

    [Fact]
    public void J23_GiftCodeOkNeedsEightCharactersAndHoloplusGivesOneTicketOnce()
    {
        using var s = Home();
        // OkButton starts disabled while the field is empty.
        Assert.Contains("OkButton [x]", s.Do("click GiftCodeButton", "wait 1", "show"));
        // Each pair is what is typed and what the field is expected to hold: spaces drop out and
        // letters turn upper case, so "holo plu" keeps 7 characters and "abcd efghi" 9, both
        // leaving OK disabled, while "holo plus" gives 8 and enables it.
        foreach (var (typed, code) in new[] { ("", ""), ("holo plu", "HOLOPLU"), ("abcd efghi", "ABCDEFGHI"), ("holo plus", "HOLOPLUS") })
        {
            var show = s.Do("type InputField " + typed, "show");
            Assert.Contains("InputField=\"" + code + "\"", show);
            Assert.Equal(code.Length == 8, Session.Listed(show, "buttons").Contains("OkButton"));
        }
        // Redeeming the valid code shows the success text and grants one scout ticket, recorded
        // under the upper-case code.
        Assert.Contains("ResultText: You received a gift!", s.Do("click OkButton", "wait 1", "show"));
        Assert.Contains("ScoutTicketText: 1", s.Show());
        Assert.Equal((1, "HOLOPLUS"), (s.Saved().ScoutTicket, s.Saved().ReceivedGiftCodes.Single()));
        // Re-sending the same code, still in the field, is rejected as used; an unknown
        // eight-character code is rejected as invalid, and neither changes the ticket count.
        Assert.Contains("ResultText: This code has already been used.", s.Do("click CloseButton", "wait 1", "click OkButton", "wait 1", "show"));
        Assert.Contains("ResultText: Invalid code.", s.Do("click CloseButton", "wait 1", "type InputField holoplux", "click OkButton", "wait 1", "show"));
        Assert.Equal(1, s.Saved().ScoutTicket);
        // Two closes: first the result popup, then the gift-code layer.
        Assert.Contains("layers: none", s.Do("click CloseButton", "wait 1", "click CloseButton", "wait 1", "show"));
        Assert.Empty(s.Errors());
    }

    [Fact]
    public void J24_QuitConfirmSavesAndEndsTheProgram()
    {
        using var s = Home();
        // The coin change goes straight into the live save with no save call, so finding 777 in
        // the saved data afterwards shows that quitting writes the save.
        SaveDataManager.Instance.SaveData.Coin = 777;
        Assert.Contains("layers: ULQuitGameConfirm", s.Do("click QuitGameButton", "wait 1", "show"));
        Assert.False(s.Game.Ended);
        // Confirming ends the game, and the host logs the Application.Quit call.
        s.Do("click QuitButton");
        Assert.True(s.Game.Ended);
        Assert.Contains("Application.Quit", s.Game.Log);
        Assert.Equal(777, s.Saved().Coin);
    }

    [Fact]
    public void J22_SettingsChangeTheMixerLanguageAndScreenAndAreSavedOnClose()
    {
        using var s = Home();
        var show = s.Do("click ConfigButton", "wait 1", "show");
        // The layer should open on master -5, the other channels 0, English at dropdown index 1
        // and full screen at index 0.
        Assert.Contains("MasterSlider=-5, BgmSlider=0, SeSlider=0, VoiceSlider=0, LangDropdown=1 (English), ScreenDropdown=0 (Full Screen)", show);
        // Each slide is read back from the mixer at once, to three decimals, while the save keeps
        // its old master volume until the layer closes.
        foreach (var (slider, value, channel, db) in new[] { ("MasterSlider", 2f, "Master", 0.64f), ("BgmSlider", -3f, "Bgm", -12.16f), ("SeSlider", 5f, "SE", 10f), ("VoiceSlider", -10f, "Voice", -80f) })
        {
            s.Do("slide " + slider + " " + value);
            Assert.True(MixerManager.Instance.Mixer.GetFloat(channel, out var set));
            Assert.Equal(db, set, 3);
        }
        Assert.Equal(-5f, s.Saved().VolMst);

        // The test expects language index 0 to be Japanese and screen index 1 to be windowed; the
        // screen change applies at once, before any close.
        s.Do("select LangDropdown 0", "select ScreenDropdown 1");
        Assert.False(Screen.fullScreen);
        s.Do("select ScreenDropdown 0");
        Assert.True(Screen.fullScreen);
        s.Do("click CloseButton", "wait 1");
        var saved = s.Saved();
        Assert.Equal((2f, -3f, 5f, -10f, Enums.Locale.ja), (saved.VolMst, saved.VolBgm, saved.VolSe, saved.VolVc, saved.Lang));
        // After the locale switch the mail's Title is expected to return its Japanese field, and
        // the mailbox to list it that way.
        var mail = Mst.MstMail.Entities.First();
        Assert.Equal(mail.Title_ja, mail.Title);
        Assert.Contains("Title: " + mail.Title_ja, s.Do("click MailBoxButton", "wait 1", "show"));
        Assert.Empty(s.Errors());
    }

    // An open layer's raycast blocker: what it covers answers so and nothing under it acts; the layer's own controls still work.
    [Fact]
    public void AnOpenLayerCoversTheControlsBeneathIt()
    {
        using var s = Home();
        s.Do("click ConfigButton", "wait 1");
        // A covered click reports what covers it instead of acting, and the wait afterwards proves
        // nothing opened: the line must end right after ULConfig, with no child layer.
        Assert.Equal("ParadeButton is covered by the layer ULConfig", s.Do("click ParadeButton"));
        Assert.Contains("layers: ULConfig\n", s.Do("wait 1", "show"));
        Assert.Contains("layers: none", s.Do("click CloseButton", "wait 1", "show"));
        Assert.Equal("clicked ParadeButton", s.Do("click ParadeButton"));
    }

    // Layers hidden (as for the scout's movie) and woken before their hiding slide ends are shown again.
    [Fact]
    public void ALayerWokenWhileItIsStillHidingIsShown()
    {
        using var s = Home();
        s.Do("click ConfigButton", "wait 1");
        // Both calls are fired without awaiting, so the wake starts while the hide slide is still
        // running.
        UiLayerManager.Instance.HideAllLayer().Forget();
        UiLayerManager.Instance.WakeFromHide().Forget();
        Assert.Contains("layers: ULConfig\n", s.Do("wait 1", "show"));
    }

    [Fact]
    public void J21_EncyclopediaListsUnitsLockedByStageAndPagesThroughTheOpenOnes()
    {
        // Stages are cleared up to 20; the Open predicate mirrors the condition stages this save
        // is expected to have cleared.
        using var s = Home(null, 20);
        var show = s.Do("click DictButton", "wait 1", "show");
        Assert.Contains("layers: ULZukanUnit", show);
        // Units whose unlock stage is zero or less count as open whatever is cleared.
        bool Open(MstUnitEntity u) => u.UnlockCondStageId <= 0 || new[] { Const.STAGE_ID_OPENING, 10, 20 }.Contains(u.UnlockCondStageId);
        var units = Mst.MstUnit.GetCharacterAndMascot();
        Assert.Contains(units, u => !Open(u));
        // Buttons follow the master order, with " [x]" marking the locked ones as disabled.
        Assert.Equal(units.Select(u => Open(u) ? "SelectUnitButton" : "SelectUnitButton [x]"), Session.Listed(show, "buttons").Where(b => b.StartsWith("SelectUnitButton")));

        var open = units.Where(Open).ToList();
        show = s.Do("click SelectUnitButton 1", "wait 1", "show");
        Assert.Contains("layers: ULZukanUnit > ULZukanUnitDetail", show);
        Assert.Contains("NameText: " + open[0].Name, show);
        // Paging wraps over open units only: Prev from the first goes to the last, and Next from
        // the last back to the first.
        Assert.Contains("NameText: " + open[^1].Name, s.Do("click PrevButton", "wait 1", "show"));
        Assert.Contains("NameText: " + open[0].Name, s.Do("click NextButton", "wait 1", "show"));
        Assert.Contains("NameText: " + open[1].Name, s.Do("click NextButton", "wait 1", "show"));

        // The unit's clone should play Walk, and the snow dome should run its three-track winter
        // set.
        var animations = Session.Listed(s.Do("click WalkButton", "click WinterButton", "show"), "animations");
        Assert.Contains("UIUnit_" + open[1].Id + "(Clone)=Walk", animations);
        Assert.Contains("SnowDomeAnim=0_Awake+1_GlassKiraKira+2_Loop (Winter)", animations);
        Assert.Contains("layers: ULZukanUnit\n", s.Do("click CloseButton", "wait 1", "show"));
        Assert.Empty(s.Errors());
    }

    [Fact]
    public void J32_RoomPlaysItsEventsAnswersTheSofaTapShowsThePosterAndMovesTheCamera()
    {
        // The sofa's Upa-Akutan scene is a 5 % draw when Home opens: the first seed that draws it sets the room.
        Session s = null;
        // Tries seeds 0 to 79, disposing each session that didn't draw the sofa scene; the finally
        // puts Session.Seed back to 1 even if Home throws. If no seed draws it, the last session
        // is kept and the assertions below fail.
        for (int seed = 0; seed < 80 && (s == null || !s.Show().Contains("SofaSkeletonAnimation=UpaAkutan")); seed++)
        {
            s?.Dispose();
            Session.Seed = seed;
            try { s = Home(null, 30); } finally { Session.Seed = 1; }
        }
        using var session = s;
        var anims = Session.Listed(s.Show(), "animations");
        // Every other room actor must have drawn one of its listed animations.
        foreach (var (name, choices) in new[] { ("NodokaChanSkeletonAnimation", "Standby Standby_AshiBurabura Standby_SleepFall"),
            ("PartitionSkeletonAnimation", "Default OkaKoro Mio"), ("AchanSkeletonAnimation", "Standby_Home Standby_Nobi"),
            ("FrontSpaceSkeletonAnimation", "Default Gura"), ("SofaSkeletonAnimation", "UpaAkutan") })
            Assert.Contains(anims.Single(a => a.StartsWith(name + "=")).Split('=')[1], choices.Split(' '));

        // Turns a scene object's world position into the host's "mouse x y" command, formatted
        // with the invariant culture so decimals always use a dot.
        string Point(Component c)
        {
            var p = Camera.main.WorldToScreenPoint(c.transform.position);
            return string.Format(CultureInfo.InvariantCulture, "mouse {0} {1}", p.x, p.y);
        }
        var sofa = Find<SofaRandomEvent>();
        // Tapping the sofa switches it to the push animation, and 1.5 seconds later it is back on
        // the drawn scene.
        Assert.Contains("SofaSkeletonAnimation=UpaAkutanPush", Session.Listed(s.Do("wait 1", Point(sofa), "tap", "show"), "animations"));
        Assert.Contains("SofaSkeletonAnimation=UpaAkutan", Session.Listed(s.Do("wait 1.5", "show"), "animations"));

        var poster = Find<Poster>();
        // Hovering the poster shows its popup, and tapping the link inside logs an OpenURL call;
        // with a layer open, the same hover shows no popup.
        Assert.Equal(0, Images(s.Show(), "PopUpObj"));
        Assert.Equal(1, Images(s.Do(Point(poster), "show"), "PopUpObj"));
        s.Do(Point(poster.GetComponentInChildren<PosterLink>()), "tap");
        Assert.Contains("OpenURL: https://live-event.example/?utm_source=game&utm_medium=banner&utm_campaign=poster", s.Game.Log);
        Assert.Equal(0, Images(s.Do("click ConfigButton", "wait 1", Point(poster), "show"), "PopUpObj"));
        s.Do("click CloseButton", "wait 1");

        var camera = Camera.main;
        float x = camera.transform.position.x, size = camera.orthographicSize;
        // After the left key and two seconds, the camera has slid more than 6 units left; the up
        // and then the down key leave the zoom at 0.6 and then 1.25 of the starting size, checked
        // to three decimals.
        s.Do("key LeftArrow 1", "wait 2");
        Assert.True(camera.transform.position.x < x - 6f);
        s.Do("key UpArrow 3");
        Assert.Equal(size * 0.6f, camera.orthographicSize, 3);
        s.Do("key DownArrow 5");
        Assert.Equal(size * 1.25f, camera.orthographicSize, 3);
        Assert.Empty(s.Errors());
    }

    // ---- rules ----

    [Fact]
    public void MailsAreActiveOnlyFromTheirStartToTheirEndByTheLocalClock()
    {
        // Formats local time to the second, e.g. At(-0.05) is three seconds ago.
        string At(double minutes) => DateTime.Now.AddMinutes(minutes).ToString("yyyy-MM-dd HH:mm:ss");
        var mst = ScriptableObject.CreateInstance<MstMail>();
        // Mail 1 spans a day either side of now, mail 2 starts in 5 minutes, mail 3 ended 5
        // minutes ago, and mail 4 began three seconds ago and runs 5 more minutes, so only 1 and 4
        // are active.
        mst.Entities = new[] { (1, -1440.0, 1440.0), (2, 5.0, 1440.0), (3, -2880.0, -5.0), (4, -0.05, 5.0) }
            .Select(m => new MstMailEntity { Id = m.Item1, Start = At(m.Item2), End = At(m.Item3) }).ToList();
        Assert.Equal(new[] { 1, 4 }, mst.GetActiveMails().Select(m => m.Id));
    }

    [Fact]
    public void AMailUnitAlreadyOwnedIsLimitBrokenButNotBeyondTheMaximum()
    {
        var mails = Resources.Load<MstMail>(Const.RESOURCE_MST_DIR + "MstMail").Entities;
        var mail = mails.First(m => m.MstUnitId > 0);
        // One below the maximum rises by one; at the maximum the value stays put.
        foreach (var (before, after) in new[] { (Const.UNIT_LIMITBREAK_MAX - 1, Const.UNIT_LIMITBREAK_MAX), (Const.UNIT_LIMITBREAK_MAX, Const.UNIT_LIMITBREAK_MAX) })
        {
            using var s = Home(d =>
            {
                d.UsrUnitList.Add(new UsrUnit { UsrUnitId = 99, MstUnitId = mail.MstUnitId, Level = 1, LimitBreak = before });
                // All other mails are marked opened, leaving this one as the only mail to open.
                d.OpenedEmails.AddRange(mails.Select(m => m.Id).Where(id => id != mail.Id));
            });
            // MailButton numbers start at 1, so the zero-based index is shifted by one.
            int index = Mst.MstMail.GetActiveMails().FindIndex(m => m.Id == mail.Id) + 1;
            s.Do("click MailBoxButton", "wait 1", "click MailButton " + index, "wait 1");
            Assert.Equal(after, Assert.Single(s.Saved().UsrUnitList, u => u.MstUnitId == mail.MstUnitId).LimitBreak);
        }
    }

    [Fact]
    public void RoomCharactersAnswerEachOthersSpineEventsThroughTheMessageBroker()
    {
        using var s = Home(null, 30);
        var room = Find<HomeRandomEventManager>();
        // Each one-entry weight table forces that draw, and the reflected private field gets the
        // same treatment for the dozing animation.
        var nodoka = room._nodokaRandomEvent;
        // Draws fixed by one-choice tables: Okayu & Korone behind the partition, Lamy on the sofa, Nodoka dozing off.
        room._partitionRandomEvent.PlayAnimRandom(room._partitionRandomEvent.PartitionSkeletonAnimation, new Dictionary<string, int> { ["OkaKoro"] = 1 });
        room._sofaRandomEvent.PlayAnimRandom(room._sofaRandomEvent.SkeletonAnimation, new Dictionary<string, int> { ["ShishiLamy"] = 1 });
        typeof(NodokaRandomEvent).GetField("NodokaAnims", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
            .SetValue(nodoka, new Dictionary<string, int> { ["Standby_SleepFall"] = 1 });
        // Starting the loop on the forced dozing draw and waiting 2.8 seconds lets the Spine
        // events pass through the message broker, so each neighbour switches to its reaction.
        nodoka.LoopAnimRandomNodoka(null);
        s.Do("wait 2.8");
        Assert.Equal("OkaKoro_Hoeru", Anim(room._partitionRandomEvent.PartitionSkeletonAnimation));
        Assert.Equal("Standby_WakeUp", Anim(nodoka.NodokaChanSkeletonAnimation));
        // Track 1 carries the sofa's face animation.
        Assert.Equal("BotanFaceEyeOpen", Anim(room._sofaRandomEvent.SkeletonAnimation, 1));
        Assert.Equal("Mouth/Nico", Anim(room._AchanRandomEvent.AchanSkeletonAnimation));
        Assert.Empty(s.Errors());
    }
}
