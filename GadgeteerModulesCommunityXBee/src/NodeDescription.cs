/*
 * One remote node as a node discovery (ND) response describes it. NodeDiscoveryResponse fills it
 * from the frame, and the transmit request builders address the node by its serial number.
 */
using System.Text;

namespace Gadgeteer.Modules.Community.XBee
{
    public class NodeDescription
    {
        #region Properties
        public uint SerialNumberHigh { get; set; }
        public uint SerialNumberLow { get; set; }
        public ushort MyAddress { get; set; }
        public string NodeIdentifier { get; set; }
        public DeviceTypeEnum DeviceType { get; set; }
        #endregion

        #region Methods
        /// <summary>
        /// Reads a whole ND response frame: MY at 8-9, SH at 10-13, SL at 14-17, then the node
        /// identifier ending in 0x00, the parent address (2), the device type (1), a status (1),
        /// the profile id (2), the manufacturer id (2) and the checksum.
        /// </summary>
        public static NodeDescription ParseNodeDiscoveryResponse(byte[] message)
        {
            int end = 18;
            while (message != null && end < message.Length && message[end] != 0x00)
            {
                end++;
            }

            // The terminator is followed by nine more bytes, the last of them the checksum.
            if (message == null || message.Length < end + 10)
            {
                throw new XBeeClientException("The message is too short for a node discovery response");
            }

            NodeDescription node = new NodeDescription();
            node.MyAddress = Converter.ToUShort(new byte[] { message[8], message[9] });
            node.SerialNumberHigh = Converter.ToUInt(new byte[] { message[10], message[11], message[12], message[13] });
            node.SerialNumberLow = Converter.ToUInt(new byte[] { message[14], message[15], message[16], message[17] });
            node.NodeIdentifier = new string(Encoding.UTF8.GetChars(message, 18, end - 18));
            node.DeviceType = (DeviceTypeEnum)message[end + 3];
            return node;
        }

        public override string ToString()
        {
            return "NodeIdentifier: " + NodeIdentifier
                + ", SH: " + HexUtil.ToHexString(Converter.ToByteArray(SerialNumberHigh))
                + ", SL: " + HexUtil.ToHexString(Converter.ToByteArray(SerialNumberLow))
                + ", MY: " + HexUtil.ToHexString(Converter.ToByteArray(MyAddress))
                + ", DeviceType: " + DeviceType.ToString() + "\n";
        }
        #endregion
    }
}
