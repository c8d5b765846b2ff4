/*
 * Holds AT command name constants; ND is the one the factory switches on to choose node discovery
 * parsing.
 */
namespace Gadgeteer.Modules.Community.XBee
{
    public sealed class ATCommands
    {
        public const string ND = "ND";
    }
}
