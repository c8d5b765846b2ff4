/*
 * Splits a payload into packets of at most 78 data bytes. Each packet gets a four-byte header
 * holding the multipart marker, the total packet count, the packet index and the data type. Each
 * packet is then wrapped in a transmit request frame, sent as a broadcast when no destination node
 * is given or addressed to that node otherwise. Every packet shares the same correlation ID.
 */
using System;

namespace Gadgeteer.Modules.Community.XBee
{
    public static class MultipartMessageBuilder
    {
        public static TransmitRequest[] BuildMultipartBroadcastMessage(byte[] data, MessageDataTypeEnum messageDataType, ushort correlationId)
        {
            return BuildMultipartMessage(null, data, messageDataType, correlationId);
        }

        public static TransmitRequest[] BuildMultipartMessage(NodeDescription destinationNode, byte[] data, MessageDataTypeEnum messageDataType, ushort correlationId)
        {
            var maxPayloadPerPacket = 78;
            // For example, 200 bytes give ceil(200/78) = 3 packets of 78, 78 and 44 data bytes.
            // Empty data gives an empty array.
            var numPackets = (int)Math.Ceiling((double)data.Length / maxPayloadPerPacket);

            var multipartMessage = new TransmitRequest[numPackets];

            var packetSize = maxPayloadPerPacket;
            var totalBytesSent = 0;
            for (int i = 0; i < multipartMessage.Length; ++i)
            {
                // Every packet is full except possibly the last, which takes whatever remains.
                packetSize = (data.Length - totalBytesSent) >= maxPayloadPerPacket ? maxPayloadPerPacket : data.Length - totalBytesSent;
                var packet = new byte[packetSize + 4];
                packet[0] = (byte)APIMessageEnum.MultiPartMessage; // important
                packet[1] = (byte)multipartMessage.Length; // important. This is the total number of packets in the complete message
                packet[2] = (byte)i;
                packet[3] = (byte)messageDataType;
                // The data is copied in after the four header bytes, and totalBytesSent advances
                // the source offset for the next packet.
                Array.Copy(data, totalBytesSent, packet, 4, packetSize);
                totalBytesSent += packetSize;

                if (destinationNode == null)
                    multipartMessage[i] = new TransmitRequest { Message = APIMessageBuilder.BuildBroadcastTransmitRequest(packet, correlationId) };
                else
                    multipartMessage[i] = new TransmitRequest { Message = APIMessageBuilder.BuildTransmitRequest(destinationNode, packet, correlationId) };
            }

            return multipartMessage;
        }
    }
}
