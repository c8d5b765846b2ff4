/*
 * Formats bytes as uppercase, 0x-prefixed hex text, either one byte or a comma-separated array.
 */
using System;

namespace Gadgeteer.Modules.Community.XBee
{
    public static class HexUtil
    {
        public static string ToHexString(byte b)
        {
            //equivalent functionality to the String Format function
            char[] chars = new char[4];
            chars[0] = '0';
            chars[1] = 'x';
            // Splits the byte into high and low nibbles: 200 gives 12 and 8, so the result is
            // "0xC8".
            chars[2] = GetHexValue(b / 16);
            chars[3] = GetHexValue(b % 16);
            return new string(chars);
        }

        public static string ToHexString(byte[] bytes)
        {
            string returnVal = string.Empty;
            for (int i = 0; i < bytes.Length; i++)
            {
                // A comma is added only between items, so {1,255} gives "0x01,0xFF" and an empty
                // array gives an empty string.
                returnVal += ToHexString(bytes[i]) + ((i < bytes.Length - 1) ? "," : "");
            }

            return returnVal;
        }

        private static char GetHexValue(int i)
        {
            // Inputs here are 0 to 15; values 10 to 15 map to 'A' to 'F'.
            if (i < 10)
            {
                return (char)(i + 48); //48 = '0'
            }

            return (char)(i - 10 + 65); //65 = 'A'
        }
    }
}
