/*
 * Parses the payload of a received data frame, whose type byte is 0x90, into sender fields, an
 * optional multipart header, the raw data bytes and a UTF-8 string. ParseMessageBody is the only
 * writer of the properties with private setters. The multipart properties also have public
 * setters, and they keep their defaults when no header is found. MessageBodyToString returns the
 * decoded text, so it is only meaningful after a successful parse.
 */
using System;
using System.Text;

namespace Gadgeteer.Modules.Community.XBee
{
    public class TransmitReceive : BaseAPIMessage
    {
        //http://ftp1.digi.com/support/documentation/90000976_G.pdf
        //http://ftp1.digi.com/support/documentation/90000991_I.pdf
        private string m_messageBody;
        public string MessageBody
        {
            get { return m_messageBody; }
            private set
            {
                m_messageBody = value;
            }
        }

        private ulong m_sourceAddress64Bit;
        public ulong SourceAddress64Bit
        {
            get
            {
                return m_sourceAddress64Bit;
            }
            private set
            {
                m_sourceAddress64Bit = value;
            }
        }

        private ushort m_sourceNetworkAddress;
        public ushort SourceNetworkAddress16Bit
        {
            get
            {
                return m_sourceNetworkAddress;
            }
            private set
            {
                m_sourceNetworkAddress = value;
            }
        }

        private ushort m_receiveOptions;
        public ushort ReceiveOptions
        {
            get
            {
                return m_receiveOptions;
            }
            private set
            {
                m_receiveOptions = value;
            }
        }

        private byte[] m_receivedData;
        public byte[] ReceivedData
        {
            get
            {
                return m_receivedData;
            }
            private set
            {
                m_receivedData = value;
            }
        }

        /// <summary>
        /// Set to true only when ParseMessageBody finds the 0x7C marker at the start of the data;
        /// parsing never sets it back to false.
        /// </summary>
        private bool m_multipart;
        public bool MultipartMessage
        {
            get
            {
                return m_multipart;
            }
            set
            {
                m_multipart = value;
            }
        }

        private int m_messageOrdinal;
        public int MessageOrdinal
        {
            get
            {
                return m_messageOrdinal;
            }
            set
            {
                m_messageOrdinal = value;
            }
        }

        private MessageDataTypeEnum m_messageDataType;
        public MessageDataTypeEnum MessageDataType
        {
            get
            {
                return m_messageDataType;
            }
            set
            {
                m_messageDataType = value;
            }
        }

        private int m_packetCount;
        public int TotalPacketCount
        {
            get
            {
                return m_packetCount;
            }
            set
            {
                m_packetCount = value;
            }
        }

        protected override ushort  MessageType
        {
            get { return (ushort)APIMessageEnum.TransmitReceive; }
        }

        protected override string MessageTypeToString()
        {
            return APIMessageEnum.TransmitReceive.ToString();
        }

        public override void ParseMessageBody(byte[] message)
        {
            //For simplicity of calculations, check for any escape characters between the first byte and the add64bit byte
            if (message == null)
            {
                throw new XBeeClientException("Receive packet frame is empty");
            }

            // In a frame with no escapes the data begins at index 15. Each 0x7D found before that
            // point adds one header byte, so the data start moves right by one and the scan window
            // grows with it. Example: one 0x7D at index 6 gives firstByte 16.
            int firstByte = 15;
            for (int i = 1; i < firstByte && i < message.Length; i++)
            {
                if (message[i] == (byte)APIMessageEnum.EscapedByte)
                {
                    firstByte++;
                }
            }

            // firstByte must point at a real byte, because the marker check below reads it.
            if (firstByte >= message.Length)
            {
                throw new XBeeClientException("Receive packet frame is too short: " + message.Length + " bytes");
            }

            // The sender: the 64-bit source address at 4-11, the 16-bit one at 12-13 and the
            // receive options at 14, each most significant byte first.
            ulong sourceAddress = 0;
            for (int i = 4; i < 12; i++)
            {
                sourceAddress = (sourceAddress << 8) + message[i];
            }

            SourceAddress64Bit = sourceAddress;
            SourceNetworkAddress16Bit = (ushort)((message[12] << 8) + message[13]);
            ReceiveOptions = message[14];

            int bytesRead = firstByte;
            // A first data byte of 0x7C marks a four-byte header holding the total packet count,
            // this packet's ordinal and the data type, in that order; the data then starts four
            // bytes later.
            if(message[firstByte] == (byte)APIMessageEnum.MultiPartMessage)
            {
                if (firstByte + 3 >= message.Length)
                {
                    throw new XBeeClientException("Multipart receive packet frame is too short: " + message.Length + " bytes");
                }

                MultipartMessage = true;
                TotalPacketCount = message[firstByte + 1];
                MessageOrdinal = message[firstByte + 2];
                MessageDataType = (MessageDataTypeEnum)message[firstByte + 3];
                bytesRead += 4;
            }

            // The last byte is the checksum and is left out. Example: a 27-byte frame with no
            // escapes and no header gives data at indices 15 to 25, which is 11 bytes.
            int dataLength = message.Length - bytesRead - 1;
            // This can only be negative after a multipart header that ends on the final byte,
            // which leaves no room for the checksum. Zero-length data yields an empty MessageBody.
            if (dataLength < 0)
            {
                throw new XBeeClientException("Receive packet frame is too short: " + message.Length + " bytes");
            }

            ReceivedData = new byte[dataLength];

            Array.Copy(message, bytesRead, ReceivedData, 0, ReceivedData.Length);

            char[] chars = Encoding.UTF8.GetChars(ReceivedData);
            MessageBody = new string(chars);
        }

        public override string MessageBodyToString()
        {
            return this.MessageBody;
        }
    }
}
