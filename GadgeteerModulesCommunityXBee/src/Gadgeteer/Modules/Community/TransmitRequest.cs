/*
 * Holds the bytes of one outgoing frame, one per packet of a multipart message.
 */
namespace Gadgeteer.Modules.Community
{
    public class TransmitRequest
    {
        public byte[] Message { get; set; }
    }
}
