/*
 * Concrete self-tests. Six string-sending tests differ only in text length, expected packet count,
 * timeout and broadcast flag. A node discovery test fills context.Peers for the per-peer sends,
 * and a base class supports local AT command tests, with one example. The per-peer string tests
 * loop over context.Peers, so discovery must pass first in a run for them to send anything. With
 * an empty Peers array they send nothing, expect zero statuses and pass.
 */
using GT = Gadgeteer;
using Microsoft.SPOT;
using System.Collections;

namespace Gadgeteer.Modules.Community.XBee
{
    /// <summary>
    /// Broadcasts the short text once and expects one OK transmit status.
    /// </summary>
    public class ShortBroadcastStringTest : BaseUploadStringAsyncTest
    {
        public ShortBroadcastStringTest()
            : base("hello world", 1, true)
        {
        }
    }

    /// <summary>
    /// Sends the short text to each peer and expects one OK status per peer.
    /// </summary>
    public class ShortStringTest : BaseUploadStringAsyncTest
    {
        public ShortStringTest()
            : base("hello world", 1, false)
        {
        }
    }

    /// <summary>
    /// Broadcasts the medium text and expects nine OK statuses in total.
    /// </summary>
    public class MediumBroadcastStringTest : BaseUploadStringAsyncTest
    {
        public MediumBroadcastStringTest()
            : base("Lorem ipsum dolor sit amet, consectetur adipiscing elit. Pellentesque luctus dapibus tortor, quis interdum leo condimentum non. Quisque bibendum sodales volutpat. Lorem ipsum dolor sit amet, consectetur adipiscing elit. Morbi tempus auctor ornare. Vestibulum nec eros ac risus varius tincidunt. Ut sed magna turpis. Aliquam commodo mi id nisi molestie in bibendum erat dignissim. Donec quis ipsum elit. Curabitur et justo ac nibh bibendum cursus sit amet ac quam. Quisque sit amet rutrum est. In nec blandit tortor. Ut tempor justo sit amet nisl consectetur viverra. Sed vel arcu a est elementum bibendum et eget mauris. Nunc congue sollicitudin sem.", 9, true)
        {
            // Doubles the 10000 ms default set in the BaseTest constructor.
            TimeoutMilliseconds = 20000;
        }
    }

    /// <summary>
    /// Sends the medium text to every peer. With 2 peers, Assert expects 18 OK statuses.
    /// </summary>
    public class MediumStringTest : BaseUploadStringAsyncTest
    {
        public MediumStringTest()
            : base("Lorem ipsum dolor sit amet, consectetur adipiscing elit. Pellentesque luctus dapibus tortor, quis interdum leo condimentum non. Quisque bibendum sodales volutpat. Lorem ipsum dolor sit amet, consectetur adipiscing elit. Morbi tempus auctor ornare. Vestibulum nec eros ac risus varius tincidunt. Ut sed magna turpis. Aliquam commodo mi id nisi molestie in bibendum erat dignissim. Donec quis ipsum elit. Curabitur et justo ac nibh bibendum cursus sit amet ac quam. Quisque sit amet rutrum est. In nec blandit tortor. Ut tempor justo sit amet nisl consectetur viverra. Sed vel arcu a est elementum bibendum et eget mauris. Nunc congue sollicitudin sem.", 9, false)
        {
            TimeoutMilliseconds = 20000;
        }
    }

    /// <summary>
    /// Sends the large text to every peer and expects 44 OK statuses per peer. The timeout is
    /// 120000 ms, twelve times the default.
    /// </summary>
    public class LargeStringTest : BaseUploadStringAsyncTest
    {
        public LargeStringTest()
            : base("Lorem ipsum dolor sit amet, consectetur adipiscing elit. Phasellus eu pulvinar dui. Nullam vehicula dapibus metus vel scelerisque. Suspendisse venenatis purus sed arcu tincidunt sollicitudin. Nulla non dolor ut dolor accumsan varius eu ac enim. Integer quis lacus magna. Phasellus nec feugiat arcu. Curabitur vitae elit et libero aliquam tempor at in lectus. Vivamus eleifend, mauris vitae porttitor eleifend, urna nisi luctus tellus, aliquam faucibus ante magna eu lorem. Aenean et eros sed tellus laoreet imperdiet. Pellentesque tristique ligula vel massa molestie ac lobortis ante molestie. Duis sit amet ante justo, at adipiscing elit. Nunc vestibulum, erat at interdum interdum, nisl ante vestibulum lectus, quis ultricies elit sem ac mauris. Aliquam ultrices pretium tortor pretium aliquam. Duis massa urna, facilisis eget commodo sed, tempor in magna. Vivamus fringilla, arcu quis faucibus dignissim, turpis leo molestie tortor, ac mattis magna tellus at lacus. Donec iaculis tellus neque, ac iaculis massa. Morbi vitae augue ligula, ut adipiscing nisi. Pellentesque habitant morbi tristique senectus et netus et malesuada fames ac turpis egestas. Suspendisse non dapibus orci. Proin tempor rhoncus gravida. Duis vel orci nulla. Vestibulum mattis congue orci, et egestas felis tempus nec. Duis rhoncus neque quis nisl dignissim nec aliquet turpis cursus. Vivamus suscipit elit non sem pharetra sed bibendum diam rhoncus. Fusce molestie nulla sit amet elit tristique auctor. Nam vitae orci ac diam rutrum varius quis vel elit. In eu nisl nec lorem molestie mattis. Suspendisse ullamcorper neque quis ligula cursus in semper tellus congue. Aenean mauris velit, elementum eu faucibus ac, accumsan eget ante. Mauris gravida ultrices nisi, a sagittis dui euismod vitae. Mauris ut ornare nulla. Fusce condimentum ullamcorper dolor, sit amet gravida nulla dapibus eget. Duis sed sollicitudin erat. Praesent nec nunc velit, in sollicitudin mauris. Cum sociis natoque penatibus et magnis dis parturient montes, nascetur ridiculus mus. Ut ligula urna, sollicitudin at ultricies at, eleifend ac est. Morbi porttitor lectus at felis consequat sed eleifend purus sodales. Nulla ac dui dui, sit amet pretium magna. Integer in justo metus, in cursus lacus. Nulla purus erat, dapibus ut varius ut, ullamcorper eget diam. Cras hendrerit quam vel tellus bibendum accumsan. Fusce eu justo ut risus suscipit malesuada id et neque. In neque purus, venenatis laoreet consectetur non, convallis id lorem. Sed bibendum risus et nisl porttitor sit amet facilisis purus eleifend. Praesent vel posuere lacus. Integer ac nulla est, sit amet hendrerit nisi. Cras porttitor pulvinar dignissim. Donec eu pretium nunc. Sed eget erat metus. Pellentesque nec ullamcorper risus. Nunc rutrum sodales lacus vitae aliquam. Sed consequat enim vitae libero mattis eu pulvinar dui molestie. Mauris vitae feugiat erat. Sed lobortis justo velit, sed condimentum odio. Integer euismod dignissim pellentesque. Etiam ipsum tellus, faucibus sed pharetra quis, porttitor ut massa. Sed id tincidunt felis. Curabitur augue quam, elementum id tincidunt et, ullamcorper ac elit. Phasellus ut diam enim. Mauris egestas quam vitae est ullamcorper molestie. Curabitur massa mi, pretium in fringilla quis, accumsan condimentum nisl. Phasellus fermentum elementum tincidunt. Donec tincidunt, dolor sed pretium pellentesque, sem nibh.", 44, false)
        {
            TimeoutMilliseconds = 120000;
        }
    }

    /// <summary>
    /// Broadcast form of the large text: 44 OK statuses in total, however many peers exist.
    /// </summary>
    public class LargeBroadcastStringTest : BaseUploadStringAsyncTest
    {
        public LargeBroadcastStringTest()
            : base("Lorem ipsum dolor sit amet, consectetur adipiscing elit. Phasellus eu pulvinar dui. Nullam vehicula dapibus metus vel scelerisque. Suspendisse venenatis purus sed arcu tincidunt sollicitudin. Nulla non dolor ut dolor accumsan varius eu ac enim. Integer quis lacus magna. Phasellus nec feugiat arcu. Curabitur vitae elit et libero aliquam tempor at in lectus. Vivamus eleifend, mauris vitae porttitor eleifend, urna nisi luctus tellus, aliquam faucibus ante magna eu lorem. Aenean et eros sed tellus laoreet imperdiet. Pellentesque tristique ligula vel massa molestie ac lobortis ante molestie. Duis sit amet ante justo, at adipiscing elit. Nunc vestibulum, erat at interdum interdum, nisl ante vestibulum lectus, quis ultricies elit sem ac mauris. Aliquam ultrices pretium tortor pretium aliquam. Duis massa urna, facilisis eget commodo sed, tempor in magna. Vivamus fringilla, arcu quis faucibus dignissim, turpis leo molestie tortor, ac mattis magna tellus at lacus. Donec iaculis tellus neque, ac iaculis massa. Morbi vitae augue ligula, ut adipiscing nisi. Pellentesque habitant morbi tristique senectus et netus et malesuada fames ac turpis egestas. Suspendisse non dapibus orci. Proin tempor rhoncus gravida. Duis vel orci nulla. Vestibulum mattis congue orci, et egestas felis tempus nec. Duis rhoncus neque quis nisl dignissim nec aliquet turpis cursus. Vivamus suscipit elit non sem pharetra sed bibendum diam rhoncus. Fusce molestie nulla sit amet elit tristique auctor. Nam vitae orci ac diam rutrum varius quis vel elit. In eu nisl nec lorem molestie mattis. Suspendisse ullamcorper neque quis ligula cursus in semper tellus congue. Aenean mauris velit, elementum eu faucibus ac, accumsan eget ante. Mauris gravida ultrices nisi, a sagittis dui euismod vitae. Mauris ut ornare nulla. Fusce condimentum ullamcorper dolor, sit amet gravida nulla dapibus eget. Duis sed sollicitudin erat. Praesent nec nunc velit, in sollicitudin mauris. Cum sociis natoque penatibus et magnis dis parturient montes, nascetur ridiculus mus. Ut ligula urna, sollicitudin at ultricies at, eleifend ac est. Morbi porttitor lectus at felis consequat sed eleifend purus sodales. Nulla ac dui dui, sit amet pretium magna. Integer in justo metus, in cursus lacus. Nulla purus erat, dapibus ut varius ut, ullamcorper eget diam. Cras hendrerit quam vel tellus bibendum accumsan. Fusce eu justo ut risus suscipit malesuada id et neque. In neque purus, venenatis laoreet consectetur non, convallis id lorem. Sed bibendum risus et nisl porttitor sit amet facilisis purus eleifend. Praesent vel posuere lacus. Integer ac nulla est, sit amet hendrerit nisi. Cras porttitor pulvinar dignissim. Donec eu pretium nunc. Sed eget erat metus. Pellentesque nec ullamcorper risus. Nunc rutrum sodales lacus vitae aliquam. Sed consequat enim vitae libero mattis eu pulvinar dui molestie. Mauris vitae feugiat erat. Sed lobortis justo velit, sed condimentum odio. Integer euismod dignissim pellentesque. Etiam ipsum tellus, faucibus sed pharetra quis, porttitor ut massa. Sed id tincidunt felis. Curabitur augue quam, elementum id tincidunt et, ullamcorper ac elit. Phasellus ut diam enim. Mauris egestas quam vitae est ullamcorper molestie. Curabitur massa mi, pretium in fringilla quis, accumsan condimentum nisl. Phasellus fermentum elementum tincidunt. Donec tincidunt, dolor sed pretium pellentesque, sem nibh.", 44, true)
        {
            TimeoutMilliseconds = 120000;
        }
    }

    /// <summary>
    /// Starts a node discovery and checks that the number of completion events equals the integer
    /// stored under NumExpectedPeers in context.Properties. On success it replaces context.Peers
    /// with the nodes found and lists them in Message.
    /// </summary>
    public class NodeDiscoveryTest : BaseTest
    {
        /// <summary>
        /// Holds one DiscoverNodesCompletedEventArgs per completion event, in arrival order.
        /// Arrange creates it fresh.
        /// </summary>
        private ArrayList eventArgs;

        public override void Arrange(TestContext context)
        {
            context.XBee.DiscoverNodesCompleted += new DiscoverNodesCompletedEventHandler(XBee_DiscoverNodesCompleted);
            eventArgs = new ArrayList();
        }

        void XBee_DiscoverNodesCompleted(object sender, DiscoverNodesCompletedEventArgs e)
        {
            eventArgs.Add(e);
        }

        /// <summary>
        /// Only starts the discovery. Results arrive later through the handler added in Arrange,
        /// and Assert reads whatever has arrived by then.
        /// </summary>
        public override void Act(TestContext context)
        {
            context.XBee.DiscoverNodesAsync();
        }

        public override void Assert(TestContext context)
        {
            // The stored value is unboxed straight to int, so it must have been stored as an int.
            // Any other numeric type throws InvalidCastException.
            int numExpected = (int)context.Properties["NumExpectedPeers"];
            // Too few or too many events both fail here, before any event is inspected.
            if (eventArgs.Count != numExpected)
            {
                throw new XBeeAssertFailed("Expected " + numExpected + " but DiscoverNodesCompleted only called " + eventArgs.Count + " times");
            }

            // Positions in descriptions follow the order in which the events arrived.
            NodeDescription[] descriptions = new NodeDescription[eventArgs.Count];
            for (int i = 0; i < eventArgs.Count; i++)
            {
                DiscoverNodesCompletedEventArgs e = (DiscoverNodesCompletedEventArgs)eventArgs[i];
                if (e.Error != null)
                {
                    throw new XBeeAssertFailed(e.Error.ToString());
                }

                // Any event with an error or a non-OK command status fails the whole test before
                // context.Peers is assigned, so Peers keeps its earlier value.
                if (e.Result.CommandStatus != (byte)APIMessageEnum.OK)
                {
                    throw new XBeeAssertFailed("DiscoverNodes CommandStatus was not OK, it was " + HexUtil.ToHexString((byte)e.Result.CommandStatus));
                }

                descriptions[i] = e.Result.NodeDescription;
            }

            foreach (NodeDescription nd in descriptions)
            {
                Message += nd.ToString();
            }

            // Reached only when every event passed, so later per-peer tests see exactly the
            // checked nodes.
            context.Peers = descriptions;
        }

        public override void Teardown(TestContext context)
        {
            context.XBee.DiscoverNodesCompleted -= new DiscoverNodesCompletedEventHandler(XBee_DiscoverNodesCompleted);
        }
    }

    /// <summary>
    /// Runs one local AT command, named by GetATCommand, and checks its response event. Subclasses
    /// supply the command and a Success hook that reads the returned data. Only the latest response
    /// event is kept.
    /// </summary>
    public abstract class BaseAT_Test : BaseTest
    {
        /// <summary>
        /// Null until an ATResponseReceived event arrives; each later event overwrites it.
        /// </summary>
        private ATResponseReceivedEventArgs eventArgs;

        protected abstract string GetATCommand();

        public override void Arrange(TestContext context)
        {
            context.XBee.ATResponseReceived += new ATResponseReceivedEventHandler(XBee_ATResponseReceived);
        }

        public override void Act(TestContext context)
        {
            context.XBee.SendLocalATCommandAsync(GetATCommand());
        }

        void XBee_ATResponseReceived(object sender, ATResponseReceivedEventArgs e)
        {
            eventArgs = e;
        }

        public abstract void Success(ATResponseReceivedEventArgs eventArgs);

        /// <summary>
        /// Checks run in a fixed order: no event, then Error, then CommandStatus. Success is called
        /// only after all three pass, so it can read Result without further checks.
        /// </summary>
        public override void Assert(TestContext context)
        {
            if (eventArgs == null)
            {
                throw new XBeeAssertFailed("Did not receive an ATResponseReceived event");
            }

            if (eventArgs.Error != null)
            {
                throw new XBeeAssertFailed(eventArgs.Error.ToString());
            }

            if (eventArgs.Result.CommandStatus != (byte)APIMessageEnum.OK)
            {
                throw new XBeeAssertFailed("CommandStatus not equal to OK, was " + HexUtil.ToHexString((byte)eventArgs.Result.CommandStatus));
            }

            Success(eventArgs);
        }

        public override void Teardown(TestContext context)
        {
            context.XBee.ATResponseReceived -= new ATResponseReceivedEventHandler(XBee_ATResponseReceived);
        }
    }

    /// <summary>
    /// Sends the two-letter command SH and reports the bytes it returns.
    /// </summary>
    public class SH_Test : BaseAT_Test
    {
        protected override string GetATCommand()
        {
            return "SH";
        }

        public override void Success(ATResponseReceivedEventArgs eventArgs)
        {
            // Writes each returned byte as 0xNN, comma-separated; for example {0x00,0x13} becomes
            // "0x00,0x13".
            Message = "SH value is " + HexUtil.ToHexString(eventArgs.Result.ReturnedBytes);
        }
    }
}
