/*
 * Tests asynchronous uploads by counting the transmit-status events the XBee raises. Arrange
 * subscribes to TransmitStatusReceived and starts a fresh list of event args. Act sends DataToSend
 * once as a broadcast, or once to each peer. Assert requires the count of events with
 * DeliveryStatus 0x00 to match the expected count, then rejects any event carrying an error or
 * another status. Teardown unsubscribes, and Arrange must run before Act or no events are
 * recorded.
 */
using System.Collections;

namespace Gadgeteer.Modules.Community.XBee
{
    public abstract class BaseUploadDataAsyncTest : BaseTest
    {
        private ArrayList eventArgs;
        private byte[] dataToSend;
        private int numExpectedPackets;
        private bool isBroadcast;

        protected BaseUploadDataAsyncTest (byte[] dataToSend, int numExpectedPackets, bool isBroadcast)
        {
            DataToSend = dataToSend;
            NumExpectedPackets = numExpectedPackets;
            IsBroadcast = isBroadcast;
        }

        public byte[] DataToSend
        {
            get { return dataToSend; }
            set { dataToSend = value; }
        }

        public int NumExpectedPackets
        {
            get { return numExpectedPackets; }
            set { numExpectedPackets = value; }
        }

        public bool IsBroadcast
        {
            get { return isBroadcast; }
            set { isBroadcast = value; }
        }

        public override void Arrange(TestContext context)
        {
            // Subscribing before the list is created is harmless only if no status event arrives
            // between these two lines.
            context.XBee.TransmitStatusReceived += XBee_TransmitStatusReceived;
            eventArgs = new ArrayList();
        }

        void XBee_TransmitStatusReceived(object sender, TransmitStatusReceivedEventArgs e)
        {
            eventArgs.Add(e);
        }

        /// <summary>
        /// Broadcast sends one upload in total, while unicast sends one upload to each entry in
        /// context.Peers.
        /// </summary>
        public override void Act (TestContext context)
        {
            if (IsBroadcast)
            {
                context.XBee.UploadDataAsync(DataToSend);
            }
            else
            {
                for (int i = 0; i < context.Peers.Length; i++)
                {
                    context.XBee.UploadDataAsync(context.Peers[i], DataToSend);
                }
            }
        }

        public override void Assert(TestContext context)
        {
            // For example, with 3 peers and NumExpectedPackets of 1, unicast expects 3 OK
            // statuses; a broadcast expects just NumExpectedPackets.
            int expectedCount = IsBroadcast ? NumExpectedPackets : (context.Peers.Length * NumExpectedPackets);
            int receivedOkCount = 0;
            foreach (TransmitStatusReceivedEventArgs eArg in eventArgs)
            {
                // Only status 0x00 counts as a successful delivery.
                if (eArg.Result.DeliveryStatus == 0x00)
                {
                    receivedOkCount++;
                }
            }

            if (receivedOkCount != expectedCount)
            {
                throw new XBeeAssertFailed("TransmitStatusReceived event handler only called " + receivedOkCount + " times with DeliveryStatus OK, should have been called " + expectedCount + " times");
            }

            // This second pass still fails the test when the count matches but an event reports an
            // error.
            foreach (TransmitStatusReceivedEventArgs eArg in eventArgs)
            {
                if (eArg.Error != null)
                {
                    throw new XBeeAssertFailed(eArg.Error.ToString());
                }

                if (eArg.Result.DeliveryStatus != 0x00)
                {
                    throw new XBeeAssertFailed("Deliver status was " + HexUtil.ToHexString((byte)eArg.Result.DeliveryStatus) + " but should be 0x00 (OK)");
                }
            }
        }

        public override void Teardown(TestContext context)
        {
            // Unsubscribing keeps later tests' transmit statuses out of this test's list.
            context.XBee.TransmitStatusReceived -= XBee_TransmitStatusReceived;
        }
    }
}
