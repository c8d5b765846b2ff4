/*
 * Base for self-tests that run in steps against a shared TestContext. Arrange and Teardown are
 * optional hooks, Act and Assert must be supplied, and Assert reports failure by throwing. The
 * result fields are plain settable properties filled in from outside, and ToString turns them into
 * a text report.
 */
using System;

namespace Gadgeteer.Modules.Community.XBee
{
    public abstract class BaseTest
    {
        public BaseTest()
        {
            TimeoutMilliseconds = 10000; //default 10 seconds
            HaltTestRunOnFailure = false; //default to false - run all the tests regardless of others
            Message = string.Empty;
            Passed = false;
        }

        private bool m_haltTestRunOnFailure;
        public bool HaltTestRunOnFailure
        {
            get { return m_haltTestRunOnFailure; }
            set { m_haltTestRunOnFailure = value; }
        }

        /// <summary>
        /// Subclasses append details here; for example, NodeDiscoveryTest lists each node it found.
        /// </summary>
        private string m_message;
        public string Message
        {
            get { return m_message; }
            set { m_message = value; }
        }

        private int m_timeout;
        public int TimeoutMilliseconds
        {
            get
            {
                return m_timeout;
            }
            set
            {
                m_timeout = value;
            }
        }

        private bool m_passed;
        public bool Passed
        {
            get { return m_passed; }
            set
            {
                m_passed = value;
            }
        }

        private Exception m_error;
        public Exception Error
        {
            get { return m_error; }
            set { m_error = value; }
        }

        private long m_elapsedMilliseconds;
        public long ElapsedMilliseconds
        {
            get
            {
                return m_elapsedMilliseconds;
            }
            set
            {
                m_elapsedMilliseconds = value;
            }
        }

        /// <summary>
        /// Does nothing by default. Subclasses that listen for events subscribe here and create
        /// their collection buffers.
        /// </summary>
        public virtual void Arrange(TestContext context)
        {

        }

        public abstract void Act(TestContext context);

        public abstract void Assert(TestContext context);

        public virtual void Teardown(TestContext context)
        {

        }

        public override string ToString()
        {
            // Starts with two newlines so consecutive reports stay separated. The Error line is
            // added only when Error is set.
            return "\n\n" + "TestName: " + GetType().Name
                + "\n" + "Success: " + Passed
                + "\n" + "ElapsedMilliseconds: " + ElapsedMilliseconds
                + "\n" + "Message: " + Message
                + ((Error != null) ? "\n" + "Error: " + Error.ToString() : string.Empty);
        }
    }
}
