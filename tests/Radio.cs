/*
 * Starts stubs/xbee_radio.py under python3 with the port number in a given folder and collects
 * what it prints. The constructor blocks until it reports "radio ready". Send writes one line to
 * its input, and Dispose closes the input and waits for it to exit.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;

/// <summary>
/// Runs stubs/xbee_radio.py in a folder, where it links COM + port, and keeps what it prints.
/// </summary>
public sealed class Radio : IDisposable
{
    /// <summary>
    /// The search walks up the parent folders of the test binaries until one holds
    /// stubs/xbee_radio.py.
    /// </summary>
    public static readonly string Root = FindRoot(AppContext.BaseDirectory);
    readonly Process m_process;
    readonly StringBuilder m_output = new StringBuilder();

    public Radio(int port, string folder)
    {
        var start = new ProcessStartInfo("python3") { WorkingDirectory = folder, RedirectStandardInput = true, RedirectStandardOutput = true };
        start.ArgumentList.Add(Path.Combine(Root, "stubs", "xbee_radio.py"));
        start.ArgumentList.Add(port.ToString());
        m_process = Process.Start(start);
        m_process.OutputDataReceived += (sender, e) => { lock (m_output) m_output.AppendLine(e.Data); };
        m_process.BeginOutputReadLine();
        // WaitFor doesn't throw, so the constructor returns after 10 s even if "radio ready" never
        // appears.
        WaitFor(() => Output.Contains("radio ready"));
    }

    public string Output { get { lock (m_output) return m_output.ToString(); } }

    /// <summary>A line on the stand-in's input: node 1 sends to the host.</summary>
    public void Send(string line) { m_process.StandardInput.WriteLine(line); m_process.StandardInput.Flush(); }

    /// <summary>
    /// Polls every 20 ms. On timeout it just returns, so callers check the outcome with their own
    /// asserts.
    /// </summary>
    public static void WaitFor(Func<bool> condition, int milliseconds = 10000)
    {
        var timer = Stopwatch.StartNew();
        while (!condition() && timer.ElapsedMilliseconds < milliseconds) Thread.Sleep(20);
    }

    public void Dispose()
    {
        m_process.StandardInput.Close();
        // The wait is capped at 5 s and the process isn't killed if it is still running.
        m_process.WaitForExit(5000);
    }

    static string FindRoot(string folder)
    {
        while (!File.Exists(Path.Combine(folder, "stubs", "xbee_radio.py"))) folder = Path.GetDirectoryName(folder);
        return folder;
    }
}
