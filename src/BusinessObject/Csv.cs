using System.Collections.Generic;
using System.IO;
using System.Text;

namespace SELBERO.DTM.BusinessObject
{
    /// <summary>
    /// Reads the records of a csv file, one line each; quoted fields may hold the separator, doubled quotes and line breaks.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public class Csv
    {
        private StreamReader m_Reader;
        private string m_Separator;

        /// <summary>
        /// Csv never closes the reader; it stays with the caller.
        /// </summary>
        public Csv(StreamReader reader, string separator)
        {
            m_Reader = reader;
            m_Separator = separator;
        }

        /// <summary>The fields of the next record, quotes removed; null at the end.</summary>
        public string[] Read()
        {
            string line = m_Reader.ReadLine();
            if (line == null)
            {
                return null;
            }
            List<string> fields = new List<string>();
            StringBuilder field = new StringBuilder();
            bool quoted = false;
            for (int i = 0; i <= line.Length; i++)
            {
                // This extra pass decides whether an open quote carries the record into the next
                // line, where the break is kept as '\n'.
                if (i == line.Length)
                {
                    // a quoted field goes on in the next line, so the record does too
                    string next = quoted ? m_Reader.ReadLine() : null;
                    if (next == null)
                    {
                        break;
                    }
                    field.Append('\n');
                    line = next;
                    // Restarting at -1 lets the loop's increment begin the continuation line at
                    // index 0.
                    i = -1;
                }
                else if (line[i] == '"')
                {
                    // Inside quotes a doubled quote stands for one literal quote, so "a""b" yields
                    // a"b.
                    if (quoted && i + 1 < line.Length && line[i + 1] == '"')
                    {
                        field.Append('"');
                        i++;
                    }
                    else
                    {
                        quoted = !quoted;
                    }
                }
                else if (!quoted && string.CompareOrdinal(line, i, m_Separator, 0, m_Separator.Length) == 0)
                {
                    fields.Add(field.ToString());
                    field.Length = 0;
                    // Skips the rest of a multi-character separator; the loop adds the last step.
                    i += m_Separator.Length - 1;
                }
                else
                {
                    field.Append(line[i]);
                }
            }
            // The last field is always added, so an empty line yields one empty field.
            fields.Add(field.ToString());
            return fields.ToArray();
        }
    }
}
