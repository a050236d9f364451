// Runs the server stand-in and the game (example/) as the README's start does, and types device lines into it.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

public sealed class ServerProcess : IDisposable
{
    public readonly string Url;
    readonly RunningProcess process;

    /// <summary>Settings are the server's NAME=VALUE start arguments (adfree=USERNAME, banner=TIERS, ...).</summary>
    public ServerProcess(params string[] settings)
    {
        // Binding to port 0 lets the system pick a free port; the listener is stopped at once so
        // the server can bind that same number.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        Url = "http://127.0.0.1:" + port + "/";
        // The port goes first and the settings follow, space-separated, so adfree=USERNAME on port
        // 5123 becomes the arguments "5123 adfree=USERNAME".
        process = new RunningProcess(Built("stubs/Server", "Server.dll"), port + " " + string.Join(" ", settings), null);
        // Blocks up to 30 seconds for the server's start line so that games launched next find it
        // listening.
        process.WaitFor("game server stand-in on", 30);
    }

    public string Log { get { return process.Output; } }
    public bool WaitFor(string text, double seconds = 10) { return process.WaitFor(text, seconds); }
    public void Dispose() { process.Dispose(); }

    /// <summary>
    /// Climbs from the test binaries to the folder holding Dominoes.csproj, then takes Release when
    /// the test run itself sits under a /Release/ folder and Debug otherwise.
    /// </summary>
    internal static string Built(string project, string dll)
    {
        string dir = AppContext.BaseDirectory;
        while (!File.Exists(Path.Combine(dir, "Dominoes.csproj"))) dir = Path.GetDirectoryName(dir.TrimEnd('/'));
        string configuration = AppContext.BaseDirectory.Contains("/Release/") ? "Release" : "Debug";
        return Path.Combine(dir, project, "bin", configuration, "net10.0", dll);
    }
}

/// <summary>One device: the example program with its own data folder, against the server.</summary>
public sealed class GameProcess : IDisposable
{
    readonly RunningProcess process;
    public readonly string DataFolder;

    public GameProcess(ServerProcess server, string dataFolder = null)
    {
        // Without a given folder each device gets a fresh temporary one; passing an earlier
        // device's folder starts a new device on that device's saved data.
        DataFolder = dataFolder ?? Directory.CreateTempSubdirectory("domino-device").FullName;
        process = new RunningProcess(ServerProcess.Built("example", "Example.dll"), "", new Dictionary<string, string>
        {
            { "DOMINO_SERVER", server.Url }, { "DOMINO_DATA", DataFolder },
        });
    }

    public string Output { get { return process.Output; } }

    /// <summary>Types the lines, then waits until the output holds the text.</summary>
    public bool Type(string expected, double seconds, params string[] lines)
    {
        // Output from before the typed lines is skipped, so text already printed cannot satisfy
        // the wait.
        int from = process.Length;
        foreach (string line in lines) process.WriteLine(line);
        return process.WaitFor(expected, seconds, from);
    }

    /// <summary>A new device on Welcome.</summary>
    public static GameProcess OnWelcome(ServerProcess server, string dataFolder = null)
    {
        var device = new GameProcess(server, dataFolder);
        Xunit.Assert.True(device.Type("view: WelcomeViewController", 40, "wait 6", "screen"), device.Output);
        return device;
    }

    /// <summary>Types the lines, then looks at the screen until it shows the text (messages that hide again included).</summary>
    public string See(string text, params string[] lines) { return See(text, 40, lines); }

    /// <summary>
    /// Typing with zero seconds sends the lines without waiting; the screen is then printed again
    /// and again, so a message that shows and hides is still caught if it is up during one of the
    /// prints.
    /// </summary>
    public string See(string text, double seconds, params string[] lines)
    {
        Type("", 0, lines);
        var clock = Stopwatch.StartNew();
        string screen = "";
        while (clock.Elapsed.TotalSeconds < seconds && !screen.Contains(text)) screen = Screen();
        Xunit.Assert.True(screen.Contains(text), text + " not seen in:\n" + Output);
        return screen;
    }

    /// <summary>Prints the screen and returns it.</summary>
    public string Screen()
    {
        int from = process.Length;
        process.WriteLine("screen");
        process.WaitFor("view:", 10, from);
        // The sleep gives the rest of the screen dump time to arrive after its view: line; only
        // output after the typed command is returned.
        Thread.Sleep(200);
        return process.Output.Substring(from);
    }

    public string Log { get { string f = Path.Combine(DataFolder, "Player.log"); return File.Exists(f) ? File.ReadAllText(f) : ""; } }
    public void Dispose()
    {
        try { process.WriteLine("quit"); } catch (IOException) { } // the game may have quit already
        // Quit is typed first so the three-second wait in RunningProcess.Dispose can see the game
        // end on its own before it is killed.
        process.Dispose();
    }
}

/// <summary>
/// Runs a built dll under dotnet with all three standard streams redirected, and gathers standard
/// output and standard error line by line into one shared buffer.
/// </summary>
sealed class RunningProcess : IDisposable
{
    readonly Process process;
    /// <summary>
    /// Filled from the reader threads and read from the test thread, so every access locks it.
    /// </summary>
    readonly StringBuilder output = new StringBuilder();

    public RunningProcess(string dll, string arguments, Dictionary<string, string> environment)
    {
        var info = new ProcessStartInfo("dotnet", "\"" + dll + "\" " + arguments)
        {
            RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true, UseShellExecute = false,
        };
        if (environment != null) foreach (var pair in environment) info.Environment[pair.Key] = pair.Value;
        process = Process.Start(info);
        process.OutputDataReceived += (s, e) => { if (e.Data != null) lock (output) output.AppendLine(e.Data); };
        process.ErrorDataReceived += (s, e) => { if (e.Data != null) lock (output) output.AppendLine(e.Data); };
        process.BeginOutputReadLine();
        process.BeginErrorReadLine();
    }

    public string Output { get { lock (output) return output.ToString(); } }
    public int Length { get { lock (output) return output.Length; } }
    public void WriteLine(string line) { process.StandardInput.WriteLine(line); process.StandardInput.Flush(); }

    /// <summary>
    /// Polls every 50 ms from the given offset; output is checked before exit, so text printed just
    /// before the process ended still counts, and an exited process without it returns false at
    /// once.
    /// </summary>
    public bool WaitFor(string text, double seconds, int from = 0)
    {
        var clock = Stopwatch.StartNew();
        while (clock.Elapsed.TotalSeconds < seconds)
        {
            if (Output.IndexOf(text, from, StringComparison.Ordinal) >= 0) return true;
            if (process.HasExited) return false;
            Thread.Sleep(50);
        }
        return false;
    }

    public void Dispose()
    {
        // Kill(true) ends the whole process tree.
        if (!process.WaitForExit(3000)) process.Kill(true);
        process.Dispose();
    }
}
