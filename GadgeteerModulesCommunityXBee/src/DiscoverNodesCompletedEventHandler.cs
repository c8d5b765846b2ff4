namespace Gadgeteer.Modules.Community.XBee
{
    /// <summary>
    /// Represents the method that will handle the DiscoverNodesCompleted event.
    /// </summary>
    /// <param name="sender">The XBee object that generated this event.</param>
    /// <param name="e">An object that contains the event data, including date and time of the completion of the query.</param>
    public delegate void DiscoverNodesCompletedEventHandler (object sender, DiscoverNodesCompletedEventArgs e);
}
