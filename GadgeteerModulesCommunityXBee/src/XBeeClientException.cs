/*
 * Base exception for frame parsing errors and for test assertion failures.
 */
using System;

namespace Gadgeteer.Modules.Community.XBee
{
    public class XBeeClientException : Exception
    {
        public XBeeClientException(string message)
            : base(message)
        {

        }
    }
}
