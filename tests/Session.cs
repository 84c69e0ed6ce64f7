using System;
using System.IO;
using System.Linq;
using HoloParade.Host;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// One run of the game through the host's classes, on its own fresh save folder.
sealed class Session : IDisposable
{
    public readonly string Save = Path.Combine(Path.GetTempPath(), "holoparade-test-" + Guid.NewGuid().ToString("N"));
    public readonly Game Game = new Game(echo: false);
    public static int Seed = 1;

    // With data, the save folder starts with that save, as if the player had played before. The game's draws start from one seed.
    public Session(UsrSaveData data = null)
    {
        UnityEngine.Random.InitState(Seed);
        if (data != null)
        {
            Engine.SetPersistentDataPath(Save);
            ES3.Save("GameData", JsonUtility.ToJson(data));
        }
        Game.Start(Save);
    }

    public string Do(params string[] commands)
    {
        string answer = "";
        foreach (var c in commands) answer = Game.Run(c);
        return answer;
    }

    public string Show() => Game.Run("show");

    public void Restart() => Game.Start(Save);

    // Title → Opening → Skip → confirm → Home, where a new player's first tutorial is about to start.
    public void ToHome() => Do("click StartButton", "wait 3", "click SkipButton", "click SkipButton", "wait 10");

    // Errors and exceptions the game logged so far.
    public string[] Errors() => Game.Log.Where(l => l.StartsWith("Error: ")).ToArray();

    public UsrSaveData Saved() => JsonUtility.FromJson<UsrSaveData>(ES3.Load<string>("GameData"));

    public void Dispose()
    {
        Game.Dispose();
        try { Directory.Delete(Save, true); } catch (IOException) { }
    }
}
