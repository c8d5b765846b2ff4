/*
 * Runs a unicast test that sends two bytes to each peer and expects one packet each.
 */
namespace Gadgeteer.Modules.Community.XBee
{
    public class SmallUploadDataAsyncTest : BaseUploadDataAsyncTest
    {
        public SmallUploadDataAsyncTest()
            : base (new byte[] { 0x01, 0x02 }, 1, false)
        { }
    }
}
