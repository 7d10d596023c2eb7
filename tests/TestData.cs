using System;
using System.IO;
using System.Runtime.InteropServices;

// A fresh data folder for a test: the engine stand-in reads PUZZLES_DATA through .NET, the native
// library through libc, so both are set.
static class TestData
{
    [DllImport("libc", EntryPoint = "setenv")]
    static extern int setenv(string name, string value, int overwrite);

    public static string Fresh()
    {
        string dir = Path.Combine(Path.GetTempPath(), "puzzles-test-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        Environment.SetEnvironmentVariable("PUZZLES_DATA", dir);
        setenv("PUZZLES_DATA", dir, 1);
        return dir;
    }
}
