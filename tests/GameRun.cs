// One run of the game through the host, as a player drives it with typed commands.
using System;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class GameRun
{
    public readonly HostGame Host;
    public readonly string Data;

    public GameRun(string data = null, int seed = 1, string language = "English", string server = null, string facebook = null, string wechat = null)
    {
        Data = data ?? Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));
        Host = new HostGame(Data, server, seed, language, facebook, wechat);
    }

    /// Runs typed commands and returns what they printed.
    public string Do(params string[] lines)
    {
        var sb = new StringBuilder();
        foreach (var line in lines) sb.AppendLine(Host.Run(line));
        return sb.ToString();
    }

    public string Screen => Host.Screen();

    public string Board => Host.Board();

    public static T Find<T>(string which = null) where T : Component => (T)HostGame.Find(typeof(T).Name + (which == null ? "" : "#" + which));

    public static GameData GD => GameData.Instance;

    /// From the start screen of a new profile straight into level 1, past its first guide.
    public GameRun IntoFirstLevel()
    {
        Do("wait 1", "click StartUIController.PlayBtnClick", "wait 4", "tap 3 3", "wait 0.5", "tap 3 3", "wait 0.5", "tap 3 3", "wait 1");
        return this;
    }
}

/// A test whose runs must print no script exception: each one is a defect of the job under test.
public abstract class GameTest : IDisposable
{
    readonly TextWriter stderr = Console.Error;
    readonly StringWriter errors = new StringWriter();

    protected GameTest() => Console.SetError(errors);

    public void Dispose()
    {
        Console.SetError(stderr);
        Assert.DoesNotContain("exception:", errors.ToString());
    }
}
