/*
 * Checks the frame builders and parsers with no radio: built frames carry a valid length, checksum
 * and address bytes, parsed frames give back their fields, a multipart split joins back in order,
 * and malformed frames throw XBeeClientException.
 */
using System.Linq;
using Gadgeteer.Modules.Community;
using Gadgeteer.Modules.Community.XBee;
using Xunit;

public class FrameTests
{
    /// <summary>Wraps a frame body (type byte on) in the start byte, the length and the checksum.</summary>
    internal static byte[] Frame(params byte[] body)
    {
        // Only the low length byte is filled, so bodies must stay under 256 bytes. The checksum is
        // 0xFF minus the byte sum, kept to 8 bits. For the body 0x08, 1, 'S', 'H' the sum is
        // 8+1+83+72 = 0xA4, giving 0x5B as expected at 604.
        return new byte[] { 0x7E, 0, (byte)body.Length }.Concat(body).Append((byte)(0xFF - body.Sum(b => b) & 0xFF)).ToArray();
    }

    /// <summary>
    /// The length field counts everything but the start byte, the two length bytes and the
    /// checksum. The body plus checksum must sum to 0xFF modulo 256.
    /// </summary>
    static void AssertFramed(byte[] frame)
    {
        Assert.Equal(0x7E, frame[0]);
        Assert.Equal(frame.Length - 4, (frame[1] << 8) + frame[2]);
        Assert.Equal(0xFF, frame.Skip(3).Sum(b => b) & 0xFF);
    }

    static readonly NodeDescription Node = new NodeDescription { SerialNumberHigh = 0x0012A200, SerialNumberLow = 0x40B05021, MyAddress = 0x1A21 };

    [Fact]
    public void BuiltFramesHaveTheirLengthChecksumAndAddress()
    {
        byte[] broadcast = APIMessageBuilder.BuildBroadcastTransmitRequest("hello world", 0x0102);
        AssertFramed(broadcast);
        // Frame id 0x02 is the low byte of correlation id 0x0102. After it come the 64-bit and
        // 16-bit broadcast addresses.
        Assert.Equal(new byte[] { 0x10, 0x02, 0, 0, 0, 0, 0, 0, 0xFF, 0xFF, 0xFF, 0xFE }, broadcast.Skip(3).Take(12));

        byte[] unicast = APIMessageBuilder.BuildTransmitRequest(Node, new byte[] { 1, 2, 3 }, 7);
        AssertFramed(unicast);
        // Skipping 5 passes the start byte, the length, the type and the frame id. SH, SL and MY
        // follow big-endian, byte for byte as set in Node.
        Assert.Equal(new byte[] { 0x00, 0x12, 0xA2, 0x00, 0x40, 0xB0, 0x50, 0x21, 0x1A, 0x21 }, unicast.Skip(5).Take(10));
        // The data starts at 17, two bytes after MY.
        Assert.Equal(new byte[] { 1, 2, 3 }, unicast.Skip(17).Take(3));

        Assert.Equal(new byte[] { 0x7E, 0, 4, 0x08, 1, (byte)'S', (byte)'H', 0x5B }, APIMessageBuilder.BuildATCommand("SH", 1));

        byte[] statusFrame = APIMessageBuilder.BuildTransmitStatus(0x24);
        AssertFramed(statusFrame);
        TransmitStatus status = APIMessageFactory.CreateTransmitStatus(statusFrame);
        Assert.Equal(0x24, status.DeliveryStatus);
        Assert.Equal(0x8D84, status.DestinationAddress);
    }

    [Fact]
    public void NodeDiscoveryFrameGivesTheNode()
    {
        // With the start byte and length in front, MY lands at 8-9, SH at 10-13, SL at 14-17 and
        // "NODE1" at 18-22, with its 0x00 at 23. The device type 0x02 is at 23+3 = 26. The frame
        // is 33 bytes, exactly the 23+10 minimum.
        byte[] frame = Frame(new byte[] { 0x88, 3, (byte)'N', (byte)'D', 0, 0x1A, 0x21, 0x00, 0x12, 0xA2, 0x00, 0x40, 0xB0, 0x50, 0x21 }
            .Concat("NODE1"u8.ToArray()).Concat(new byte[] { 0, 0xFF, 0xFE, 0x02, 0, 0xC1, 0x05, 0x10, 0x1E }).ToArray());

        NodeDiscoveryResponse response = Assert.IsType<NodeDiscoveryResponse>(APIMessageFactory.CreateATResponse(frame));
        NodeDescription node = response.NodeDescription;
        Assert.Equal((0x0012A200u, 0x40B05021u, (ushort)0x1A21, "NODE1", DeviceTypeEnum.EndDevice),
            (node.SerialNumberHigh, node.SerialNumberLow, node.MyAddress, node.NodeIdentifier, node.DeviceType));
        Assert.Contains("NODE1", response.ToString());
        // Status byte 1 in an AT response shows as ERROR.
        Assert.Contains("ERROR", APIMessageFactory.CreateATResponse(Frame(0x88, 4, (byte)'S', (byte)'H', 1)).ToString());
    }

    [Fact]
    public void ReceivedMultipartFrameGivesHeaderSenderAndData()
    {
        // After the addresses and the options byte comes the multipart header: 0x7C, total 3,
        // ordinal 1 and a type byte of 2 (Data). "hi" is the body.
        TransmitReceive received = APIMessageFactory.CreateTransmitReceive(
            Frame(0x90, 0x00, 0x12, 0xA2, 0x00, 0x40, 0xB0, 0x50, 0x21, 0x1A, 0x21, 0x01, 0x7C, 3, 1, 2, (byte)'h', (byte)'i'));

        Assert.Equal((0x0012A20040B05021ul, (ushort)0x1A21, (ushort)1), (received.SourceAddress64Bit, received.SourceNetworkAddress16Bit, received.ReceiveOptions));
        Assert.Equal((true, 3, 1, MessageDataTypeEnum.Data), (received.MultipartMessage, received.TotalPacketCount, received.MessageOrdinal, received.MessageDataType));
        Assert.Equal("hi", received.MessageBody);
    }

    [Fact]
    public void MultipartMessageSplitsAndJoinsBack()
    {
        byte[] data = Enumerable.Range(0, 650).Select(i => (byte)i).ToArray();
        // 650 bytes are split into 9 packets with frame id 5.
        TransmitRequest[] packets = MultipartMessageBuilder.BuildMultipartMessage(Node, data, MessageDataTypeEnum.Picture, 5);

        Assert.Equal(9, packets.Length);
        for (int i = 0; i < packets.Length; i++)
        {
            AssertFramed(packets[i].Message);
            // Each header sits at 17: 0x7C, the count 9, the ordinal, and type byte 1 for Picture.
            Assert.Equal(new byte[] { 0x7C, 9, (byte)i, 1 }, packets[i].Message.Skip(17).Take(4));
        }
        // Each payload runs from 21 up to the checksum, hence Length - 22. Joined in packet order,
        // the payloads must equal the input.
        Assert.Equal(data, packets.SelectMany(p => p.Message.Skip(21).Take(p.Message.Length - 22)));
    }

    [Fact]
    public void BadFramesThrow()
    {
        // Each frame is malformed in one way: too short, an ND answer cut off after MY, a receive
        // frame without its addresses, a wrong start byte, and a wrong type byte for a status.
        Assert.Throws<XBeeClientException>(() => APIMessageFactory.CreateATResponse(new byte[] { 0x7E, 0, 2, 0x88, 1 }));
        Assert.Throws<XBeeClientException>(() => APIMessageFactory.CreateATResponse(Frame(0x88, 1, (byte)'N', (byte)'D', 0, 0x1A)));
        Assert.Throws<XBeeClientException>(() => APIMessageFactory.CreateTransmitReceive(Frame(0x90, 1, 2, 3)));
        Assert.Throws<XBeeClientException>(() => APIMessageFactory.CreateTransmitStatus(new byte[] { 0x7D, 0, 7, 0x8B, 1, 0, 0, 0, 0, 0, 0 }));
        Assert.Throws<XBeeClientException>(() => APIMessageFactory.CreateTransmitStatus(Frame(0x90, 1, 0, 0, 0, 0, 0)));
    }
}
