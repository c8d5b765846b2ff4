/*
 * Reads a transmit status frame, frame type 0x8B, into four numeric fields taken from fixed byte
 * positions. The fields have private setters, so ParseMessageBody is the only writer.
 * MessageBodyToString prints the fields one per line.
 */
using System;

namespace Gadgeteer.Modules.Community.XBee
{
    public class TransmitStatus : BaseAPIMessage
    {
        private UInt16 m_destinationAddress;
        public UInt16 DestinationAddress
        {
            get
            {
                return m_destinationAddress;
            }
            private set
            {
                m_destinationAddress = value;
            }
        }

        private UInt16 m_transmitRetryCount;
        public UInt16 TransmitRetryCount
        {
            get
            {
                return m_transmitRetryCount;
            }
            private set
            {
                m_transmitRetryCount = value;
            }
        }

        private UInt16 m_deliveryStatus;
        public UInt16 DeliveryStatus
        {
            get
            {
                return m_deliveryStatus;
            }
            private set
            {
                m_deliveryStatus = value;
            }
        }

        private UInt16 m_discoveryStatus;
        public UInt16 DiscoveryStatus
        {
            get
            {
                return m_discoveryStatus;
            }
            private set
            {
                m_discoveryStatus = value;
            }
        }

        protected override ushort MessageType
        {
            get { return (ushort)APIMessageEnum.TransmitStatus; }
        }

        public override void ParseMessageBody(byte[] message)
        {
            //bytes  0,1
            //byte   2                  length MSB 
            //byte   3                  length LSB 
            //byte   4                  API Identifier Value
            //byte   5                  16-bit dest addr MSB 
            //byte   6                  16-bit dest addr LSB 
            //byte   7                  Transmit Retry Count 
            //byte   8                  Delivery Status 
            //byte   9                  Discovery Status 
            //byte   10                 checksum
            
            if (message == null || message.Length < 10)
            {
                // A null frame is reported as 0 bytes long. The length guard makes sure index 9
                // exists before the fields are read.
                throw new XBeeClientException("Transmit status frame is too short: " + ((message == null) ? 0 : message.Length) + " bytes");
            }

            // The two address bytes are big-endian: bytes 0x12 and 0x34 give 0x1234, which is
            // 4660.
            DestinationAddress = (UInt16)((message[5] << 8) + message[6]);
            TransmitRetryCount = message[7];
            // The string tests count a frame as delivered only when this value is 0.
            // APIMessageBuilder.BuildTransmitStatus writes its argument at this same index.
            DeliveryStatus = message[8];
            DiscoveryStatus = message[9];
        }

        public override string MessageBodyToString()
        {
            // Values are printed in decimal, not hex.
            return "16 bit address destination: " + this.DestinationAddress.ToString() + "\n"
                    + "Transmit Retry Count: " + this.TransmitRetryCount.ToString() + "\n"
                    + "Delivery Status: " + this.DeliveryStatus.ToString() + "\n"
                    + "Discovery Status: " + this.DiscoveryStatus.ToString() + "\n";
        }

        protected override string MessageTypeToString()
        {
            return APIMessageEnum.TransmitStatus.ToString();
        }
    }
}
