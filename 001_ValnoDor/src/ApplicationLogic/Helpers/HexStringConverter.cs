/*
 * Converts between byte arrays and lowercase hexadecimal text, with two characters for each byte.
 */
using System;
using System.Text;

namespace ValnoDor.ApplicationLogic.Helpers
{
    public static class HexStringConverter
    {
        public static string ByteArrayToString(byte[] ba)
        {
            StringBuilder hex = new StringBuilder(ba.Length * 2);
            for (int i = 0; i < ba.Length; i++)
            {
                // "x2" pads each byte to two lowercase digits, so 10 becomes "0a". That is why the
                // capacity of Length*2 is exact.
                hex.AppendFormat(
                    "{0:x2}",
                    ba[i]);
            }

            return hex.ToString();
        }

        /// <summary>
        /// Gives the same output as ByteArrayToString, called as an extension on the array.
        /// </summary>
        public static string ToHexString(this byte[] ba)
        {
            StringBuilder hex = new StringBuilder(ba.Length * 2);
            for (int i = 0; i < ba.Length; i++)
            {
                hex.AppendFormat(
                    "{0:x2}",
                    ba[i]);
            }

            return hex.ToString();
        }

        public static byte[] StringToByteArray(string hex)
        {
            int NumberChars = hex.Length;
            byte[] bytes = new byte[NumberChars / 2];
            // Reads the text two characters at a time, so "0aff" gives {10, 255}. Odd-length text
            // makes the last Substring throw, and non-hex characters make Convert.ToByte throw.
            for (int i = 0; i < NumberChars; i += 2)
            {
                bytes[i / 2] = Convert.ToByte(hex.Substring(i, 2), 16);
            }

            return bytes;
        }
    }
}
