/*
 * Stand-in for the .NET Micro Framework's core library (Microsoft.SPOT), which no package
 * registry serves. It declares the two namespaces that the library's files use and the one
 * member that they call: Debug.Print, which writes the line to the console.
 */
using System;

namespace Microsoft.SPOT
{
    public static class Debug
    {
        public static void Print(string text)
        {
            Console.WriteLine(text);
        }
    }
}

namespace Microsoft.SPOT.Hardware
{
}
