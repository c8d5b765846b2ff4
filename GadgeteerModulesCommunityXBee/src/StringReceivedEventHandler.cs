namespace Gadgeteer.Modules.Community.XBee
{
    /// <summary>
    /// Represents the method that will handle the StringReceived event.
    /// </summary>
    /// <param name="sender">The XBee object that generated this event.</param>
    /// <param name="e">An object that contains the event data, including data and the senders Estimated Network Address.</param>
    public delegate void StringReceivedEventHandler (object sender, StringReceivedEventArgs e);
}
