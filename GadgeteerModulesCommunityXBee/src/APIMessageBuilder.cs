/*
 * Builds complete outgoing frames as byte arrays: a fixed first byte, a two-byte length, a frame
 * type, the body and a trailing checksum. Each builder fills every byte except the last, then
 * calls CalculateChecksum, which skips the first three bytes and the last slot. The string
 * overloads encode the text as UTF-8 and delegate to the byte overloads.
 */
using System;
using System.Text;

namespace Gadgeteer.Modules.Community.XBee
{
    public static class APIMessageBuilder
    {
        public static byte[] BuildBroadcastTransmitRequest(string data, ushort correlationId)
        {
            return BuildBroadcastTransmitRequest(Encoding.UTF8.GetBytes(data), correlationId);
        }


        public static byte[] BuildBroadcastTransmitRequest(byte[] data, ushort correlationId)
        {
            //see also http://www.digi.com/support/kbase/kbaseresultdetl?id=2220
            int length = data.Length + 14 + 4;
            // The data is wrapped in 18 bytes of framing: 17 header bytes before it and the
            // checksum after. Example: "hello world" is 11 bytes, giving a 29-byte frame whose
            // length byte is 25 and whose checksum sits at index 28.
            byte[] buffer = new byte[length];
            buffer[0] = (byte)APIMessageEnum.StartDelimiter;
            buffer[1] = 0; //MSB of packet size - always 0
            buffer[2] = (byte)(buffer.Length - 4); //LSB of packet size - maximum packet size is only 100 bytes, so this fits
            buffer[3] = (byte)APIMessageEnum.TransmitRequest;
            // Only the low byte of correlationId is sent, so 0x0102 goes out as 0x02.
            buffer[4] = (byte)correlationId;
            buffer[5] = 0;
            buffer[6] = 0;
            buffer[7] = 0;
            buffer[8] = 0;
            buffer[9] = 0;
            buffer[10] = 0;
            // Bytes 5 to 14 are the same for every broadcast. Only the frame ID and the data vary
            // between calls.
            buffer[11] = 0xFF;
            buffer[12] = 0xFF;
            buffer[13] = 0xFF;
            buffer[14] = 0xFE;
            buffer[15] = 0; //broadcast radius - 0 = maximum hops
            buffer[16] = 0; //options
            Array.Copy(data, 0, buffer, 17, data.Length);
            //fill in the check sum
            buffer[buffer.Length - 1] = (byte)CalculateChecksum(buffer);
            return buffer;
        }

        public static byte[] BuildTransmitRequest(NodeDescription nodeDescription, string data, ushort correlationId)
        {
            return BuildTransmitRequest(nodeDescription, Encoding.UTF8.GetBytes(data), correlationId);
        }

        public static byte[] BuildTransmitRequest(NodeDescription nodeDescription, byte[] data, ushort correlationId)
        {
            int length = data.Length + 18;
            byte[] buffer = new byte[length];
            buffer[0] = (byte)APIMessageEnum.StartDelimiter;
            buffer[1] = 0; //MSB of packet size - always 0
            buffer[2] = (byte)(buffer.Length - 4); //LSB of packet size - maximum packet size is only 100 bytes, so this fits
            buffer[3] = (byte)APIMessageEnum.TransmitRequest;
            buffer[4] = (byte)correlationId;
            //64-bit destination address
            byte[] highBytes = Converter.ToByteArray(nodeDescription.SerialNumberHigh);
            // The 64-bit destination is written as the high serial half, then the low half, each
            // as four bytes most significant first, at indices 5-8 and 9-12. The 16-bit address
            // follows at 13-14.
            for (int i = 0; i < 4; i++)
            {
                buffer[i + 5] = highBytes[i];
            }

            byte[] lowBytes = Converter.ToByteArray(nodeDescription.SerialNumberLow);
            for (int i = 0; i < 4; i++)
            {
                buffer[i + 9] = lowBytes[i];
            }

            byte[] addressBytes = Converter.ToByteArray(nodeDescription.MyAddress);
            for (int i = 0; i < 2; i++)
            {
                buffer[i + 13] = addressBytes[i];
            }

            buffer[15] = 0; //broadcast radius
            buffer[16] = 0; //options
            Array.Copy(data, 0, buffer, 17, data.Length);
            //fill in the check sum
            buffer[buffer.Length - 1] = (byte)CalculateChecksum(buffer);
            return buffer;
        }

        public static byte[] BuildATCommand(string atCommand, ushort correlationId)
        {
            byte[] buffer = new byte[8];
            buffer[0] = (byte)APIMessageEnum.StartDelimiter;
            buffer[1] = 0; //MSB of packet size - always 0
            buffer[2] = 4; //LSB of packet size - fixed at 4
            buffer[3] = (byte)APIMessageEnum.ATCommand; //frame type
            buffer[4] = (byte)correlationId;
            // Only the first two characters are sent, each cut to its low byte. A string shorter
            // than two characters throws IndexOutOfRangeException.
            buffer[5] = (byte)atCommand[0];
            buffer[6] = (byte)atCommand[1];
            buffer[7] = (byte)CalculateChecksum(buffer);
            return buffer;
        }

        public static byte[] BuildTransmitStatus(byte deliveryStatus)
        {
            // The result has a fixed layout. TransmitStatus.ParseMessageBody reads deliveryStatus
            // back from index 8 and a DestinationAddress built from bytes 5 and 6.
            byte[] buffer = new byte[11];
            buffer[0] = (byte)APIMessageEnum.StartDelimiter;
            buffer[1] = 0; //MSB of packet size - always 0
            buffer[2] = 7; //LSB of packet size - fixed at 7
            buffer[3] = (byte)APIMessageEnum.TransmitStatus; //frame type
            buffer[4] = 1;
            buffer[5] = 0x8D;
            buffer[6] = 0x84;
            buffer[7] = 0;
            buffer[8] = deliveryStatus;
            buffer[9] = 1;
            buffer[10] = (byte)CalculateChecksum(buffer);
            return buffer;
        }

        /// <summary>
        /// Sums the bytes from index 3 up to the second-to-last, keeps the low 8 bits and subtracts
        /// them from 0xFF. The last slot is excluded, so it can hold anything when this is called.
        /// Example: body bytes 0x08, 0x01, 'S', 'H' sum to 0xA4, giving 0x5B.
        /// </summary>
        private static ushort CalculateChecksum(byte[] message)
        {
            int checkSum = 0;
            int startPos = 3;
            for (int i = startPos; i < message.Length - 1; i++)
            {
                checkSum += message[i];
            }

            return (ushort)(0xFF - (0xFF & checkSum));
        }
    }
}
