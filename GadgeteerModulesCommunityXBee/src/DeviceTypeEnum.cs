using System;

namespace Gadgeteer.Modules.Community.XBee
{
    /// <summary>
    /// Represents the various responses for the DeviceType AT command
    /// </summary>
    [Serializable()]
    public enum DeviceTypeEnum : ushort
    {
        Coordinator = 0x00,
        Router = 0x01,
        EndDevice = 0x02
    }
}
