/*
 * A console front end for an XBee dongle. It asks for a COM port until an XBeeClient opens on it,
 * then subscribes handlers for test results, incoming strings and pictures. After that it reads
 * commands until input ends or the user types "exit". Each command line is split at its first
 * space: the word before it picks history, test or send, and the rest is the text to broadcast.
 * Received pictures are written to a bitmap file in the working directory.
 */
using System;
using System.IO;
using System.Drawing;
using System.Drawing.Imaging;
using Gadgeteer.Modules.Community;

namespace Gadgeteer.Modules.Community.XBee.InteractiveConsole
{
    class Program
    {
        /// <summary>
        /// Set once by the port loop in Main and used by every later command; the handlers only
        /// receive data through its events.
        /// </summary>
        private static XBeeClient xbeeClient;

        static void Main(string[] args)
        {
            #region Serial port ingest

            bool isValidPort = false;
            int com = 0;
            while (!isValidPort)
            {
                Console.WriteLine("Enter the COM port your XBee dongle is on.");
                string comport = Console.ReadLine();

                // A null read means input has ended, so Main returns without opening a port;
                // otherwise it keeps prompting until the text parses as an integer.
                while (!Int32.TryParse(comport, out com))
                {
                        if (comport == null)
                            return;
                        Console.WriteLine("Invalid format, enter a number.");
                        comport = Console.ReadLine();
                }
                // Only an IOException is caught, and the outer loop then asks for a port again;
                // any other exception ends the program.
                try
                {
                    xbeeClient = new XBeeClient(com);
                    isValidPort = true;
                }
                catch (IOException e)
                {
                    Console.WriteLine("Invalid COM Port: " + e.ToString());
                }
            }
            #endregion

            // Switched on before the command loop so the 'history' command has recorded bytes to
            // print.
            xbeeClient.RecordBytesReceivedHistory = true;
            xbeeClient.TestCompleted += new TestCompletedEventHandler(xbeeClient_TestCompleted);
            xbeeClient.StringReceived += new StringReceivedEventHandler(xbeeClient_StringReceived);
            xbeeClient.PictureReceived += new PictureReceivedEventHandler(xbeeClient_PictureReceived);
            Console.WriteLine("Enter 'history' to print the raw bytes received history to debug window");
            Console.WriteLine("Enter 'test' to run the functional test Suite'");
            Console.WriteLine("Enter 'send {your message}' to broadcast send a message, for example, 'send hello world!'");
            string line;
            const string methodSend = "send";
            // Matching "exit" ignores case, and a null line (end of input) also ends the loop.
            while ((line = Console.ReadLine()) != null && line.ToLower() != "exit")
            {
                int space = line.IndexOf(' ');
                // For "Send Hi There", space is 4, method becomes "send", and the text "Hi There"
                // keeps its case; with a leading space, space is 0 and the whole line is treated
                // as the method.
                string method = (space > 0 ? line.Substring(0, space) : line).ToLower();

                switch (method)
                {
                    case "history":
                        Console.WriteLine("Printing bytes received history to debug window");
                        xbeeClient.PrintBytesReceivedHistory();
                        break;
                    case "test":
                        Console.WriteLine("Running Functional Tests...");
                        PrintTestResults(xbeeClient.RunFunctionalTests(1));
                        break;
                    case methodSend:
                        if (space > 0 && line.Length > space)
                        {
                            string stringValue = line.Substring(space + 1);
                            xbeeClient.UploadStringAsync(stringValue);
                        }
                        else
                        {
                            Console.WriteLine("invalid argument, send command must have some text to send");
                        }
                        break;
                    default:
                        Console.WriteLine("I don't know how to " + method);
                        break;
                }
            }
        }

        static void xbeeClient_PictureReceived(object sender, PictureReceivedEventArgs e)
        {
            Console.WriteLine("Picture received, " + e.Data.Length + " total bytes.");
            // The stream wraps the received bytes read-only, and Bitmap decodes them from it.
            using (MemoryStream ms = new MemoryStream(e.Data, false))
            {
                using (Bitmap b = new Bitmap(ms))
                {
                    // The fixed name means each new picture overwrites the previous file.
                    string filename = "receivedImage.bmp";
                    b.Save(filename);
                    Console.WriteLine(filename);
                }
            }
        }

        static void xbeeClient_StringReceived(object sender, StringReceivedEventArgs e)
        {
            Console.WriteLine("received string");
            Console.WriteLine(e.Message);
        }

        static void xbeeClient_TestCompleted(object sender, TestCompletedEventArgs e)
        {
            Console.WriteLine("testCompleted: " + e.Test.ToString());
        }

        /// <summary>
        /// Prints one line per test, in array order.
        /// </summary>
        static void PrintTestResults(BaseTest[] tests)
        {
            for (int i = 0; i < tests.Length; i++)
            {
                Console.WriteLine(tests[i].ToString());
            }
        }
    }
}
