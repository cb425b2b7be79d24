/*
 * Collects static helpers used across the program: conversions between ASCII text, hex strings,
 * byte arrays and numbers; big-endian packing of 32-bit values; word, byte and bit manipulation;
 * resource-label lookup with placeholder filling; registry and XML attribute access; and small UI
 * and process utilities. Most converters catch their own exceptions and return a neutral value (0,
 * an empty string, a default or a null array) instead of throwing, so a bad input looks the same
 * as a genuine zero. NextString is the shared tokenizer: the GetLabel overloads, ShowErrorMessage
 * and GetEnhancedEnumItem all consume '|'-separated lists through it. A small two-item Tuple class
 * sits alongside.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Diagnostics;
using CWGenericBase;
using System.Drawing;
using Microsoft.Win32;
using System.Xml;
using System.Globalization;

namespace SELBERO.DTM.General
{
    /// <summary>
    /// Declared static so that ToInt, ToFloat, ToUltraFloat and two GetLabel overloads can be
    /// extension methods.
    /// </summary>
    public static class ToolFunctions
    {

        #region Consts and imports
        /// <summary>
        /// Win32 Beep, taking a frequency in hertz and a duration in milliseconds; DoBeep is its
        /// only caller in this class.
        /// </summary>
        [DllImport("Kernel32.dll")]
        private static extern bool Beep(uint frequency, uint duration);

        #endregion

        #region Basic conversion functions

        /// <summary>
        /// Konvertierung string in Byteinhalt
        /// </summary>
        /// <param name="data">Datenwert als string</param>
        /// <returns>Byte-Array</returns>
        public static byte[] StringToByte(string data)
        {
            // ASCII gives one byte per character, e.g. "AB" gives {65, 66}, and characters above
            // 127 come out as '?'.
            return System.Text.Encoding.ASCII.GetBytes(data);
        }

        /// <summary>
        /// Umwandlung Byte-Daten in Darstellung als String
        /// </summary>
        /// <param name="data">Byte-Array</param>
        /// <returns>Datenstring</returns>
        public static string ByteToString(byte[] data)
        {
            // Null input yields an empty string rather than null.
            string result = "";
            if (data != null)
            {
                result = System.Text.Encoding.ASCII.GetString(data);
                // The decoded text is cut at the first NUL, so a zero-padded buffer comes back as
                // just its text, e.g. {72, 105, 0, 0} gives "Hi".
                int index = result.IndexOf('\0');
                if (index >= 0)
                {
                    result = result.Substring(0, index);
                }
            }

            return result;
        }

        /// <summary>
        /// Each byte becomes two upper-case hex digits plus a space, three characters per byte
        /// including a trailing space, e.g. {0x1F, 0xA0} gives "1F A0 ". Null or empty input gives
        /// an empty string.
        /// </summary>
        public static string ByteToHexString(byte[] bytes)
        {
            StringBuilder builder = null;
     
            if((bytes != null)&&(bytes.Length > 0))
            {
                int num = bytes.Length;
                // Lookup table indexed by a 4-bit value: (b >> 4) & 15 picks the high nibble, b &
                // 15 the low one.
                char[] chArray = "0123456789ABCDEF".ToCharArray();
                char[] data = new char[num * 3];
                int index1 = 0;
                
                byte index2 = 0;

                for (int i = 0; i < num; i++)
                {
                    index2 = bytes[i];
                    data[index1++] = chArray[(index2 >> 4) & 15];
                    data[index1++] = chArray[index2 & 15];
                    data[index1++] = ' ';
                }

                builder = new StringBuilder(data.Length);
                builder.Append(data);
            }
            else
            {
                builder = new StringBuilder();
            }

            return builder.ToString();
        }
                
        /// <summary>
        /// Same nibble lookup as ByteToHexString but without separators, two characters per byte,
        /// e.g. {0x1F, 0xA0} gives "1FA0"; ConvertStringToByteArray reads this format back.
        /// </summary>
        public static string ConvertByteArrayToString(byte[] bytes)
        {
            StringBuilder builder = null;

            if ((bytes != null) && (bytes.Length > 0))
            {
                int num = bytes.Length;
                char[] chArray = "0123456789ABCDEF".ToCharArray();
                char[] data = new char[num * 2];
                int index1 = 0;

                byte index2 = 0;

                for (int i = 0; i < num; i++)
                {
                    index2 = bytes[i];
                    data[index1++] = chArray[(index2 >> 4) & 15];
                    data[index1++] = chArray[index2 & 15];
                }

                builder = new StringBuilder(data.Length);
                builder.Append(data);
            }
            else
            {
                builder = new StringBuilder();
            }

            return builder.ToString();
        }

        /// <summary>
        /// Umwandlung Datenstring in Byte-Daten 
        /// </summary>
        /// <param name="text">Datenstring</param>
        /// <returns>Byte-Array</returns>
        public static byte[] ConvertStringToByteArray(string text)
        {
            // Parses pairs of hex digits in either case: the first switch sets the high nibble and
            // the second adds the low one, e.g. "1f" gives 0x10 + 15 = 0x1F. Any other character
            // counts as 0 in its position rather than failing. A null string makes ToCharArray
            // throw; the empty catch swallows that and null is returned.
            byte[] result = null;
            try
            {
                char[] chars = text.ToCharArray();
                int count, index;
                count = 0;
                index = 0;
                // Integer division leaves no slot for an odd trailing character, so "ABC" gets a
                // one-byte array. Writing that last digit then indexes past the end, the exception
                // is caught, and the array filled so far ({0xAB}) is returned.
                result = new byte[chars.Length / 2];
                while (index < chars.Length)
                {
                    switch (chars[index++])
                    {
                        case '0':
                            result[count] = 0;
                            break;
                        case '1':
                            result[count] = 0x10;
                            break;
                        case '2':
                            result[count] = 0x20;
                            break;
                        case '3':
                            result[count] = 0x30;
                            break;
                        case '4':
                            result[count] = 0x40;
                            break;
                        case '5':
                            result[count] = 0x50;
                            break;
                        case '6':
                            result[count] = 0x60;
                            break;
                        case '7':
                            result[count] = 0x70;
                            break;
                        case '8':
                            result[count] = 0x80;
                            break;
                        case '9':
                            result[count] = 0x90;
                            break;
                        case 'A':
                        case 'a':
                            result[count] = 0xA0;
                            break;
                        case 'B':
                        case 'b':
                            result[count] = 0xB0;
                            break;
                        case 'C':
                        case 'c':
                            result[count] = 0xC0;
                            break;
                        case 'D':
                        case 'd':
                            result[count] = 0xD0;
                            break;
                        case 'E':
                        case 'e':
                            result[count] = 0xE0;
                            break;
                        case 'F':
                        case 'f':
                            result[count] = 0xF0;
                            break;

                        default:
                            result[count] = 0x00;
                            break;
                    }
                    // Runs only when a second digit exists; count advances here, after the low
                    // nibble is added, so each byte is complete before the next one starts.
                    if (index < chars.Length)
                    {
                        switch (chars[index++])
                        {
                            case '0':
                                result[count++] += 0;
                                break;
                            case '1':
                                result[count++] += 1;
                                break;
                            case '2':
                                result[count++] += 2;
                                break;
                            case '3':
                                result[count++] += 3;
                                break;
                            case '4':
                                result[count++] += 4;
                                break;
                            case '5':
                                result[count++] += 5;
                                break;
                            case '6':
                                result[count++] += 6;
                                break;
                            case '7':
                                result[count++] += 7;
                                break;
                            case '8':
                                result[count++] += 8;
                                break;
                            case '9':
                                result[count++] += 9;
                                break;
                            case 'A':
                            case 'a':
                                result[count++] += 10;
                                break;
                            case 'B':
                            case 'b':
                                result[count++] += 11;
                                break;
                            case 'C':
                            case 'c':
                                result[count++] += 12;
                                break;
                            case 'D':
                            case 'd':
                                result[count++] += 13;
                                break;
                            case 'E':
                            case 'e':
                                result[count++] += 14;
                                break;
                            case 'F':
                            case 'f':
                                result[count++] += 15;
                                break;
                            default:
                                result[count++] += 0;
                                break;
                        }
                    }
                }
            }
            catch
            {
            }
            return result;
        }


        /// <summary>
        /// Umwandlung eines Datenwertes in ein ganzzahligen long-Wert
        /// </summary>
        /// <param name="data">Eingangsdatenwert</param>
        /// <returns>Long-Ergebnis</returns>
        internal static long ToLong(object data)
        {
            long result = 0;

            // A string must consist of unsigned digits only, with no sign, spaces or separators,
            // so "-5" and " 5" both give 0. Other objects go straight to Convert.ToInt64, where
            // null gives 0 and any conversion error also gives 0.
            if (data is string)
            {
                if (Regex.IsMatch((string)data, "^[0-9]+$"))
                {
                    try
                    {
                        // Still guarded, because a digit string beyond long's range, e.g. twenty
                        // nines, passes the regex but overflows.
                        result = Convert.ToInt64(data);
                    }
                    catch
                    {
                        result = 0;
                    }
                }
            }
            else
            {
                try
                {
                    result = Convert.ToInt64(data);
                }
                catch
                {
                    result = 0;
                }
            }

            return result;
        }

        /// <summary>
        /// Umwandlung eines Datenwertes in ein fließkommajen double-Wert
        /// </summary>
        /// <param name="data">Eingangsdatenwert</param>
        /// <returns>Double-Ergebnis</returns>
        internal static double ToDouble(object data)
        {
            double result = 0;
            try
            {
                result = Convert.ToDouble(data);
            }
            catch
            {
                result = 0;
            }
            return result;
        }


        /// <summary>
        /// Umwandlung eines Datenwertes in ein fließkommajen double-Wert, der als Fließkommadarstellung auf C-Level (der Punkt hierin ist ganz zwingend!!) vorliegt
        /// </summary>
        /// <param name="data">Eingangsdatenwert</param>
        /// <returns>Double-Ergebnis</returns>
        public static double ToUltraDouble(string data)
        {
            double result = 0;
            try
            {
                // The invariant format fixes the dot as decimal separator whatever the system
                // culture, e.g. "3.25" gives 3.25 everywhere. Null or malformed text gives 0.
                result = double.Parse(data, NumberFormatInfo.InvariantInfo);
            }
            catch
            {
                result = 0;
            }
            return result;
        }

        /// <summary>
        /// Umwandlung eines hexadezimalen-Wertes in eine Integerzahl
        /// </summary>
        /// <param name="data">Eingangsdatenwert</param>
        /// <returns>Int-Ergebnis</returns>
        public static int HexStringToInt(string data)
        {
            int result = 0;
            try
            {
                // Parses the whole string in base 16, e.g. "FF" gives 255. Values with the top bit
                // set wrap to negative, so "FFFFFFFF" gives -1. Empty, invalid or over-long input
                // gives 0.
                result = Convert.ToInt32(data, 16);
            }
            catch
            {
                result = 0;
            }

            return result;
        }

        /// <summary>
        /// Umwandlung eines Datenwertes in ein ganzzahligen int-Wert
        /// </summary>
        /// <param name="data">Eingangsdatenwert</param>
        /// <returns>Int-Ergebnis</returns>
        public static int ToInt(this object data)
        {
            int result = 0;

            // A string is trimmed and accepted only as an optional leading minus followed by
            // digits. So " -12 " gives -12, while "+5", "1.5" or "-" give 0; a value outside int
            // range such as "3000000000" fails in Convert and also gives 0.
            if (data is string)
            {
                string sVal = ((string)data).Trim();
                bool isStringInt = false;
                if (sVal.StartsWith("-"))
                    isStringInt = Regex.IsMatch(sVal.Substring(1), "^[0-9]+$");
                else
                    isStringInt = Regex.IsMatch(sVal, "^[0-9]+$");
                
                if (isStringInt)
                {
                    try
                    {
                        // Converts the untrimmed original; Convert.ToInt32 tolerates the
                        // surrounding whitespace the check removed.
                        result = Convert.ToInt32(data);
                    }
                    catch
                    {
                        result = 0;
                    }
                }
            }
            else
            {
                try
                {
                    // Non-strings go through Convert.ToInt32, which rounds floating values to the
                    // nearest integer with ties to even (2.5 gives 2, 3.5 gives 4) rather than
                    // truncating. Null gives 0.
                    result = Convert.ToInt32(data);
                }
                catch
                {
                    result = 0;
                }
            }

            return result;
        }

        /// <summary>
        /// Umwandlung eines Datenwertes in ein positive ganzzahligen uint-Wert mit einem wert des Bereichs von 32 Bit
        /// </summary>
        /// <param name="data">Eingangsdatenwert</param>
        /// <returns>Uint-Ergebnis</returns>
        public static uint ToUInt(object data)
        {
            uint result = 0;

            if (data is string)
            {
                string sVal = ((string)data).Trim();
                bool isStringUint = false;
                // No sign is allowed, so negative text gives 0. Digit strings beyond 4294967295
                // overflow in Convert and also give 0, as does a negative non-string such as an
                // int -1.
                isStringUint = Regex.IsMatch(sVal, "^[0-9]+$");

                if (isStringUint)
                {
                    try
                    {
                        result = Convert.ToUInt32(data);
                    }
                    catch
                    {
                        result = 0;
                    }
                }
            }
            else
            {
                try
                {
                    result = Convert.ToUInt32(data);
                }
                catch
                {
                    result = 0;
                }
            }

            return result;
        }

        /// <summary>
        /// Umwandlung eines Datenwertes in ein ganzzahligen byte-Wert
        /// </summary>
        /// <param name="data">Eingangsdatenwert</param>
        /// <returns>Byte-Ergebnis</returns>
        public static byte ToByte(object data)
        {
            byte result = 0;

            if (data is string)
            {
                string sVal = ((string)data).Trim();
                bool isStringInt = false;
                // Same digits-only rule, but the range is 0..255, e.g. "255" gives 255 and "256"
                // overflows to 0.
                isStringInt = Regex.IsMatch(sVal, "^[0-9]+$");

                if (isStringInt)
                {
                    try
                    {
                        result = Convert.ToByte(data);
                    }
                    catch
                    {
                        result = 0;
                    }
                }
            }
            else
            {
                try
                {
                    result = Convert.ToByte(data);
                }
                catch
                {
                    result = 0;
                }
            }
            return result;
        }
        /// <summary>
        /// Umwandlung eines Datenwertes in ein fließkommajen float-Wert
        /// </summary>
        /// <param name="data">Eingangsdatenwert</param>
        /// <returns>Float-Ergebnis</returns>
        public static float ToFloat(this object data)
        {
            float result = 0;
            try
            {
                result = Convert.ToSingle(data);
            }
            catch
            {
                result = 0;
            }
            return result;
        }

        /// <summary>
        /// Umwandlung eines Datenwertes in ein fließkommajen float-Wert, der als Fließkommadarstellung auf C-Level (der Punkt hierin ist ganz zwingend!!) vorliegt
        /// </summary>
        /// <param name="data">Eingangsdatenwert</param>
        /// <returns>Float-Ergebnis</returns>
        public static float ToUltraFloat(this string data)
        {
            float result = 0;
            try
            {
                // Reads dot-decimal text regardless of system culture, matching the format
                // FloatToUltraString produces.
                result = float.Parse(data, NumberFormatInfo.InvariantInfo);
            }
            catch
            {
                result = 0;
            }
            return result;
        }

        /// <summary>
        /// Umwandlung eines Ganzzahldatenwertes in ein Dezimalzahlstring für C-Level-Weitergabe (der Punkt hierin ist ganz zwingend!!)
        /// </summary>
        /// <param name="data">Eingangsdatenwert</param>
        /// <returns>String</returns>
        internal static string FloatToUltraString(float data)
        {
            string result = "";
            int part1 = 0;
            int part2 = 0;
            try
            {
                // Splits the magnitude into its integer part and its first two decimals, truncated
                // rather than rounded, and re-adds the sign at the end. For 3.14159, part1 = 3 and
                // part2 = 14, giving "3.14". For -2.5, part2 = 50 and the result is "-2.50". For
                // 7.0, part2 = 0 and the result is "7".
                part1 = (int)Math.Abs(data);
                part2 = ((int)((Math.Abs(data) - part1) * 100));
                result = part2.ToString("00").Trim();
                if (result.Length > 1) result = result.Substring(0, 2);
                // A zero fraction drops the dot entirely; a non-zero one keeps both digits, so a
                // trailing zero as in ".50" stays.
                if (ToInt(result) == 0)
                {
                    result = "";
                }
                else
                {
                    result = "." + result;
                }
                // The sign is taken from the original value, so -0.3 gives "-0.30" even though
                // part1 is 0. The dot is always the separator, independent of culture.
                result = (data < 0 ? "-" : "") + part1.ToString() + result;
            }
            catch
            {
                result = "";
            }
            return result;
        }

        internal static string FloatToUltraFailureAmpString(float data)
        {
            string result = "";
            int part1 = 0;
            int part2 = 0;
            try
            {
                // Like FloatToUltraString, but the output always has exactly one truncated
                // decimal: 3.14 gives "3.1", 7.0 gives "7.0", -1.99 gives "-1.9".
                part1 = (int)Math.Abs(data);
                part2 = ((int)((Math.Abs(data) - part1) * 100));
                result = part2.ToString("00").Trim();
                // Keeps the first of the two zero-padded digits, i.e. the tenths, so 0.05 gives
                // "0.0".
                result = result.Substring(0, 1);
                result = "." + result;
                result = (data < 0 ? "-" : "") + part1.ToString() + result;
            }
            catch
            {
                result = "";
            }
            return result;
        }
        #endregion



        #region EndianMapping-functions

        /// <summary>
        /// Konvertieren eines 4-Byte-Strings der in Motorola-Darstellung (Mehrbyte-Werte sind im Big-Endian-Platzmuster, d.h. das höchstwertige Byte wird zuerst übertragen und kommt an der nieder-wertigsten Speicheradresse zu liegen) als uint 
        /// </summary>
        /// <param name="barray">Byte-Array mit 4 Byte-Datenmasse, bzw. mehr , wobei der Index die Untergrenze darstellt, bei der diese 4 Byte beginnen mit dem Hinweis, dass das Array genügend 4 Byte Platz besitzt bis zu Ende des Datenfeldes</param>
        /// <param name="startindex">Index, der Startadresse</param>
        /// <returns>uint-Wert</returns>
        internal static uint BigEndianBytesToUint(byte[] barray, int startindex)
        {
            uint uidata = 0;
            // Reads four bytes from startindex with the first as most significant, e.g. {0x00,
            // 0x00, 0x01, 0x02} gives 258. The bytes are reversed into brev because BitConverter
            // reads in machine order, which on a little-endian host treats brev[0] as lowest. A
            // null array, or fewer than four bytes from startindex, gives 0.
            if (barray != null && barray.Length >= startindex + 4)
            {
                byte[] brev = new byte[4];
                brev[0] = barray[3 + startindex];
                brev[1] = barray[2 + startindex];
                brev[2] = barray[1 + startindex];
                brev[3] = barray[0 + startindex];

                uidata = BitConverter.ToUInt32(brev, 0);
            }
            return uidata;

        }

        /// <summary>
        /// Konvertieren einer uint zu einem Byte-Array 
        /// Das niedrigste Byte wird an Array-Stelle 3 abgelegt höchste Byte an Stelle 0
        /// </summary>
        /// <param name="uidata">Eingabewert</param>
        /// <returns>Byte-Array, mit 4 Feldern</returns>
        internal static byte[] BigEndianUintToByteArray(uint uidata)
        {
            byte[] result, brev;
            result = new byte[4];
            brev = null;


            // GetBytes yields machine-order bytes (low byte first on little-endian) and the copy
            // reverses them, so 258 becomes {0x00, 0x00, 0x01, 0x02}; BigEndianBytesToUint reads
            // this back.
            brev = System.BitConverter.GetBytes(uidata);
            result[0] = brev[3];
            result[1] = brev[2];
            result[2] = brev[1];
            result[3] = brev[0];

            return result;
        }


        /// <summary>
        /// Konvertieren eines 4-Byte-Strings der in Motorola-Darstellung (Mehrbyte-Werte sind im Big-Endian-Platzmuster, d.h. das höchstwertige Byte wird zuerst übertragen und kommt an der nieder-wertigsten Speicheradresse zu liegen) als int 
        /// </summary>
        /// <param name="barray">Byte-Array mit 4 Byte-Datenmasse, bzw. mehr , wobei der Index die Untergrenze darstellt, bei der diese 4 Byte beginnen</param>    
        /// <param name="startindex">Index, der Startadresse</param>
        /// <returns>Integer-Wert</returns>
        internal static int BigEndianBytesToInt(byte[] barray, int startindex)
        {
            int idata = 0;
            // Same layout as BigEndianBytesToUint but signed, so {0xFF, 0xFF, 0xFF, 0xFE} gives
            // -2. Null or short arrays give 0.
            if (barray != null && barray.Length >= startindex + 4)
            {
                byte[] brev = new byte[4];
                brev[0] = barray[3 + startindex];
                brev[1] = barray[2 + startindex];
                brev[2] = barray[1 + startindex];
                brev[3] = barray[0 + startindex];

                idata = BitConverter.ToInt32(brev, 0);
            }
            return idata;

        }


        /// <summary>
        /// Konvertieren einer int zu einem Byte-Array 
        /// Das niedrigste Byte wird an Array-Stelle 3 abgelegt höchste Byte an Stelle 0
        /// </summary>
        /// <param name="idata">Eingabewert</param>
        /// <returns>Byte-Array, mit 4 Feldern</returns>
        internal static byte[] BigEndianIntToByteArray(int idata)
        {
            byte[] result, brev;
            result = new byte[4];
            brev = null;

            // The two's-complement bytes are reversed to big-endian order, so -2 gives {0xFF,
            // 0xFF, 0xFF, 0xFE}.
            brev = System.BitConverter.GetBytes(idata);
            result[0] = brev[3];
            result[1] = brev[2];
            result[2] = brev[1];
            result[3] = brev[0];

            return result;
        }


        #endregion

        #region String-Handling
        /// <summary>
        /// Removes one item from the front of txt: the text before the first occurrence of sign is
        /// returned trimmed, and txt keeps the trimmed remainder after the separator. For txt "a |
        /// b|c" and sign "|" it returns "a" and leaves "b|c". When sign is absent the whole text is
        /// returned and txt becomes empty, which is what ends the while loops of its callers.
        /// </summary>
        public static string NextString(ref string txt, string sign)
        {
            int position;
            string result = "";

            position = txt.IndexOf(sign);
            if (position >= 0)
            {
                result = txt.Substring(0, position);
                txt = txt.Substring(position + sign.Length);
            }
            else
            {
                result = txt;
                txt = "";
            }
            txt = txt.Trim();

            return result.Trim();
        }

        public static string GetLabel(this PacResource resource, string scope, string entryname, string defvalue, string filldata, bool doxmltagging)
        {
            string result = "";
            int i;
            // An empty scope falls back to Consts.CLANG_SCOPE. A null or empty lookup result is
            // replaced by defvalue below.
            if (scope == "") scope = Consts.CLANG_SCOPE;
            result = resource.GetResourceLabel(scope, entryname);
            if (result == null)
            {
                result = defvalue;
            }
            else
            {
                if (result == "") result = defvalue;
            }
            // Turns the two-character sequence backslash-n stored in resources into a real line
            // break.
            result = result.Replace("\\n", "\n");
            if (doxmltagging)
            {
                // Escaping applies to the label only, before placeholders are filled, so fill
                // values are inserted as given.
                result = result.Replace("\"", "&quot;");
            }
            // Placeholders are numbered from 1, and the n-th '|'-separated item of filldata
            // replaces %sn. For example, label "Value %s1 of %s2" with filldata "3|10" gives
            // "Value 3 of 10". Each NextString call shortens filldata until it is empty.
            i = 1;
            while (filldata != "")
            {
                result = result.Replace("%s" + i.ToString(), NextString(ref filldata, "|"));
                i++;
            }

            return result;
        }

        /// <summary>
        /// Same lookup, fallback and escaping, but without scope or placeholder filling. Both the
        /// single-argument overload and ShowErrorMessage call it.
        /// </summary>
        public static string GetLabel(PacResource resource, string entryname, string defvalue, bool doxmltagging)
        {
            string result = "";
            result = resource.GetResourceLabel(entryname);
            if (result == null)
            {
                result = defvalue;
            }
            else
            {
                if (result == "")
                {
                    result = defvalue;
                }
            }
            result = result.Replace("\\n", "\n");
            if (doxmltagging)
            {
                result = result.Replace("\"", "&quot;");
            }
            return result;
        }


        /// <summary>
        /// Get label from resource
        /// </summary>
        /// <param name="resource">resource container</param>
        /// <param name="menustr">entry-name</param>
        /// <returns>associated resource-string</returns>
        public static string GetLabel(this PacResource resource, string menustr)
        {
            // A missing entry comes back as its name wrapped in '#', e.g. "#Save#", so absent
            // resources stay visible in the output; quotes are XML-escaped.
            return GetLabel(resource, menustr, "#" + menustr + "#", true);
        }

        /// <summary>
        /// Anzeige einer Fehlermeldung
        /// </summary>
        /// <param name="dtm">Schnittstelle zur DTM-Funktionalität</param>
        /// <param name="entryname">Identifier</param>
        /// <param name="filldata">Füllstring</param>
        public static void ShowErrorMessage(CWBaseDTM dtm, string entryname, string filldata)
        {
            // No XML escaping here, since the text goes to OnErrorMessage rather than into XML.
            // Placeholders are filled the same way as in GetLabel, then the finished text is
            // raised as an error event.
            string result = GetLabel(dtm.Resource, entryname, "#" + entryname + "#", false);
            int i;
            i = 1;
            while (filldata != "")
            {
                result = result.Replace("%s" + i.ToString(), NextString(ref filldata, "|"));
                i++;
            }

            dtm.Events.OnErrorMessage(result);
        }
        #endregion

        #region PMC-specific conversions

        /// <summary>
        /// Get data from 'enumitem'-String with old style '|'-seperated List with an associated'='-List
        /// </summary>
        /// <param name="value">enumeration-value for which the string-representation is requested </param>
        /// <param name="enumitems">list with values and associated string-labels 0|11=next enum|18=another enum</param>
        /// <returns>string or empty string, if actual value is not found in the list of the appropriate enumeration</returns>
        public static string GetEnhancedEnumItem(int value, string enumitems)
        {
            string actentryname;
            string strvalue;
            string result = "";

            strvalue = value.ToString();
            while (enumitems != "")
            {
                actentryname = NextString(ref (enumitems), @"|");
                // Each '|'-item is split at its first '=': the trimmed part before it is compared
                // as text with value.ToString(), and the part after it is the label. For value 11
                // and "0|11=next enum|18=another enum", the second item matches and "next enum" is
                // returned. An item without '=' such as "0" can match but yields an empty label;
                // no match gives an empty string, and "011" would not match 11.
                string actEnumItem = NextString(ref (actentryname), @"=");

                if (actEnumItem == strvalue)
                {
                    result = actentryname;
                    break;
                }
            }
            return result;
        }

        #endregion

        #region basic toolhelper functions

        public static bool RunShellExecute(string file)
        {
            bool result = false;
            // Starts the file through the shell, so a document opens in the application registered
            // for it. With ErrorDialog set, a failed launch shows the system error dialog. Returns
            // true only when Start did not throw.
            System.Diagnostics.Process process = new System.Diagnostics.Process();
            process.StartInfo.ErrorDialog = true;
            process.StartInfo.FileName = file;
            process.StartInfo.UseShellExecute = true;
            try
            {
                process.Start();
                result = true;
            }
            catch
            {
            }
            // Disposing the Process object releases only its resources; the launched program keeps
            // running.
            process.Dispose();
            return result;
        }

        public static int HighWord(long dword)
        {
            // Returns bits 16..31, e.g. 0x12345678 gives 0x1234, while LowWord gives 0x5678. Bits
            // above 31 are ignored.
            return (int)((dword >> 16) & 0xFFFF);
        }

        public static int LowWord(long dword)
        {
            return (int)(dword & 0xFFFF);
        }

        public static byte HighByte(int word)
        {
            // 0x1234 gives HighByte 0x12 and LowByte 0x34.
            return (byte)((word >> 8) & 0xFF);
        }

        public static byte LowByte(int word)
        {
            return (byte)(word & 0xFF);
        }

        public static byte GetBit(byte data, byte bitpos)
        {
            // Returns 0 or 1; bitpos counts from 0 at the least significant bit.
            return (byte)((data >> bitpos) & 1);
        }

        public static byte GetBitRange(byte data, byte bitstartpos, byte bitendpos)
        {
            byte mask = 0x00;
            // Builds a mask of (bitendpos - bitstartpos + 1) ones and applies it after shifting.
            // For data 0xB4, start 2, end 4: mask 0b111, 0xB4 >> 2 = 0x2D, result 5. If bitendpos
            // is below bitstartpos the loop never runs and the result is 0.
            for (int i = 0; i <= (bitendpos - bitstartpos); i++)
            {
                mask += (byte)(1 << i);
            }
            return (byte)((data >> bitstartpos) & mask);
        }

        public static int MakeWord(byte high, byte low)
        {
            // high and low are bytes, so their bits never overlap: 0x12 and 0x34 give 0x1234.
            return ((high << 8) + low);
        }

        public static long MakeDWord(int high, int low)
        {
            // The uint cast keeps the result non-negative, so high 0xFFFF and low 0 give
            // 4294901760 rather than a negative number. low is expected within 0..0xFFFF, since
            // anything larger adds into the high half.
            uint dword = (uint)((high << 16) + low);
            return dword;
        }

        public static void PutBit(ref byte data, byte bitpos, byte bitvalue)
        {
            // A value of 0 clears the bit. Any other value is shifted in as is and ORed, so 1 sets
            // bit bitpos itself (at position 3 it turns 0x00 into 0x08), while 2 would set bit
            // bitpos + 1.
            int mask = 1 << bitpos;
            if (bitvalue == 0)
                data = (byte)((data) & (~mask));
            else
                data = (byte)((data) | (bitvalue << bitpos));
        }

        public static void PutBitRange(ref byte data, byte bitstartpos, byte bitendpos, byte bitvalue)
        {
            byte mask = 0x00;
            for (int i = 0; i <= (bitendpos - bitstartpos); i++)
            {
                mask += (byte)(1 << i);
            }
            // The value is truncated to the range width, the range in data is cleared, then the
            // value is ORed in at bitstartpos. For data 0xFF, start 4, end 5, value 1: mask 0b11,
            // clearing bits 4-5 gives 0xCF, and ORing 0x10 gives 0xDF.
            bitvalue &= mask;
            data = (byte)(((data) & ~(mask << bitstartpos)) | (bitvalue << bitstartpos));
        }

        internal static void DoBeep()
        {
            // Plays 1000 Hz for 300 ms; ValidateControlText uses it as audible feedback when it
            // strips characters.
            Beep(1000, 300);
        }

        public static bool ValidateControlText(Control ctrl, string validtext)
        {
            bool result = true;
            string txt = ctrl.Text;
            string newtxt = "";
            // Keeps only the characters found in validtext. With validtext "0123456789", the text
            // "12a3" becomes "123" and false is returned. Text is written back, and one beep
            // sounds, only when something was removed, so valid input leaves the control
            // untouched.
            for (int i = 0; i < txt.Length; i++)
            {
                if (validtext.IndexOf(txt.Substring(i, 1)) < 0)
                {
                    result = false;
                }
                else
                {
                    newtxt += txt.Substring(i, 1);
                }
            }
            if (!result)
            {
                ctrl.Text = newtxt;
                DoBeep();
            }

            return result;
        }

        #endregion

        #region System-Functions

        public static int GetRegValue(RegistryKey key, string section, string item, int defvalue)
        {
            int result = defvalue;
            try
            {
                // Opens the subkey read-only; a missing subkey or item gives defvalue. A stored
                // value that is not an int, such as a string, fails the cast, and the catch leaves
                // defvalue as the result.
                RegistryKey registryKey = key.OpenSubKey(section);
                if (registryKey != null)
                {
                    result = (int)registryKey.GetValue(item, defvalue);
                    registryKey.Close();
                }
            }
            catch
            {

            }
            return result;
        }

        public static string GetRegValue(RegistryKey key, string section, string item, string defvalue)
        {
            string result = defvalue;
            try
            {
                RegistryKey registryKey = key.OpenSubKey(section);
                if (registryKey != null)
                {
                    // Any stored value is converted with ToString, so a numeric entry comes back
                    // as its decimal text. A missing subkey or item gives defvalue.
                    result = registryKey.GetValue(item, defvalue).ToString();
                    registryKey.Close();
                }
            }
            catch
            {

            }
            return result;
        }

        public static void SetRegValue(RegistryKey key, string section, string item, int value)
        {
            try
            {
                // Opens the subkey writable and creates it if absent; SetValue with an int stores
                // a DWORD. Errors such as missing write access are swallowed, so the caller cannot
                // tell whether the write happened.
                RegistryKey registryKey = key.OpenSubKey(section, true);
                if (registryKey == null)
                {
                    registryKey = key.CreateSubKey(section);
                }
                if (registryKey != null)
                {
                    registryKey.SetValue(item, value);
                    registryKey.Close();
                }
            }
            catch
            { }
        }

        public static Color DarkenColor(Color color, float factor)
        {
            // Scales each RGB channel by (1 - factor) and keeps alpha, e.g. R 200 with factor 0.25
            // becomes 150. Factor 0 leaves the color unchanged and 1 gives black. The int cast
            // truncates, and factor must stay within 0..1 because FromArgb throws for channels
            // outside 0..255.
            float red = color.R - (color.R * factor);
            float green = color.G - (color.G * factor);
            float blue = color.B - (color.B * factor);
            return Color.FromArgb(color.A, (int)red, (int)green, (int)blue);
        }

        public static string GetXmlAttribute(XmlElement element, string name, string defvalue = "")
        {
            string result = defvalue;
            if (element != null)
            {
                // A null element or an absent attribute gives defvalue; an attribute that is
                // present but empty gives the empty string, not the default.
                if (element.HasAttribute(name))
                    result = element.Attributes[name].Value;
            }
            return result;
        }

        public static T ParseEnum<T>(string value)
        {
            // Matching ignores case and also accepts numeric text. An unknown name throws
            // ArgumentException and null throws ArgumentNullException.
            return (T)Enum.Parse(typeof(T), value, true);
        }

        public static T ParseEnum<T>(string value, T defvalue)
        {
            try
            {
                // Any failure, including null, empty or unknown text, returns defvalue instead of
                // throwing.
                return (T)Enum.Parse(typeof(T), value, true);
            }
            catch
            {
                return defvalue;
            }
        }
        #endregion
    }


    /// <summary>
    /// Internal two-value holder whose items are fixed at construction. Inside the enclosing
    /// namespace the name Tuple&lt;T1, T2&gt; resolves to this class rather than System.Tuple.
    /// </summary>
    class Tuple<T1, T2>
    {
        public Tuple(T1 item1, T2 item2)
        {
            Item1 = item1;
            Item2 = item2;
        }

        public T1 Item1 { get; private set; }
        public T2 Item2 { get; private set; }
    }
}
