/*
 * Decodes an AT command response frame. After BaseAPIMessage.Parse has checked the header,
 * ParseMessageBody reads the two-character command name from bytes 5 and 6 and the status from
 * byte 7. ParseCommandData then takes a command-specific value from byte 8 onward. ToString output
 * is built from the same fields, so CommandDataToString relies on ParseCommandData having filled
 * ReturnedBytes for the same command. Subclasses override both hooks to handle other commands.
 */
using System;

using Microsoft.SPOT;

namespace Gadgeteer.Modules.Community.XBee
{
    public class ATResponse : BaseAPIMessage
    {
        #region Properties
        public string ATCommand { get; private set; }
        public ushort CommandStatus { get; private set; }
        public int ReturnedValue { get; set; }
        public byte[] ReturnedBytes { get; set; }
        protected override ushort MessageType{ get { return (ushort)APIMessageEnum.ATResponse; } }
        #endregion

        #region Methods
        public override void ParseMessageBody(byte[] message)
        {
            // Eight bytes reach through the status byte at index 7.
            EnsureLength(message, 8);

            char[] charbuf = new char[2] { Convert.ToChar(message[5]), Convert.ToChar(message[6]) };
            ATCommand = new string(charbuf);
            CommandStatus = message[7];
                
            // This runs after CommandStatus is set, because both data hooks skip all work for a
            // status other than OK.
            ParseCommandData(message);
        }

        public override string MessageBodyToString()
        {
            return "AT Command: " + ATCommand +
                "\nCommandStatus: " + CommandStatusToString() +
                "\n" + 
                CommandDataToString();
        }

        /// <summary>
        /// Maps status codes 0 to 4 to text. Any other value throws, so ToString on such a response
        /// throws instead of printing.
        /// </summary>
        string CommandStatusToString()
        {
            switch (CommandStatus)
            {
                case 0:
                    return "OK";
                case 1:
                    return "ERROR";
                case 2:
                    return "Invalid Command";
                case 3:
                    return "Invalid Parameter";
                case 4:
                    return "Tx Failure";
                default:
                    throw new XBeeClientException("CommandStatus " + CommandStatus.ToString() + " not understood");
            }
        }

        protected override string MessageTypeToString()
        {
            return APIMessageEnum.ATResponse.ToString();
        }

        protected virtual void ParseCommandData(byte[] message)
        { 
            // Only an OK status carries data. Otherwise ReturnedValue and ReturnedBytes keep
            // whatever they held before.
            if(CommandStatus != (ushort)APIMessageEnum.OK)
                return;

            // NP yields one byte at index 8, SH and SL four bytes at 8 to 11, and MY two bytes at
            // 8 and 9. Any other command leaves the returned fields untouched.
            switch (ATCommand)
            {
                case "NP":
                    EnsureLength(message, 9);
                    ReturnedValue = message[8];
                    break;
                case "SH":
                case "SL":
                    EnsureLength(message, 12);
                    ReturnedBytes = new byte[] { message[8], message[9], message[10], message[11] };
                    break;
                case "MY":
                    EnsureLength(message, 10);
                    ReturnedBytes = new byte[] { message[8], message[9] };
                    break;
            }
        }

        private static void EnsureLength(byte[] message, int length)
        {
            if (message == null || message.Length < length)
                throw new XBeeClientException("The message is too short for its AT command response");
        }

        /// <summary>
        /// Produces text only for SH, SL and MY, using the same status and command checks as
        /// ParseCommandData so that ReturnedBytes has been filled. NP's ReturnedValue and all other
        /// commands give an empty string.
        /// </summary>
        protected virtual string CommandDataToString()
        {
            string returnedValueString = string.Empty;
            if (CommandStatus != (ushort)APIMessageEnum.OK)
                return returnedValueString;

            switch (ATCommand)
            {
                case "SH":
                case "SL":
                    // The loop count matches the four bytes copied for SH and SL, with separators
                    // only between entries, so the result has three commas.
                    for (int i = 0; i < 4; i++)
                    {
                        returnedValueString += HexUtil.ToHexString(ReturnedBytes[i]);
                        if (i < 3)
                            returnedValueString += ", ";
                    }
                    break;
                case "MY":
                    // The two MY bytes are written with a single separator between them.
                    for (int i = 0; i < 2; i++)
                    {
                        returnedValueString += HexUtil.ToHexString(ReturnedBytes[i]);
                        if (i < 1)
                            returnedValueString += ", ";
                    }
                    break;
            }

            return returnedValueString;
        }
        #endregion
    }
}
