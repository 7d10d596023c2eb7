using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using UnityEngine;

// A test's own world: a fresh data folder (the engine stand-in reads PUZZLES_DATA through .NET, the native
// library through libc, so both are set), the log of a run, and the scene loader's static state.
static class TestData
{
    [DllImport("libc", EntryPoint = "setenv")]
    static extern int setenv(string name, string value, int overwrite);

    public static string Fresh()
    {
        string dir = Path.Combine(Path.GetTempPath(), "puzzles-test-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        Use(dir);
        return dir;
    }

    public static void Use(string dir)
    {
        Environment.SetEnvironmentVariable("PUZZLES_DATA", dir);
        setenv("PUZZLES_DATA", dir, 1);
    }

    // What the engine's log said while run ran.
    public static string Logged(Action run)
    {
        var old = Engine.Log;
        var w = new StringWriter();
        Engine.Log = w;
        try { run(); } finally { Engine.Log = old; }
        return w.ToString();
    }

    // The scene loader keeps the active scene in a static that outlives Engine.Reset.
    public static void ForgetActiveScene()
    {
        typeof(GSSceneLoader).GetField("_activeScene", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
    }
}
