/*
 * Delegate signature for handlers receiving TestCompletedEventArgs from a sender.
 */
namespace Gadgeteer.Modules.Community.XBee
{
    public delegate void TestCompletedEventHandler (object sender, TestCompletedEventArgs e);
}
