/*
 * Tests the ToolFunctions helpers with worked values. The conversions yield 0 on text that is not
 * a number. The tests cover hex and byte strings, big-endian packing, words and bit fields,
 * tokenising, lists of enum items, float formatting, the registry, colours, XML attributes,
 * running a file through the shell and cleaning the text of a textbox.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;
using Microsoft.Win32;
using SELBERO.DTM.General;
using Xunit;

namespace Tests
{
    public class HelperTests
    {
        [Fact]
        public void Conversions_accept_numbers_and_reject_other_text()
        {
            Assert.Equal(-42, "-42".ToInt());
            // Text that only starts with digits is rejected as a whole and gives 0, not 4.
            Assert.Equal(0, "4x2".ToInt());
            Assert.Equal(7, ToolFunctions.ToInt(7.2));
            Assert.Equal(2.5f, ((object)2.5).ToFloat());
            Assert.Equal(0f, "abc".ToFloat());
            Assert.Equal(12.75f, "12.75".ToUltraFloat());
            Assert.Equal(1.5, ToolFunctions.ToUltraDouble("1.5"));
            Assert.Equal(255, ToolFunctions.HexStringToInt("FF"));
            Assert.Equal(0, ToolFunctions.HexStringToInt("zz"));
            // A negative number gives 0 instead of wrapping to a large unsigned value.
            Assert.Equal((uint)0, ToolFunctions.ToUInt("-1"));
            Assert.Equal((byte)200, ToolFunctions.ToByte("200"));
            Assert.Equal(123L, ToolFunctions.ToLong("123"));
        }

        [Fact]
        public void Hex_and_byte_strings_round_trip()
        {
            byte[] data = { 0x0A, 0xFF, 0x10 };
            // Each byte becomes two upper-case hex digits followed by a space, so the result ends
            // in a space; the compact form has no separators.
            Assert.Equal("0A FF 10 ", ToolFunctions.ByteToHexString(data));
            Assert.Equal("0AFF10", ToolFunctions.ConvertByteArrayToString(data));
            // Lower-case hex digits are accepted.
            Assert.Equal(data, ToolFunctions.ConvertStringToByteArray("0aff10"));
            // Conversion stops at the zero byte, so 67 after it is dropped.
            Assert.Equal("AB", ToolFunctions.ByteToString(new byte[] { 65, 66, 0, 67 }));
            Assert.Equal(new byte[] { 72, 105 }, ToolFunctions.StringToByte("Hi"));
        }

        [Fact]
        public void Big_endian_bits_and_words()
        {
            byte[] bytes = ToolFunctions.BigEndianIntToByteArray(-2);
            // Two's complement of -2, most significant byte first.
            Assert.Equal(new byte[] { 0xFF, 0xFF, 0xFF, 0xFE }, bytes);
            Assert.Equal(-2, ToolFunctions.BigEndianBytesToInt(bytes, 0));
            // The offset 1 skips the leading 9.
            Assert.Equal(0x01020304u, ToolFunctions.BigEndianBytesToUint(new byte[] { 9, 1, 2, 3, 4 }, 1));
            Assert.Equal(new byte[] { 1, 2, 3, 4 }, ToolFunctions.BigEndianUintToByteArray(0x01020304u));
            // Fewer than four bytes after the offset give 0.
            Assert.Equal(0u, ToolFunctions.BigEndianBytesToUint(new byte[] { 1, 2 }, 0));

            Assert.Equal(0x1234, ToolFunctions.HighWord(0x12345678));
            Assert.Equal(0x5678, ToolFunctions.LowWord(0x12345678));
            Assert.Equal(0x12, ToolFunctions.HighByte(0x1234));
            Assert.Equal(0x34, ToolFunctions.LowByte(0x1234));
            Assert.Equal(0x1234, ToolFunctions.MakeWord(0x12, 0x34));
            // The first argument fills the upper 16 bits: 0x12 << 16 | 0x34 = 0x00120034.
            Assert.Equal(0x00120034L, ToolFunctions.MakeDWord(0x12, 0x34));
            Assert.Equal(1, ToolFunctions.GetBit(0x08, 3));
            // 0xB4 is 1011 0100; bits 2 to 4 inclusive read 101, which is 5.
            Assert.Equal(5, ToolFunctions.GetBitRange(0xB4, 2, 4));
            byte value = 0x0F;
            // 0x0F is 0000 1111; clearing bit 1 gives 0x0D, then setting bit 7 gives 0x8D.
            ToolFunctions.PutBit(ref value, 1, 0);
            ToolFunctions.PutBit(ref value, 7, 1);
            Assert.Equal(0x8D, value);
            // Bits 4 to 5 take the value cut to the two bits that fit: 0x07 becomes 11 (0x8D to
            // 0xBD), and 0x01 becomes 01 (0xBD to 0x9D).
            ToolFunctions.PutBitRange(ref value, 4, 5, 0x07);
            Assert.Equal(0xBD, value);
            ToolFunctions.PutBitRange(ref value, 4, 5, 0x01);
            Assert.Equal(0x9D, value);
        }

        [Fact]
        public void Strings_enum_items_and_parsing()
        {
            string text = " a | b|c ";
            // Each call returns the trimmed token before the separator and leaves the trimmed rest
            // in text; the last token empties it.
            Assert.Equal("a", ToolFunctions.NextString(ref text, "|"));
            Assert.Equal("b|c", text);
            Assert.Equal("b", ToolFunctions.NextString(ref text, "|"));
            Assert.Equal("c", ToolFunctions.NextString(ref text, "|"));
            Assert.Equal("", text);

            // The list holds number=label pairs; a number that is not listed gives an empty
            // string.
            Assert.Equal("next enum", ToolFunctions.GetEnhancedEnumItem(11, "0|11=next enum|18=another enum"));
            Assert.Equal("", ToolFunctions.GetEnhancedEnumItem(5, "0|11=next enum"));
            // Parsing ignores case; the second form returns the given default for an unknown name.
            Assert.Equal(DayOfWeek.Friday, ToolFunctions.ParseEnum<DayOfWeek>("friday"));
            Assert.Equal(DayOfWeek.Monday, ToolFunctions.ParseEnum("noday", DayOfWeek.Monday));
            // Two decimals, except that whole numbers have none.
            Assert.Equal("1.50", ToolFunctions.FloatToUltraString(1.5f));
            Assert.Equal("2", ToolFunctions.FloatToUltraString(2f));
            Assert.Equal("1.09", ToolFunctions.FloatToUltraString(1.09f));
            Assert.Equal("-0.25", ToolFunctions.FloatToUltraString(-0.25f));
            // Failure amplitudes are shown with one decimal, as 1.05 gives "1.0" and -0.25 gives
            // "-0.2".
            Assert.Equal("1.0", ToolFunctions.FloatToUltraFailureAmpString(1.05f));
            Assert.Equal("-0.2", ToolFunctions.FloatToUltraFailureAmpString(-0.25f));
        }

        [Fact]
        public void Registry_colours_xml_attributes_and_shell()
        {
            // A unique subkey under the current user keeps runs apart; it is deleted afterwards.
            string section = @"Software\SelberoTests\" + Guid.NewGuid().ToString("N");
            ToolFunctions.SetRegValue(Registry.CurrentUser, section, "Count", 7);
            Assert.Equal(7, ToolFunctions.GetRegValue(Registry.CurrentUser, section, "Count", 0));
            Assert.Equal("none", ToolFunctions.GetRegValue(Registry.CurrentUser, section, "Name", "none"));
            // A missing key returns the given default.
            Assert.Equal(-1, ToolFunctions.GetRegValue(Registry.CurrentUser, section + "x", "Count", -1));
            Registry.CurrentUser.DeleteSubKeyTree(section);

            // Each colour channel is multiplied by the factor and the fraction dropped: 255 × 0.5
            // = 127.5 gives 127, and alpha stays 255.
            Assert.Equal(Color.FromArgb(255, 100, 127, 50), ToolFunctions.DarkenColor(Color.FromArgb(255, 200, 255, 100), 0.5f));
            Assert.Equal(Color.FromArgb(255, 0, 0, 0), ToolFunctions.DarkenColor(Color.Black, 0.5f));

            XmlDocument doc = new XmlDocument();
            doc.LoadXml("<DEVICE Name='Pump'/>");
            Assert.Equal("Pump", ToolFunctions.GetXmlAttribute(doc.DocumentElement, "Name"));
            Assert.Equal("x", ToolFunctions.GetXmlAttribute(doc.DocumentElement, "Group", "x"));
            // A null element gives an empty string rather than an exception.
            Assert.Equal("", ToolFunctions.GetXmlAttribute(null, "Name"));

            // These are Unix paths: an existing program succeeds and a missing file gives false.
            Assert.True(ToolFunctions.RunShellExecute("/bin/true"));
            Assert.False(ToolFunctions.RunShellExecute("/nonexistent/file"));
        }

        [Fact]
        public void ValidateControlText_cleans_the_text_and_beeps()
        {
            using (TextBox box = new TextBox())
            {
                box.Text = "12a3";
                // The letter is removed and false is returned; once the text holds only allowed
                // characters, the same call returns true.
                Assert.False(ToolFunctions.ValidateControlText(box, "0123456789"));
                Assert.Equal("123", box.Text);
                Assert.True(ToolFunctions.ValidateControlText(box, "0123456789"));
            }
        }
    }
}
