/*
 * Runs the console program as its own dotnet process against a radio process on port 92 and feeds
 * it a fixed script of input lines. It then waits on what both processes print and checks the
 * console's messages, the radio's view of the broadcast, and the picture file the console wrote.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using Xunit;

public class ConsoleTests
{
    [Fact]
    public void ConsoleTalksToTheRadio()
    {
        // A fresh temp folder is the working directory for both processes, so receivedImage.bmp is
        // looked for there at the end.
        string folder = Directory.CreateTempSubdirectory("xbee-console").FullName;
        using var radio = new Radio(92, folder);
        var start = new ProcessStartInfo("dotnet") { WorkingDirectory = folder, RedirectStandardInput = true, RedirectStandardOutput = true };
        start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "GadgeteerModulesCommunityXBeeInt.dll"));
        using Process console = Process.Start(start);
        var output = new StringBuilder();
        console.OutputDataReceived += (sender, e) => { lock (output) output.AppendLine(e.Data); };
        console.BeginOutputReadLine();
        string Printed() { lock (output) return output.ToString(); }

        // The bad inputs ("seven", "93", a bare "send", "fly") each have a message asserted below.
        // "test" starts the functional tests, which print a line per test.
        foreach (string line in new[] { "seven", "93", "92", "send hello radio", "send", "fly", "test" })
        {
            console.StandardInput.WriteLine(line);
        }
        console.StandardInput.Flush();
        // This waits for the name of the last functional test before the radio sends anything.
        Radio.WaitFor(() => Printed().Contains("TestName: SmallUploadDataAsyncTest"), 30000);
        radio.Send("picture " + Path.Combine(AppContext.BaseDirectory, "small.bmp"));
        radio.Send("string hi there");
        // WaitFor returns silently on timeout, so a missed message only shows up in the asserts
        // that follow.
        Radio.WaitFor(() => Printed().Contains("hi there") && radio.Output.Contains("hello radio"));
        console.StandardInput.WriteLine("exit");
        console.StandardInput.Flush();
        Assert.True(console.WaitForExit(10000));

        string printed = Printed();
        Assert.Contains("Invalid format, enter a number.", printed);
        Assert.Contains("Invalid COM Port: ", printed);
        Assert.Contains("message to broadcast (String, 11 bytes): hello radio", radio.Output);
        Assert.Contains("invalid argument, send command must have some text to send", printed);
        Assert.Contains("I don't know how to fly", printed);
        Assert.DoesNotContain("Success: False", printed);
        Assert.Contains("Picture received, 90 total bytes.", printed);
        // Only the lengths of the sent and saved pictures are compared, not their bytes.
        Assert.Equal(File.ReadAllBytes(Path.Combine(AppContext.BaseDirectory, "small.bmp")).Length, File.ReadAllBytes(Path.Combine(folder, "receivedImage.bmp")).Length);
        Assert.Contains("received string" + Environment.NewLine + "hi there", printed);
    }
}
