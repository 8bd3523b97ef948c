/*
 * Hosts the game for tests. TestEnv sets the environment and starts the server once, and each
 * GameHost loads fresh copies of the UnityEngine, Plugins and Game assemblies and drives them
 * through static methods of Host by reflection. Tests run serially because the environment,
 * console and port are process-wide.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Loader;
using GameServer;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// The shared setting of every test: the server stand-in where the shipped NetConfig points, the
// hosts written into the code mapped to it, PlayerPrefs in a temporary folder, frames that wait for
// the requests in flight.
static class TestEnv
{
    public static readonly Server Server;

    static TestEnv()
    {
        Environment.SetEnvironmentVariable("UNITY_HOST_MAP", "assets.example=http://127.0.0.1:8080,cdn.example=http://127.0.0.1:8080");
        Environment.SetEnvironmentVariable("UNITY_DATA_PATH", NewFolder());
        Server = new Server(Path.Combine(AppContext.BaseDirectory, "data.json"));
        Server.Start(8080);
        // This sets the flag on the default context's Host, so each GameHost sets its own copy
        // again.
        UnityEngine.Host.WaitForNetwork = true;
    }

    public static string NewFolder() => Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));

    public static void Run(float seconds)
    {
        for (float t = 0; t < seconds; t += 0.1f) UnityEngine.Host.Frame(0.1f);
    }
}

// One fresh install of the game, booted as the Unity player boots it, in its own load context so
// that the game's statics start anew; driven by clicks and frames, read through its screen.
sealed class GameHost : IDisposable
{
    sealed class Context : AssemblyLoadContext
    {
        /// <summary>
        /// Other names return null and resolve from the default context, which all hosts share.
        /// </summary>
        protected override Assembly Load(AssemblyName name) => name.Name is "UnityEngine" or "Plugins" or "Game"
            ? LoadFromAssemblyPath(Path.Combine(AppContext.BaseDirectory, name.Name + ".dll")) : null;
    }

    readonly Context context = new Context();
    readonly Type host;
    readonly Assembly game;
    readonly TextWriter console = Console.Out;
    readonly StringWriter log = new StringWriter();

    public GameHost(bool boot = true)
    {
        // Reading the field forces TestEnv's static constructor, and so the server, to run first.
        _ = TestEnv.Server;
        // A new folder per host gives a fresh PlayerPrefs install.
        Environment.SetEnvironmentVariable("UNITY_DATA_PATH", TestEnv.NewFolder());
        host = context.LoadFromAssemblyName(new AssemblyName("UnityEngine")).GetType("UnityEngine.Host");
        game = context.LoadFromAssemblyName(new AssemblyName("Game"));
        host.GetField("WaitForNetwork").SetValue(null, true);
        Console.SetOut(TextWriter.Synchronized(log));
        if (boot)
        {
            Do("Boot");
            Do("Focus", true);
            Run(3);
        }
    }

    object Do(string method, params object[] args) => host.GetMethod(method).Invoke(null, args);

    public void Run(float seconds)
    {
        // The loop runs whole 0.1 s frames until the total reaches the request: Run(0.25f) runs
        // three frames, 0.3 s.
        for (float t = 0; t < seconds; t += 0.1f) Do("Frame", 0.1f);
    }

    public void Click(string path, float seconds = 1)
    {
        // Host.Click returns null on success. Any other value fails the test and is shown by the
        // assertion.
        Assert.Null(Do("Click", path));
        Run(seconds);
    }

    public string Screen => (string)Do("Dump");
    public string Log => log.ToString();
    public void Boot() => Do("Boot");
    public void Focus(bool on) => Do("Focus", on);
    public void Network(bool on) => Do("Network", on);

    /// <summary>
    /// Single throws unless exactly one server record has the game's device id as its token.
    /// </summary>
    public PlayerState Player => TestEnv.Server.Players.Values.Single(p => p.Token == (string)Get("SystemInfo", "deviceUniqueIdentifier", "UnityEngine"));

    Type Type(string name, string assembly) => assembly == null ? game.GetType(name) : context.Assemblies.First(a => a.GetName().Name == assembly).GetType(assembly + "." + name);

    public object Get(string type, string member, string assembly = null)
    {
        var t = Type(type, assembly);
        // Public properties are tried first, then fields of any visibility. The result is null
        // when neither exists.
        return t.GetProperty(member)?.GetValue(null) ?? t.GetField(member, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)?.GetValue(null);
    }

    public void Set(string type, string member, object value)
    {
        var t = game.GetType(type);
        if (t.GetProperty(member) is PropertyInfo p) p.SetValue(null, value);
        else t.GetField(member).SetValue(null, value);
    }

    public object Call(string type, string method, params object[] args) =>
        game.GetType(type).GetMethods().First(m => m.Name == method && m.GetParameters().Length == args.Length).Invoke(null, args);

    public void Dispose()
    {
        Console.SetOut(console);
    }
}
