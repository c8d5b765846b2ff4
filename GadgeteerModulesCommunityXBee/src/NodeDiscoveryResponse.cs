/*
 * Handles ND replies, which the factory routes here. It swaps the base command-data parsing for
 * NodeDescription.ParseNodeDiscoveryResponse run over the whole frame.
 */
namespace Gadgeteer.Modules.Community.XBee
{
    public class NodeDiscoveryResponse : ATResponse
    {
        #region Properties
        public NodeDescription NodeDescription { get; private set; }
        #endregion

        #region Methods
        protected override void ParseCommandData(byte[] message)
        {
            // Unlike the base class, no status check runs here, so parsing happens whatever byte 7
            // holds.
            NodeDescription = NodeDescription.ParseNodeDiscoveryResponse(message);
        }

        protected override string CommandDataToString()
        {
            return NodeDescription.ToString();
        }

        protected override string MessageTypeToString()
        {
            return "Node Discovery Response";
        }
        #endregion
    }
}
