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
            ATResponse aTResponse = null;

            if (message == null || message.Length < 7)
            {
                throw new XBeeClientException("The message is too short to contain an AT command");
            }

            var aTCommand = new string(new[] { Convert.ToChar(message[5]), Convert.ToChar(message[6]) });
            switch (aTCommand)
            {
                case ATCommands.ND:
                    aTResponse = new NodeDiscoveryResponse();
                    break;
                default:
                    aTResponse = new ATResponse();
                    break;
            }

            aTResponse.Parse(message);
            return aTResponse;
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
