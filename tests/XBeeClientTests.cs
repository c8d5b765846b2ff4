/*
 * One RadioFixture is shared by every test in the class: a radio process on port 91 and one
 * XBeeClient on that port. Handlers that the tests add to the client's events are never removed,
 * so they keep receiving events raised in later tests. Events arrive on the client's reader
 * thread, which is why the results are gathered in concurrent queues.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using Gadgeteer.Modules.Community.XBee;
using Xunit;

public sealed class RadioFixture : IDisposable
{
    public const int Port = 91;
    /// <summary>
    /// Field initializers run in order, so the radio is up and its port exists before the client
    /// opens COM91.
    /// </summary>
    public readonly Radio Radio = new Radio(Port, Environment.CurrentDirectory);
    public readonly XBeeClient Client = new XBeeClient(Port);

    public void Dispose() { Radio.Dispose(); }
}

public class XBeeClientTests : IClassFixture<RadioFixture>
{
    readonly RadioFixture m_fixture;
    XBeeClient Client { get { return m_fixture.Client; } }

    public XBeeClientTests(RadioFixture fixture) { m_fixture = fixture; }

    /// <summary>
    /// Subscribes an enqueue callback, runs act, then waits up to 10 s for count events. It returns
    /// a snapshot of whatever came, which may be fewer than count. The callback stays subscribed
    /// afterwards.
    /// </summary>
    static T[] Collect<T>(Action<Action<T>> subscribe, Action act, int count)
    {
        var events = new ConcurrentQueue<T>();
        subscribe(events.Enqueue);
        act();
        Radio.WaitFor(() => events.Count >= count);
        return events.ToArray();
    }

    NodeDescription DiscoverNode()
    {
        var found = Collect<DiscoverNodesCompletedEventArgs>(add => Client.DiscoverNodesCompleted += (s, e) => add(e), Client.DiscoverNodesAsync, 1);
        // Assert.Single requires that exactly one node answered the discovery.
        return Assert.Single(found).Result.NodeDescription;
    }

    [Fact]
    public void DiscoveryGivesTheStandInsNode()
    {
        NodeDescription node = DiscoverNode();
        Assert.Equal("NODE1", node.NodeIdentifier);
        // The radio prints the node with SH and SL as 8 hex digits and MY as 4, which must match
        // what the parsed frame gave.
        Assert.Contains($"NODE1: SH {node.SerialNumberHigh:X8} SL {node.SerialNumberLow:X8} MY {node.MyAddress:X4}", m_fixture.Radio.Output);
    }

    [Fact]
    public void LocalATCommandsAnswer()
    {
        var answers = Collect<ATResponseReceivedEventArgs>(add => Client.ATResponseReceived += (s, e) => add(e), () =>
        {
            Client.SendLocalATCommandAsync("SH");
            Client.SendLocalATCommandAsync("ZZ");
        }, 2);
        // SH answers with four bytes. The unknown command ZZ comes back with the InvalidCommand
        // status.
        Assert.Equal(new byte[] { 0x00, 0x12, 0xA2, 0x00 }, answers.Single(a => a.Result.ATCommand == "SH").Result.ReturnedBytes);
        Assert.Equal((ushort)APIMessageEnum.InvalidCommand, answers.Single(a => a.Result.ATCommand == "ZZ").Result.CommandStatus);
    }

    [Fact]
    public void UploadsArriveWholeWithOneStatusPerPacket()
    {
        NodeDescription node = DiscoverNode();
        // A 120-character string and 100 data bytes are sent in three uploads: one broadcast and
        // two to the node.
        string text = new string('a', 60) + new string('b', 60);
        byte[] data = Enumerable.Range(0, 100).Select(i => (byte)i).ToArray();
        var completed = new ConcurrentQueue<UploadStringCompletedEventArgs>();
        Client.UploadStringCompleted += (s, e) => completed.Enqueue(e);

        var statuses = Collect<TransmitStatusReceivedEventArgs>(add => Client.TransmitStatusReceived += (s, e) => add(e), () =>
        {
            Client.UploadStringAsync(text);
            Client.UploadStringAsync(node, text);
            Client.UploadDataAsync(node, data);
        }, 6);

        // Six transmit statuses are expected in total, one per packet across the three uploads,
        // each without an error and with delivery status 0.
        Assert.Equal(6, statuses.Count(e => e.Error == null && e.Result.DeliveryStatus == 0));
        // Only the two string uploads raise UploadStringCompleted. UploadDataAsync raises no
        // completion event.
        Assert.Equal(2, completed.Count(e => e.Error == null));
        // The radio prints data as hex byte pairs joined by spaces, such as "00 01 02". The line
        // is waited for because it can be printed after the statuses arrive.
        string dataLine = "message to NODE1 (Data, 100 bytes): " + Convert.ToHexString(data).Chunk(2).Select(c => new string(c)).Aggregate((a, b) => a + " " + b);
        Radio.WaitFor(() => m_fixture.Radio.Output.Contains(dataLine));
        string output = m_fixture.Radio.Output;
        Assert.Contains("message to broadcast (String, 120 bytes): " + text, output);
        Assert.Contains("message to NODE1 (String, 120 bytes): " + text, output);
        Assert.Contains(dataLine, output);
    }

    [Fact]
    public void NodeMessagesRaiseTheirEvents()
    {
        string bmp = Path.Combine(AppContext.BaseDirectory, "small.bmp");
        string text = new string('x', 100);
        var strings = new ConcurrentQueue<string>();
        var pictures = new ConcurrentQueue<byte[]>();
        var data = new ConcurrentQueue<byte[]>();
        Client.StringReceived += (s, e) => strings.Enqueue(e.Message);
        Client.PictureReceived += (s, e) => pictures.Enqueue(e.Data);
        Client.DataReceived += (s, e) => data.Enqueue(e.Data);

        m_fixture.Radio.Send("string " + text);
        m_fixture.Radio.Send("picture " + bmp);
        m_fixture.Radio.Send("data 00FF7E7D");
        // Only the data event is waited on, since it was sent last. The string and the picture are
        // expected to have arrived by then.
        Radio.WaitFor(() => !data.IsEmpty);

        Assert.Equal(text, Assert.Single(strings));
        Assert.Equal(File.ReadAllBytes(bmp), Assert.Single(pictures));
        // The bytes 0x7E and 0x7D come through as data unchanged.
        Assert.Equal(new byte[] { 0x00, 0xFF, 0x7E, 0x7D }, Assert.Single(data));
    }

    [Fact]
    public void FunctionalTestsPassWithTheExpectedPeersOnly()
    {
        // With one peer expected, all nine tests run and pass. t.ToString() serves as the failure
        // message.
        BaseTest[] tests = Client.RunFunctionalTests(1);
        Assert.Equal(9, tests.Length);
        Assert.All(tests, t => Assert.True(t.Passed, t.ToString()));

        // Expecting two peers makes node discovery, which always runs first, fail. Whether the run
        // halts after it is not asserted.
        BaseTest discovery = Client.RunFunctionalTests(2)[0];
        Assert.IsType<NodeDiscoveryTest>(discovery);
        Assert.False(discovery.Passed);
    }

    [Fact]
    public void HistoryPrintsTheBytesReceived()
    {
        var printed = new StringWriter();
        TextWriter console = Console.Out;
        Client.RecordBytesReceivedHistory = true;
        // History is recorded while the MY command's answer arrives. Console.Out is swapped only
        // around the print, because Debug.Print writes with Console.WriteLine.
        Collect<ATResponseReceivedEventArgs>(add => Client.ATResponseReceived += (s, e) => add(e), () => Client.SendLocalATCommandAsync("MY"), 1);
        Console.SetOut(printed);
        try { Client.PrintBytesReceivedHistory(); }
        finally { Console.SetOut(console); Client.RecordBytesReceivedHistory = false; }
        // The history may also hold earlier bytes, so only the AT response's start is looked for.
        // Its length 7 counts the type, the frame id, two command bytes, a status and the two MY
        // bytes.
        Assert.Contains("0x7E,0x00,0x07,0x88", printed.ToString());
    }
}
