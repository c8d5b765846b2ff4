/*
 * The radio client. It talks to an XBee in API mode (no escapes) on a serial port: the send
 * methods write frames built by APIMessageBuilder and MultipartMessageBuilder, and a background
 * thread reads the radio's frames, parses them through APIMessageFactory and raises one event per
 * frame. Multipart packets are kept per sender until the whole message has come. The event
 * handlers run on the reader thread, one frame at a time, and never while a self-test asserts.
 */
using System;
using System.Collections;
using System.IO;
using System.IO.Ports;
using System.Text;
using System.Threading;
using Microsoft.SPOT;

namespace Gadgeteer.Modules.Community.XBee
{
    public class XBeeClient
    {
        #region Fields
        private SerialPort m_serialPort;
        private object m_dispatchLock = new object();
        private ushort m_correlationId;
        private bool m_recordBytesReceivedHistory;
        private ArrayList m_bytesReceivedHistory = new ArrayList();
        /// <summary>
        /// Per sender address, a Hashtable of the multipart packets' data by ordinal.
        /// </summary>
        private Hashtable m_multipartMessages = new Hashtable();
        #endregion

        #region Events
        public event ATResponseReceivedEventHandler ATResponseReceived;
        public event TransmitStatusReceivedEventHandler TransmitStatusReceived;
        public event DiscoverNodesCompletedEventHandler DiscoverNodesCompleted;
        public event TransmitReceiveEventHandler TransmitReceive;
        public event StringReceivedEventHandler StringReceived;
        public event PictureReceivedEventHandler PictureReceived;
        public event DataReceivedEventHandler DataReceived;
        public event UploadStringCompletedEventHandler UploadStringCompleted;
        public event TestCompletedEventHandler TestCompleted;
        #endregion

        #region Constructors
        /// <summary>
        /// Opens "COM" + comPort at 9600 baud, 8N1. A port that can't be opened throws an IOException.
        /// </summary>
        public XBeeClient(int comPort)
        {
            m_serialPort = new SerialPort("COM" + comPort, 9600, Parity.None, 8, StopBits.One);
            try
            {
                m_serialPort.Open();
            }
            catch (UnauthorizedAccessException e)
            {
                // .NET reports a missing port this way on Linux.
                throw new IOException("Can't open " + m_serialPort.PortName, e);
            }

            Thread readThread = new Thread(ReadFrames);
            readThread.IsBackground = true;
            readThread.Start();
        }
        #endregion

        #region Properties
        public bool RecordBytesReceivedHistory
        {
            get { return m_recordBytesReceivedHistory; }
            set { m_recordBytesReceivedHistory = value; }
        }
        #endregion

        #region Sending
        public void SendLocalATCommandAsync(string atCommand)
        {
            byte[] message = APIMessageBuilder.BuildATCommand(atCommand, NextCorrelationId());
            m_serialPort.Write(message, 0, message.Length);
        }

        /// <summary>
        /// Each node answers in a frame of its own, so DiscoverNodesCompleted is raised once per node.
        /// </summary>
        public void DiscoverNodesAsync()
        {
            SendLocalATCommandAsync(ATCommands.ND);
        }

        public void UploadStringAsync(string data)
        {
            UploadStringAsync(null, data);
        }

        public void UploadStringAsync(NodeDescription destinationNode, string data)
        {
            Exception error = Upload(destinationNode, Encoding.UTF8.GetBytes(data), MessageDataTypeEnum.String);
            if (UploadStringCompleted != null)
            {
                UploadStringCompleted(this, new UploadStringCompletedEventArgs(error, false, null));
            }
        }

        public void UploadDataAsync(byte[] data)
        {
            UploadDataAsync(null, data);
        }

        public void UploadDataAsync(NodeDescription destinationNode, byte[] data)
        {
            Upload(destinationNode, data, MessageDataTypeEnum.Data);
        }

        /// <summary>
        /// Writes the message's packets in turn, to one node or, with no node, as a broadcast. Each
        /// packet brings one TransmitStatusReceived back. Returns the error of a failed write.
        /// </summary>
        private Exception Upload(NodeDescription destinationNode, byte[] data, MessageDataTypeEnum messageDataType)
        {
            try
            {
                TransmitRequest[] packets = MultipartMessageBuilder.BuildMultipartMessage(destinationNode, data, messageDataType, NextCorrelationId());
                foreach (TransmitRequest packet in packets)
                {
                    m_serialPort.Write(packet.Message, 0, packet.Message.Length);
                }
            }
            catch (Exception e)
            {
                return e;
            }

            return null;
        }

        /// <summary>
        /// Counts up with each message and wraps within 1-255: a frame id of 0 asks for no status.
        /// </summary>
        private ushort NextCorrelationId()
        {
            m_correlationId = (ushort)(m_correlationId % 255 + 1);
            return m_correlationId;
        }
        #endregion

        #region Receiving
        private void ReadFrames()
        {
            try
            {
                while (true)
                {
                    if (ReadByte() != (byte)APIMessageEnum.StartDelimiter)
                    {
                        continue;
                    }

                    // Bytes 1-2 give the length of what follows before the checksum.
                    byte msb = ReadByte();
                    byte lsb = ReadByte();
                    byte[] frame = new byte[(msb << 8) + lsb + 4];
                    frame[0] = (byte)APIMessageEnum.StartDelimiter;
                    frame[1] = msb;
                    frame[2] = lsb;
                    for (int i = 3; i < frame.Length; i++)
                    {
                        frame[i] = ReadByte();
                    }

                    lock (m_dispatchLock)
                    {
                        Dispatch(frame);
                    }
                }
            }
            catch (IOException)
            {
                // The radio went away: reading ends.
            }
            catch (InvalidOperationException)
            {
                // The port was closed: reading ends.
            }
        }

        private byte ReadByte()
        {
            int value = m_serialPort.ReadByte();
            if (value < 0)
            {
                throw new EndOfStreamException();
            }

            if (m_recordBytesReceivedHistory)
            {
                lock (m_bytesReceivedHistory)
                {
                    m_bytesReceivedHistory.Add((byte)value);
                }
            }

            return (byte)value;
        }

        /// <summary>
        /// Parses the frame by its type byte and raises its kind's event. A frame that fails to
        /// parse raises the event with the exception in Error and a null result. Other frame types
        /// are skipped.
        /// </summary>
        private void Dispatch(byte[] frame)
        {
            BaseAPIMessage message = null;
            Exception error = null;
            try
            {
                switch (frame[3])
                {
                    case (byte)APIMessageEnum.ATResponse:
                        message = APIMessageFactory.CreateATResponse(frame);
                        break;
                    case (byte)APIMessageEnum.TransmitStatus:
                        message = APIMessageFactory.CreateTransmitStatus(frame);
                        break;
                    case (byte)APIMessageEnum.TransmitReceive:
                        message = APIMessageFactory.CreateTransmitReceive(frame);
                        break;
                    default:
                        return;
                }
            }
            catch (Exception e)
            {
                error = e;
            }

            switch (frame[3])
            {
                case (byte)APIMessageEnum.ATResponse:
                    if (message is NodeDiscoveryResponse)
                    {
                        if (DiscoverNodesCompleted != null)
                        {
                            DiscoverNodesCompleted(this, new DiscoverNodesCompletedEventArgs((NodeDiscoveryResponse)message, null, false, null));
                        }
                    }
                    else if (ATResponseReceived != null)
                    {
                        ATResponseReceived(this, new ATResponseReceivedEventArgs((ATResponse)message, error, false, null));
                    }
                    break;
                case (byte)APIMessageEnum.TransmitStatus:
                    if (TransmitStatusReceived != null)
                    {
                        TransmitStatusReceived(this, new TransmitStatusReceivedEventArgs((TransmitStatus)message, error, false, null));
                    }
                    break;
                default:
                    if (TransmitReceive != null)
                    {
                        TransmitReceive(this, new TransmitReceiveEventArgs((TransmitReceive)message, error, false, null));
                    }

                    OnTransmitReceive((TransmitReceive)message);
                    break;
            }
        }

        /// <summary>
        /// A frame without a multipart header is a string. Multipart packets are kept per sender
        /// until TotalPacketCount have come, then joined in MessageOrdinal order.
        /// </summary>
        private void OnTransmitReceive(TransmitReceive received)
        {
            if (received == null)
            {
                return;
            }

            if (!received.MultipartMessage)
            {
                OnStringReceived(received.MessageBody);
                return;
            }

            Hashtable parts = (Hashtable)m_multipartMessages[received.SourceAddress64Bit];
            if (parts == null)
            {
                parts = new Hashtable();
                m_multipartMessages[received.SourceAddress64Bit] = parts;
            }

            parts[received.MessageOrdinal] = received.ReceivedData;
            if (parts.Count < received.TotalPacketCount)
            {
                return;
            }

            m_multipartMessages.Remove(received.SourceAddress64Bit);
            MemoryStream joined = new MemoryStream();
            for (int i = 0; i < received.TotalPacketCount; i++)
            {
                byte[] part = (byte[])parts[i];
                joined.Write(part, 0, part.Length);
            }

            byte[] data = joined.ToArray();

            switch (received.MessageDataType)
            {
                case MessageDataTypeEnum.String:
                    OnStringReceived(new string(Encoding.UTF8.GetChars(data)));
                    break;
                case MessageDataTypeEnum.Picture:
                    if (PictureReceived != null)
                    {
                        PictureReceived(this, new PictureReceivedEventArgs(data, null, false, null));
                    }
                    break;
                default:
                    if (DataReceived != null)
                    {
                        DataReceived(this, new DataReceivedEventArgs(data, null, false, null));
                    }
                    break;
            }
        }

        private void OnStringReceived(string message)
        {
            if (StringReceived != null)
            {
                StringReceived(this, new StringReceivedEventArgs(message, null, false, null));
            }
        }

        /// <summary>
        /// Prints the bytes kept while RecordBytesReceivedHistory was true, as hex.
        /// </summary>
        public void PrintBytesReceivedHistory()
        {
            lock (m_bytesReceivedHistory)
            {
                Debug.Print(HexUtil.ToHexString((byte[])m_bytesReceivedHistory.ToArray(typeof(byte))));
            }
        }
        #endregion

        #region Functional tests
        /// <summary>
        /// Runs the self-tests in order, node discovery first since it fills the peers for the
        /// per-peer tests, and stops after a failed test whose HaltTestRunOnFailure is set.
        /// </summary>
        public BaseTest[] RunFunctionalTests(int numExpectedPeers)
        {
            TestContext context = new TestContext();
            context.XBee = this;
            context.Peers = new NodeDescription[0];
            context.Properties["NumExpectedPeers"] = numExpectedPeers;

            BaseTest[] tests = new BaseTest[]
            {
                new NodeDiscoveryTest(),
                new SH_Test(),
                new ShortBroadcastStringTest(),
                new ShortStringTest(),
                new MediumBroadcastStringTest(),
                new MediumStringTest(),
                new LargeStringTest(),
                new LargeBroadcastStringTest(),
                new SmallUploadDataAsyncTest()
            };

            ArrayList testsRun = new ArrayList();
            foreach (BaseTest test in tests)
            {
                testsRun.Add(test);
                RunTest(test, context);
                if (!test.Passed && test.HaltTestRunOnFailure)
                {
                    break;
                }
            }

            return (BaseTest[])testsRun.ToArray(typeof(BaseTest));
        }

        /// <summary>
        /// Arrange, Act, then Assert every ~100 ms until it passes or the test's timeout has passed.
        /// </summary>
        private void RunTest(BaseTest test, TestContext context)
        {
            long start = DateTime.Now.Ticks;
            Exception error = null;
            try
            {
                test.Arrange(context);
                test.Act(context);
                while (true)
                {
                    try
                    {
                        lock (m_dispatchLock)
                        {
                            test.Assert(context);
                        }

                        error = null;
                        break;
                    }
                    catch (Exception e)
                    {
                        error = e;
                    }

                    if ((DateTime.Now.Ticks - start) / TimeSpan.TicksPerMillisecond >= test.TimeoutMilliseconds)
                    {
                        break;
                    }

                    Thread.Sleep(100);
                }
            }
            catch (Exception e)
            {
                error = e;
            }

            test.Passed = error == null;
            test.Error = error;
            test.ElapsedMilliseconds = (DateTime.Now.Ticks - start) / TimeSpan.TicksPerMillisecond;
            test.Teardown(context);
            if (TestCompleted != null)
            {
                TestCompleted(this, new TestCompletedEventArgs(test, error, false, null));
            }
        }
        #endregion
    }
}
