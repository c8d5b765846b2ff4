/*
 * Event payloads for the radio client. Every kind carries an optional Error, and most add one
 * result object or value. Constructors are internal, so only this assembly creates these payloads.
 * Each constructor stores the exception in Error and the payload in its property. The self-tests
 * treat a non-null Error as a failure.
 */
using System;

namespace Gadgeteer.Modules.Community.XBee
{
    /// <summary>
    /// Error has a protected setter, so only the subclass constructors fix its value.
    /// </summary>
    public abstract class XBeeEventArgs
    {
        private Exception m_error;
        public Exception Error
        {
            get
            {
                return m_error;
            }
            protected set { m_error = value; }
        }

        protected XBeeEventArgs()
        {

        }
    }

    /// <summary>
    /// Test has a public setter, unlike the Result properties of the other kinds.
    /// </summary>
    public class TestCompletedEventArgs : XBeeEventArgs
    {
        private BaseTest m_test;
        public BaseTest Test
        {
            get
            {
                return m_test;
            }
            set
            {
                m_test = value;
            }
        }

        internal TestCompletedEventArgs(BaseTest test, Exception exception, bool cancelled, object userToken)
        {
            this.Error = exception;
            this.Test = test;
        }
    }

    public class DataReceivedEventArgs : XBeeEventArgs
    {
        private byte[] m_data;
        public byte[] Data
        {
            get
            {
                return m_data;
            }
            set
            {
                m_data = value;
            }
        }

        internal DataReceivedEventArgs(byte[] data, Exception exception, bool cancelled, object userToken)
        {
            this.Error = exception;
            this.Data = data;
        }
    }

    /// <summary>
    /// Adds no members to DataReceivedEventArgs; only its type differs.
    /// </summary>
    public class PictureReceivedEventArgs : DataReceivedEventArgs
    {
        internal PictureReceivedEventArgs(byte[] data, Exception exception, bool cancelled, object userToken)
            : base(data, exception, cancelled, userToken)
        {
        }
    }

    public class StringReceivedEventArgs : XBeeEventArgs
    {
        private string m_message;
        public string Message
        {
            get
            {
                return m_message;
            }
            set
            {
                m_message = value;
            }
        }

        internal StringReceivedEventArgs(string message, Exception exception, bool cancelled, object userToken)
        {
            this.Error = exception;
            this.Message = message;
        }
    }

    public class ATResponseReceivedEventArgs : XBeeEventArgs
    {
        private ATResponse m_result;
        public ATResponse Result
        {
            get
            {
                return m_result;
            }
            private set
            {
                m_result = value;
            }
        }

        internal ATResponseReceivedEventArgs(ATResponse result, Exception exception, bool cancelled, object userToken)
        {
            this.Error = exception;
            this.Result = result;
        }
    }

    /// <summary>
    /// The string-sending tests compare Result.DeliveryStatus with 0x00 to count successful sends.
    /// </summary>
    public class TransmitStatusReceivedEventArgs : XBeeEventArgs
    {
        private TransmitStatus m_result;
        public  TransmitStatus Result
        {
            get
            {
                return m_result;
            }
            private set
            {
                m_result = value;
            }
        }

        internal TransmitStatusReceivedEventArgs(TransmitStatus result, Exception exception, bool cancelled, object userToken)
        {
            this.Error = exception;
            this.Result = result;
        }
    }

    public class TransmitReceiveEventArgs : XBeeEventArgs
    {
        private TransmitReceive m_result;
        public TransmitReceive Result
        {
            get
            {
                return m_result;
            }
            private set
            {
                m_result = value;
            }
        }

        internal TransmitReceiveEventArgs(TransmitReceive result, Exception exception, bool cancelled, object userToken)
        {
            this.Error = exception;
            this.Result = result;
        }
    }

    /// <summary>
    /// NodeDiscoveryTest treats each of these events as one node and takes Result.NodeDescription
    /// from each one.
    /// </summary>
    public class DiscoverNodesCompletedEventArgs : XBeeEventArgs
    {
        private NodeDiscoveryResponse m_result;
        public NodeDiscoveryResponse Result
        {
            get
            {
                return m_result;
            }
            private set
            {
                m_result = value;
            }
        }

        internal DiscoverNodesCompletedEventArgs(NodeDiscoveryResponse result, Exception exception, bool cancelled, object userToken)
        {
            this.Error = exception;
            this.Result = result;
        }
    }

    /// <summary>
    /// Carries only Error and no result payload.
    /// </summary>
    public class UploadStringCompletedEventArgs : XBeeEventArgs
    {
        internal UploadStringCompletedEventArgs(Exception exception, bool cancelled, object userToken)
        {
            this.Error = exception;
        }
    }

}
