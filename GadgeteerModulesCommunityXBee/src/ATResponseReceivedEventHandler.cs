namespace Gadgeteer.Modules.Community.XBee
{
    /// <summary>
    /// Represents the method that will handle the ATResponseReceived event.
    /// </summary>
    /// <param name="sender">The XBee object that generated this event</param>
    /// <param name="e">An object that contains the event data, including date and time of the response.</param>
    public delegate void ATResponseReceivedEventHandler (object sender, ATResponseReceivedEventArgs e);
}
