using System;
using System.IO;
using GameStart;

// A test's run of the start program: a fresh persistent data folder, the typed commands, the server stand-in when the
// test starts one, and a reset of the whole game before and after, as a fresh process would be.
public abstract class PlayerTest : IDisposable
{
    protected readonly string data = Path.Combine(Path.GetTempPath(), "GameTests-" + Guid.NewGuid().ToString("N"));
    protected Commands commands = new Commands(false);
    protected ServerStandIn server;

    protected PlayerTest() { Scenes.Reset(); }

    public virtual void Dispose()
    {
        Scenes.Reset();
        server?.Dispose();
        if (Directory.Exists(data)) Directory.Delete(data, true);
    }

    // Types the commands; returns what they printed (the screen, for show).
    protected string Run(params string[] lines)
    {
        var screen = new StringWriter();
        foreach (string line in lines) commands.Execute(line, screen);
        return screen.ToString();
    }
}
