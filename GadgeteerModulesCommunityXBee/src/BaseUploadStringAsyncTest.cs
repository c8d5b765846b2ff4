/*
 * Shared test that sends one string, either as a broadcast or to every peer in context.Peers, then
 * checks the transmit status events that come back. Arrange subscribes the handler and creates the
 * list the handler appends to, so it must run before Act; Teardown removes the handler. Subclasses
 * only choose the string, the expected packet count and the broadcast flag.
 */
using System.Collections;

namespace Gadgeteer.Modules.Community.XBee
{
    public abstract class BaseUploadStringAsyncTest : BaseTest
    {
        protected BaseUploadStringAsyncTest(string stringToSend, int numExpectedPackets, bool isBroadcast)
        {
            StringToSend = stringToSend;
            NumExpectedPackets = numExpectedPackets;
            IsBroadcast = isBroadcast;
        }

        /// <summary>
        /// Collects every TransmitStatusReceivedEventArgs raised between Arrange and Assert.
        /// </summary>
        private ArrayList eventArgs;


        private string m_stringToSend;
        public string StringToSend
        {
            get { return m_stringToSend; }
            set { m_stringToSend = value; }
        }

        private int m_numExpectedPackets;
        public int NumExpectedPackets
        {
            get { return m_numExpectedPackets; }
            set { m_numExpectedPackets = value; }
        }

        private bool m_isBroadcast;
        public bool IsBroadcast
        {
            get { return m_isBroadcast; }
            set { m_isBroadcast = value; }
        }

        public override void Arrange(TestContext context)
        {
            context.XBee.TransmitStatusReceived += new TransmitStatusReceivedEventHandler(XBee_TransmitStatusReceived);
            eventArgs = new ArrayList();
        }

        void XBee_TransmitStatusReceived(object sender, TransmitStatusReceivedEventArgs e)
        {
            eventArgs.Add(e);
        }

        public override void Act(TestContext context)
        {
            if (IsBroadcast)
            {
                context.XBee.UploadStringAsync(StringToSend);
            }
            else
            {
                // Makes one send per peer. context.Peers must already be filled, which
                // NodeDiscoveryTest.Assert does.
                for (int i = 0; i < context.Peers.Length; i++)
                {
                    context.XBee.UploadStringAsync(context.Peers[i], StringToSend);
                }
            }
        }

        public override void Assert(TestContext context)
        {
            // Each send is expected to yield NumExpectedPackets statuses, so peer sends scale with
            // the peer count. Example: 3 peers and 9 packets expect 27 OK statuses.
            int expectedStringsSent = (IsBroadcast) ? NumExpectedPackets : (context.Peers.Length * NumExpectedPackets);
            int numOK = 0;
            foreach (TransmitStatusReceivedEventArgs e in eventArgs)
            {
                if (e.Result.DeliveryStatus == 0x00) numOK++;
            }

            if (numOK != expectedStringsSent)
            {
                throw new XBeeAssertFailed("UploadStringCompleted event handler only called " + numOK + " times with DeliveryStatus OK, should have been called " + expectedStringsSent + " times");
            }

            // Runs only when the OK count matched. Extra events with an error or a non-zero status
            // still fail the test here.
            foreach (TransmitStatusReceivedEventArgs e in eventArgs)
            {
                if (e.Error != null)
                {
                    throw new XBeeAssertFailed(e.Error.ToString());
                }

                if (e.Result.DeliveryStatus != 0x00)
                {
                    throw new XBeeAssertFailed("Deliver status was " + HexUtil.ToHexString((byte)e.Result.DeliveryStatus) + " but should be 0x00 (OK)");
                }
            }
        }

        public override void Teardown(TestContext context)
        {
            // A new delegate for the same instance method compares equal, so this removes the
            // handler added in Arrange.
            context.XBee.TransmitStatusReceived -= new TransmitStatusReceivedEventHandler(XBee_TransmitStatusReceived);
        }

    }
}
