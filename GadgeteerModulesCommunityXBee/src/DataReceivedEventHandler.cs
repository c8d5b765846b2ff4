namespace Gadgeteer.Modules.Community.XBee
{
    /// <summary>
    /// Represents the method that will handle the DataReceived event.
    /// </summary>
    /// <param name="sender">The XBee object that generated this event.</param>
    /// <param name="e">An object that contains the event data, including date and time of the received information.</param>
    public delegate void DataReceivedEventHandler (object sender, DataReceivedEventArgs e);
}
