namespace Gadgeteer.Modules.Community.XBee
{
    /// <summary>
    /// Represents the method that will handle the PictureReceived event.
    /// </summary>
    /// <param name="sender">The XBee object that generated this event.</param>
    /// <param name="e">An object that contains the event data, including picture data and the senders Estimated Network Address.</param>
    public delegate void PictureReceivedEventHandler (object sender, PictureReceivedEventArgs e);
}
