using System.IO;
using System.Linq;
using Xunit;

// Unity's statics are global, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Loads the start's world in a fresh working folder, so each test has its own config file.</summary>
static class World
{
    public static void Load()
    {
        var folder = Path.Combine(Path.GetTempPath(), "halloween-tests", Path.GetRandomFileName());
        Directory.CreateDirectory(folder); Directory.SetCurrentDirectory(folder);
        Launcher.Load();
    }

    /// <summary>Runs a command, then a frame, as the start does.</summary>
    public static string Run(string command) { var output = Launcher.Run(command); Launcher.Frames(1); return output; }

    public static string[] Show(string filter) => Launcher.Run("show " + filter).Split('\n').Where(l => l.Length > 0).ToArray();
}
