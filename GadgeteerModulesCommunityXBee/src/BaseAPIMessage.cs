/*
 * Base for parsing incoming API frames. Parse checks the start delimiter, reads the length from
 * bytes 1 and 2 with the high byte first, and checks byte 3 against the subclass's MessageType. It
 * then reads the frame ID from byte 4, hands the whole array to the subclass's ParseMessageBody,
 * and takes the last byte as the checksum. ToString combines these header fields with the
 * subclass's body text.
 */
using System;
using Microsoft.SPOT.Hardware;

namespace Gadgeteer.Modules.Community.XBee
{
    public abstract class BaseAPIMessage
    {
        #region Properties
        public ushort MessageByteCount { get; set; }
        public ushort FrameId { get; set; }
        public ushort CheckSum { get; set; }
        protected abstract ushort MessageType { get; }
        #endregion

        #region Methods
        public void Parse(byte[] message)
        {
            // Six bytes is the smallest frame that can hold the delimiter, two length bytes, the
            // type, the frame ID and the checksum.
            if (message.Length < 6)
            {
                throw new XBeeClientException("The message needs to be at least 6 bytes long to be valid API message");
            }

            if (message[0] != (byte)APIMessageEnum.StartDelimiter)
            {
                throw new XBeeClientException("The message started with something other than start delimiter");
            }

            // Byte 2 is passed as the low byte and byte 1 as the high byte.
            ParseMessageByteCount(message[2], message[1]);
            
            ValidateMessageType(message[3]);

            ParseFrameId(message[4]);

            // The body is parsed before the checksum is read, so a subclass sees the full array,
            // trailing checksum byte included. If it throws, the header fields are already set on
            // the object.
            ParseMessageBody(message);

            ParseCheckSum(message[message.Length-1]);

            ValidateCheckSum();
        }

        private void ParseMessageByteCount(byte lsb, byte msb)
        {   
            // For example, byte 1 = 0x00 and byte 2 = 0x10 give a count of 16.
            MessageByteCount = (ushort)((msb << 8) + lsb);
        }

        private void ParseFrameId(byte frameId)
        {
            FrameId = frameId;
        }
        
        private void ParseCheckSum(byte checksum)
        {
            CheckSum = checksum;
        }

        private void ValidateCheckSum()
        {
        }

        private void ValidateMessageType(byte messageType)
        {   
            if (messageType != MessageType)
                throw new XBeeClientException("Message type byte did not match expected message type value. was " + messageType.ToString() + ", should be " + MessageType.ToString());
        }

        public virtual void ParseMessageBody(byte[] message){}

        public virtual string MessageBodyToString(){ return string.Empty; }

        public override string ToString()
        {
            var messageBody = MessageBodyToString();
            // An empty body leaves the whole "Message Body" section out.
            var messageBodyText = messageBody == string.Empty ? string.Empty : "Message Body: \n" + messageBody + "\n";

            return MessageTypeToString() +
            "\nMessage Byte Count: " + MessageByteCount.ToString() +
            "\nMessage Type: " + MessageTypeToString() +
            "\nFrame ID: " + FrameId.ToString() + "\n" +
            messageBodyText +
            "Checksum: " + CheckSum.ToString() + "\n";
        }

        protected abstract string MessageTypeToString();
        #endregion
    }
}
