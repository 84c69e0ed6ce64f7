using System;
using System.IO;
using System.Linq;
using System.Text.Json;
using HoloParade.Host;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// One run of the game through the host's classes, on its own fresh save folder.
sealed class Session : IDisposable
{
    /// <summary>
    /// A new GUID for each session keeps runs from sharing a save folder.
    /// </summary>
    public readonly string Save = Path.Combine(Path.GetTempPath(), "holoparade-test-" + Guid.NewGuid().ToString("N"));
    public readonly Game Game = new Game(echo: false);
    public static int Seed = 1;

    // With data, the save folder starts with that save, as if the player had played before. The game's draws start from one seed.
    public Session(UsrSaveData data = null)
    {
        // Seeding before Game.Start makes the game's draws repeat from run to run.
        UnityEngine.Random.InitState(Seed);
        if (data != null)
        {
            // The data path is set before ES3.Save so the file lands in this session's folder.
            // Without data, Game.Start gets an empty folder.
            Engine.SetPersistentDataPath(Save);
            ES3.Save("GameData", JsonUtility.ToJson(data));
        }
        Game.Start(Save);
    }

    public string Do(params string[] commands)
    {
        string answer = "";
        // Only the answer to the last command is returned.
        foreach (var c in commands) answer = Game.Run(c);
        return answer;
    }

    public string Show() => Game.Run("show");

    // The texts of that name on the screen, in order.
    public string[] Texts(string name) => Texts(Show(), name);

    /// <summary>
    /// The 4 covers the two leading spaces and ": ". For example, "  RunScore: 12m" gives "12m".
    /// </summary>
    public static string[] Texts(string show, string name) =>
        show.Split('\n').Where(l => l.StartsWith("  " + name + ": ")).Select(l => l.Substring(name.Length + 4)).ToArray();

    // The items of one of the lists `show` ends with (buttons, inputs, bars, images, animations); none without that line.
    public static string[] Listed(string show, string list) =>
        show.Split('\n').Where(l => l.StartsWith(list + ": ")).SelectMany(l => l.Substring(list.Length + 2).Split(", ")).ToArray();

    /// <summary>
    /// Stage ids below 1000 are the story stages.
    /// </summary>
    static readonly (int id, int floor, bool key)[] Story = JsonDocument.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Resources", "MstData", "MstStage.json")))
        .RootElement.GetProperty("Entities").EnumerateArray().Select(e => (e.GetProperty("Id").GetInt32(), e.GetProperty("FloorId").GetInt32(), e.GetProperty("KeyStage").GetBoolean()))
        .Where(x => x.Item1 < 1000).ToArray();

    // A player past the opening who has cleared every story stage up to lastStage (and the floors whose key stages those are).
    // Without allTutorials the runner's tutorial and the battle tutorials after the first are still to come.
    public static UsrSaveData Played(int lastStage, bool allTutorials = true)
    {
        var data = SaveDataModel.GetNewUserData();
        data.GameStarted = true;
        // Since && binds tighter than ||, without allTutorials this keeps BattleBasic plus every
        // tutorial that is neither the runner's nor named Battle….
        data.PlayedTutorials = Enum.GetValues<Enums.Tutorial>()
            .Where(t => allTutorials || t == Enums.Tutorial.BattleBasic || t != Enums.Tutorial.MiniGameRunMikoti && !t.ToString().StartsWith("Battle"))
            .Select(t => (int)t).ToList();
        foreach (var (id, floor, _) in Story.Where(x => x.id <= lastStage))
        {
            data.UsrStages.UsrStageFirstCleared.Add(id);
            data.UsrStages.UsrStageStatusList.Add(new UsrStageStatus { MstStageId = id, MstFloorId = floor, ClearedNum = 1 });
        }
        // A floor counts as cleared when all its key stages are at or below lastStage. A floor
        // without key stages always counts.
        data.UsrFloors.UsrFloorCleared.AddRange(Story.GroupBy(x => x.floor).Where(f => f.All(x => !x.key || x.id <= lastStage)).Select(f => f.Key));
        return data;
    }

    // Title → Start → Home with that save.
    public static Session AtHome(UsrSaveData data)
    {
        var s = new Session(data);
        s.Do("click StartButton", "wait 5");
        // Failing here stops a test whose start never reached Home.
        Assert.StartsWith("scene: Home", s.Show());
        return s;
    }

    /// <summary>
    /// The same folder is reused, so the game starts again on the save it left.
    /// </summary>
    public void Restart() => Game.Start(Save);

    // Title → Opening → Skip → confirm → Home, where a new player's first tutorial is about to start.
    public void ToHome() => Do("click StartButton", "wait 3", "click SkipButton", "click SkipButton", "wait 10");

    // Errors and exceptions the game logged so far.
    public string[] Errors() => Game.Log.Where(l => l.StartsWith("Error: ")).ToArray();

    /// <summary>
    /// This reads what was stored, not the save object in memory.
    /// </summary>
    public UsrSaveData Saved() => JsonUtility.FromJson<UsrSaveData>(ES3.Load<string>("GameData"));

    public void Dispose()
    {
        Game.Dispose();
        // A failed delete only leaves the folder behind; it does not fail the test.
        try { Directory.Delete(Save, true); } catch (IOException) { }
    }
}
