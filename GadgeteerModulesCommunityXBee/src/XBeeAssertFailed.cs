/*
 * Exception that self-test Assert methods throw to report a failed check.
 */
namespace Gadgeteer.Modules.Community.XBee
{
    public class XBeeAssertFailed : XBeeClientException
    {
        public XBeeAssertFailed(string message)
            : base(message)
        {

        }
    }
}
