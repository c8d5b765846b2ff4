using System;

namespace Gadgeteer.Modules.Community.XBee
{
    /// <summary>
    /// Represents the various messages that can be sent or received from the XBee device
    /// </summary>
    [Serializable()]
    public enum APIMessageEnum : ushort
    {
        // Our driver defined messages
        OK = 0x00,
        ERROR = 0x01,
        InvalidCommand = 0x02,
        InvalidParameter = 0x03,
        TxFailure = 0x04,

        // Delimiter
        StartDelimiter = 0x7E,

        // Transmit / Receive headers
        ATResponse = 0x88,
        ATCommand = 0x08,
        TransmitRequest = 0x10,
        TransmitStatus = 0x8B,
        TransmitReceive = 0x90,

        // Reserved Frames
        EscapedByte = 0x7D,

        //Multi Frame
        MultiPartMessage = 0x7C
    }
}
