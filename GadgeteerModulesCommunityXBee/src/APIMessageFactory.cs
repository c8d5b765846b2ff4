/*
 * Builds typed message objects from raw API frame bytes. Each factory method creates the matching
 * message class and runs the shared Parse path on it, which throws on malformed input. For AT
 * responses, bytes 5 and 6 are read first as the command name, so that node discovery replies get
 * their own subclass.
 */
using System;

namespace Gadgeteer.Modules.Community.XBee
{
    public static class APIMessageFactory
    {
        #region Methods
        public static TransmitStatus CreateTransmitStatus(byte[] message)
        {
            var transmitResult = new TransmitStatus();
            transmitResult.Parse(message);
            return transmitResult;
        }

        public static ATResponse CreateATResponse(byte[] message)
        {
            ATResponse atResponse;

            // Seven bytes are needed because the command name sits at indices 5 and 6; Parse
            // enforces the remaining length rules afterwards.
            if (message == null || message.Length < 7)
            {
                throw new XBeeClientException("The message is too short to contain an AT command");
            }

            var atCommand = new string(new[] { Convert.ToChar(message[5]), Convert.ToChar(message[6]) });
            switch (atCommand)
            {
                // Any command other than ND falls to the generic ATResponse, which still decodes
                // NP, SH, SL and MY itself.
                case ATCommands.ND:
                    atResponse = new NodeDiscoveryResponse();
                    break;
                default:
                    atResponse = new ATResponse();
                    break;
            }

            atResponse.Parse(message);
            return atResponse;
        }

        public static TransmitReceive CreateTransmitReceive(byte[] message)
        {
            var transmitReceive = new TransmitReceive();
            transmitReceive.Parse(message);

            return transmitReceive;
        }
        #endregion
    }
}
