using System;

namespace Gadgeteer.Modules.Community.XBee
{
    /// <summary>
    /// Represents the type of data being sent in the XBeeMessage
    /// </summary>
    [Serializable()]
    public enum MessageDataTypeEnum : ushort
    {
        String = 0x00,
        Picture = 0x01,
        Data = 0x02,
        Undefined = 0x03
    }
}
