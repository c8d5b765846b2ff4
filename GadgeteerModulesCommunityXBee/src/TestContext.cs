/*
 * Bundles state shared across tests: an XBee client, known peers, and a property table that starts
 * out empty.
 */
using System.Collections;

namespace Gadgeteer.Modules.Community.XBee
{
    public class TestContext
    {
        public TestContext()
        {
            Properties = new Hashtable();
        }

        public Hashtable Properties { get; set; }

        public XBeeClient XBee { get; set; }

        public NodeDescription[] Peers { get; set; }
    }
}
