/*
 * Converts between unsigned integers and byte arrays with the most significant byte first, as used
 * for frame address fields.
 */
using System;

namespace Gadgeteer.Modules.Community.XBee
{
    public static class Converter
    {
        /// <summary>
        /// Each byte is shifted by its distance from the end. {0x12,0x34} gives 0x1234, and an
        /// empty array gives 0.
        /// </summary>
        public static uint ToUInt(byte[] input)
        {
            uint returnVal = 0;
            for (int i = 0; i < input.Length; i++)
            {
                returnVal += ((uint)input[i]) << (8 * (input.Length - 1 - i));
            }

            return returnVal;
        }

        /// <summary>
        /// Uses the same big-endian sum, cut to 16 bits.
        /// </summary>
        public static UInt16 ToUShort(byte[] input)
        {
            UInt16 returnVal = 0;
            for (int i = 0; i < input.Length; i++)
            {
                returnVal += (UInt16)(((uint)input[i]) << (8 * (input.Length - 1 - i)));
            }

            return returnVal;
        }

        /// <summary>
        /// Fills the array from the last index backwards, so 0x1234 becomes {0x12,0x34}.
        /// </summary>
        public static byte[] ToByteArray(UInt16 input)
        {
            byte[] returnVal = new byte[2];
            for (int i = returnVal.Length - 1; i >= 0; i--)
            {
                returnVal[i] = (byte)input;
                input = (UInt16) (input >> 8);
            }

            return returnVal;
        }

        public static byte[] ToByteArray(UInt32 input)
        {
            byte[] returnVal = new byte[4];
            for (int i = returnVal.Length - 1; i >= 0; i--)
            {
                returnVal[i] = (byte)input;
                input = input >> 8;
            }

            return returnVal;
        }
    }
}
