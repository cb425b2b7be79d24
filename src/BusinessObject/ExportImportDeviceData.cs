/*
 * Writes a business object's parameter values to a CSV, text or XML file and reads them back into
 * the object, checking that the file's device name matches the current device. The public dialog
 * overloads let the user pick a file and format with a Windows Forms dialog, then hand the file
 * name on to the worker overloads. Export copies the BO's parameter list, appends any extra names,
 * and writes header entries (device, time, optional raw variable name). It then writes one entry
 * per name that has a command, followed by the raw multi-line string variable split into one entry
 * per line. Import reads the header first to check the device and raw marker, then rewinds and
 * reads the whole file again, writing each matching value into the BO and joining raw lines into
 * one newline-separated string. Export and import use the same CSVSeparator value, and the last
 * export error stays readable through LastWriteException.
 */
using System;
using System.Collections;
using System.IO;
using System.Globalization;
using System.Windows.Forms;

using CWBaseDefinitions;
using CWGenericBase;

using SELBERO.DTM.General;

namespace SELBERO.DTM.BusinessObject
{
    /// <summary>
    /// Klasse kapselt die Import-/Exportfunktionen der Datenwürfel im Device
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public class ExportImportDeviceData : BaseClass
    {
        /// <summary>
        /// Resourcen Scope
        /// </summary>
        public const string CLNG_SCOPE = "frmExport";
        /// <summary>
        /// Resource Bezeichung für CSV Filter
        /// </summary>
        public const string CLNG_FILTERCSV = "FilterCsv";
        /// <summary>
        /// Resource Bezeichung für Text Filter
        /// </summary>
        public const string CLNG_FILTERTXT = "FilterTxt";
        /// <summary>
        /// Resource Bezeichung für XML Filter
        /// </summary>
        public const string CLNG_FILTERXML = "FilterXml";

        /// <summary>
        /// Präfix für Gerätename in einer gemeinsamen Datei (kann für Import bei zusätzlichen Werten benutzt werden)
        /// </summary>
        private const string CDEVICE = "#DEVICE#";

        /// <summary>
        /// Präfix für Zeitstempel in einer gemeinsamen Datei (kann beim Import ignoriert werden)
        /// </summary>
        private const string CTIME = "#TIME#";
        /// <summary>
        /// Präfix für Zeilen, die Rohdaten enthalten (müssen nicht importiert werden)
        /// </summary>
        private const string CRAW = "#RAW#";

        /// <summary>
        /// Referenz auf die BO, die importiert und exportiert werden soll
        /// </summary>
        private BaseBo m_Bo;
        /// <summary>
        /// Fehler beim letzten Export
        /// </summary>
        private Exception m_LastExportException;
        /// <summary>
        /// Trennzeichen in Excel-Datei
        /// </summary>
        private string m_CSVSeparator = ",";

        /// <summary>
        /// Konstruktor.
        /// </summary>
        /// <param name="tracer">Tracer </param>
        /// <param name="bo">BusinessObject</param>
        public ExportImportDeviceData(CWTracer tracer, BaseBo bo) : base(tracer)
        {
            // The BO is held by reference and released in Dispose. Every export and import path
            // reads its parameter list, device name, resources and values through it.
            m_Bo = bo;
        }

        /// <summary>
        /// Destruktor
        /// </summary>
        /// <param name="disposing">true destruktor implizit</param>
        /// <returns>Wurde aufgeräumt?</returns>
        protected override bool Dispose(bool disposing)
        {
            bool retVal = false;
            // Both branches end with retVal set to true, because the empty try body cannot throw.
            // The BO reference is therefore dropped whatever disposing is.
            if(disposing)
            {
                try
                {
                    retVal = true;
                }
                catch
                {
                }
            }
            else
            {
                retVal = true;
            }

            if(retVal)
            {
                // After this, every export or import method would dereference a null m_Bo, so the
                // object must not be used once disposed.
                m_Bo = null;
            }

            // Always true, as traced above.
            return retVal;
        }

        /// <summary>
        /// Exportiert den Datenwuerfel 
        /// </summary>
        /// <param name="rawvariablename">Variablennamen aus dem DV</param>
        /// <param name="addvars">Weitere zu exportierende Variablen</param>
        /// <returns>true: Export ok</returns>
        public bool ExportToFile(string rawvariablename = "", params string[] addvars)
        {
            bool isretval = false;
            using (SaveFileDialog sfd = new SaveFileDialog())
            {
                // The filter has three entries in the order CSV, Text, XML. Their 1-based
                // positions are the FilterIndex values mapped below. Labels come from the
                // "frmExport" resource scope, with the English texts as fallbacks.
                sfd.Filter = ToolFunctions.GetLabel(m_Bo.DTMModule.Resource, CLNG_SCOPE, CLNG_FILTERCSV, "CSV Files", "", false) + "(*.csv)|*.csv|" +
                                        ToolFunctions.GetLabel(m_Bo.DTMModule.Resource, CLNG_SCOPE, CLNG_FILTERTXT, "Text Files", "", false) + "(*.txt)|*.txt|" +
                                        ToolFunctions.GetLabel(m_Bo.DTMModule.Resource, CLNG_SCOPE, CLNG_FILTERXML, "XML Files", "", false) + "(*.xml)|*.xml";
                // Starts on the first filter (CSV), which matches the default extension "csv".
                sfd.FilterIndex = 1;
                sfd.DefaultExt = "csv";
                sfd.OverwritePrompt = true;
                sfd.ValidateNames = true;
                sfd.RestoreDirectory = true;

                // Cancelling the dialog returns false without creating a file and without touching
                // m_LastExportException.
                isretval = sfd.ShowDialog() == DialogResult.OK;
                if (isretval)
                {
                    // This initial value is always replaced by the switch below, so the worker
                    // overload never receives UseExtension from this path.
                    enumExportType et = enumExportType.UseExtension;
                    // The selected filter decides the format, not the typed extension. For
                    // example, "data.txt" saved with the first filter is still written as CSV.
                    // Index 2 maps to Txt, 3 maps to Xml, and anything else maps to Csv.
                    switch (sfd.FilterIndex)
                    {
                        case 2: et = enumExportType.Txt; break;
                        case 3: et = enumExportType.Xml; break;
                        //1
                        default: et = enumExportType.Csv; break;
                    }
                    // The dialog result is replaced by the worker's result, so true means a file
                    // was written.
                    isretval = ExportToFile(sfd.FileName, et, rawvariablename, addvars);
                }
            }
            return isretval;
        }

        /// <summary>
        /// Exportiert den Datenwuerfel in eine Datei (CSV, Text oder XML)
        /// </summary>
        /// <param name="filename">Name der Datei fuer den Export</param>
        /// <param name="exporttype">Art der Export Datei</param>
        /// <param name="rawvariablename">Variablennamen aus dem DV</param>
        /// <param name="addvars">Weitere zu exportierende Variablen</param>
        /// <returns>true: Export ok</returns>
        public bool ExportToFile(string filename, enumExportType exporttype, string rawvariablename = "", params string[] addvars)
        {
            bool isretval = false;

            // The outer try only catches failures outside the file block, for example a null
            // filename in the extension check below. These are traced and return false, and
            // m_LastExportException stays null for them.
            try
            {
                Tracer.TraceIn();

                // Cleared first so LastWriteException only reports an error from this call.
                m_LastExportException = null;
                // The extension is compared in lower case, so "Data.XML" selects Xml. ".txt"
                // selects Txt, and any other extension, including ".csv" or none, falls back to
                // Csv.
                if (exporttype == enumExportType.UseExtension)
                {
                    switch (Path.GetExtension(filename.ToLower()))
                    {
                        case ".txt":
                            exporttype = enumExportType.Txt;
                            break;

                        case ".xml":
                            exporttype = enumExportType.Xml;
                            break;

                        default:
                            exporttype = enumExportType.Csv;
                            break;
                    }
                }

                // Datei öffnen
                try
                {
                    // FileMode.Create replaces an existing file's content. A failure to open
                    // (missing folder, denied access) is caught below and stored as the last
                    // export error.
                    using (Stream fs = new FileStream(filename, FileMode.Create, FileAccess.Write))
                    {
                        // The writer is used only by the CSV and text branches. The XML branch
                        // writes straight to fs through its own XmlWriter.
                        StreamWriter sw = new StreamWriter(fs);
                        ArrayList al = null;
                        CWGenericDataType vm = null;
                        int i = 0;
                        int varid = 0;

                        // Parameterliste aus BO kopieren 
                        al = new ArrayList(m_Bo.ParameterList);
                        // Zusätzliche Variablen dazwischenmischen, falls sie nicht bereits enthalten sind.
                        if (addvars != null)
                        {
                            // Extra names go after the BO's parameters in the given order. A name
                            // already present is skipped, which is checked by string equality.
                            foreach (string s in addvars)
                            {
                                if (!al.Contains(s))
                                {
                                    al.Add(s);
                                }
                            }
                        }
                        switch (exporttype)
                        {
                            // Each CSV line holds two quoted fields joined by m_CSVSeparator. With
                            // "," and device name "ABC" the first line is "#DEVICE#","ABC".
                            case enumExportType.Csv:
                                // List öffnen und neu formatieren
                                sw.WriteLine("\"" + CDEVICE + "\"" + m_CSVSeparator + "\"" + m_Bo.DTMModule.DtmDeviceName + "\"");
                                // In this custom format the '/' is replaced by the current
                                // culture's date separator, so the text can differ between
                                // cultures. The importer skips this entry anyway.
                                sw.WriteLine("\"" + CTIME + "\"" + m_CSVSeparator + "\"" + DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss") + "\"");
                                // The raw header is only written when a raw variable is named. The
                                // importer compares it with rawvalidatevar within the first three
                                // rows.
                                if (rawvariablename != "")
                                {
                                    sw.WriteLine("\"" + CRAW + "\"" + m_CSVSeparator + "\"" + rawvariablename + "\"");
                                }
                                // Names whose parameter has no command (GetCmd returns null)
                                // produce no line, so the file can hold fewer entries than the
                                // list.
                                for (i = 0; i < al.Count; i++)
                                {
                                    varid = m_Bo.GetIdByName(CWBaseDefinitions.DATASET.PARAMETER, (string)al[i]);
                                    if (m_Bo.GetCmd(varid) != null)
                                    {
                                        string svalue = "";
                                        vm = m_Bo.GetObject(CWBaseDefinitions.DATASET.PARAMETER, varid);
                                        // Statt Standard Gruppentrennzeichen das Standard Dezimalzeichen verwenden.
                                        // ANDI-7309
                                        if (vm.DataType == CWBaseDefinitions.DATATYPES.FLOAT)
                                        {
                                            // Floats are written with the invariant culture, so
                                            // 3.5 becomes "3.5" regardless of the UI culture. The
                                            // importer parses them with the same culture.
                                            svalue = vm.Float.ToString(CultureInfo.InvariantCulture);
                                        }
                                        else
                                        {
                                            svalue = vm.String;
                                        }
                                        // Quotes inside the value are doubled, so a"b is written
                                        // as "a""b". The name field is written as is.
                                        sw.WriteLine("\"" + (string)al[i] + "\"" + m_CSVSeparator + "\"" + svalue.Replace("\"", "\"\"") + "\"");
                                    }
                                }
                                // The raw variable is written after the regular parameters, and
                                // only if it exists and holds a STRING.
                                if (rawvariablename != "")
                                {
                                    varid = m_Bo.GetIdByName(CWBaseDefinitions.DATASET.PARAMETER, rawvariablename);
                                    if (m_Bo.GetCmd(varid) != null)
                                    {
                                        vm = m_Bo.GetObject(CWBaseDefinitions.DATASET.PARAMETER, varid);
                                        if (vm.DataType == CWBaseDefinitions.DATATYPES.STRING)
                                        {
                                            // Splitting on '\n' gives one line per raw segment,
                                            // and empty segments are dropped. For example,
                                            // "x\ny\n" produces two lines keyed with the raw
                                            // variable name. A '\r' before each '\n' stays in the
                                            // segment.
                                            string[] s = vm.String.Split('\n');
                                            foreach (string rv in s)
                                            {
                                                if (rv != "")
                                                {
                                                    sw.WriteLine("\"" + rawvariablename + "\"" + m_CSVSeparator + "\"" + rv.Replace("\"", "\"\"") + "\"");
                                                }
                                            }
                                        }
                                    }
                                }
                                break;
                            case enumExportType.Txt:
                                // The text format uses name=value lines without quoting or
                                // escaping. The importer splits each line at "=" into key and
                                // value.
                                sw.WriteLine(CDEVICE + "=" + m_Bo.DTMModule.DtmDeviceName);
                                sw.WriteLine(CTIME + "=" + DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss"));
                                if (rawvariablename != "")
                                {
                                    sw.WriteLine(CRAW + "=" + rawvariablename);
                                }
                                for (i = 0; i < al.Count; i++)
                                {
                                    varid = m_Bo.GetIdByName(CWBaseDefinitions.DATASET.PARAMETER, (string)al[i]);
                                    if (m_Bo.GetCmd(varid) != null)
                                    {
                                        string svalue = "";
                                        vm = m_Bo.GetObject(CWBaseDefinitions.DATASET.PARAMETER, varid);
                                        // Statt Standard Gruppentrennzeichen das Standard Dezimalzeichen verwenden.
                                        // ANDI-7309
                                        if (vm.DataType == CWBaseDefinitions.DATATYPES.FLOAT)
                                        {
                                            svalue = vm.Float.ToString(CultureInfo.InvariantCulture);
                                        }
                                        else
                                        {
                                            svalue = vm.String;
                                        }
                                        // The value is written unescaped, so a value containing a
                                        // newline spans several lines in the file.
                                        sw.WriteLine((string)al[i] + "=" + svalue);
                                    }
                                }
                                if (rawvariablename != "")
                                {
                                    varid = m_Bo.GetIdByName(CWBaseDefinitions.DATASET.PARAMETER, rawvariablename);
                                    if (m_Bo.GetCmd(varid) != null)
                                    {
                                        vm = m_Bo.GetObject(CWBaseDefinitions.DATASET.PARAMETER, varid);
                                        if (vm.DataType == CWBaseDefinitions.DATATYPES.STRING)
                                        {
                                            string[] s = vm.String.Split('\n');
                                            foreach (string rv in s)
                                            {
                                                if (rv != "")
                                                {
                                                    // Each non-empty raw segment becomes its own
                                                    // name=segment line, which the importer joins back
                                                    // with '\n'.
                                                    sw.WriteLine(rawvariablename + "=" + rv);
                                                }
                                            }
                                        }
                                    }
                                }
                                break;

                            case enumExportType.Xml:
                                // Indent only affects layout. The settings' default encoding,
                                // UTF-8, is used for the XML output.
                                System.Xml.XmlWriterSettings settings = new System.Xml.XmlWriterSettings();
                                settings.Indent = true;
                                // The XmlWriter writes directly to fs and not through sw.
                                // Disposing it at the end of the block leaves fs open, because
                                // CloseOutput is false by default, so the close calls below still
                                // work.
                                using (System.Xml.XmlWriter xw = System.Xml.XmlWriter.Create(fs, settings))
                                {
                                    xw.WriteStartDocument();
                                    // The root element carries the device name, the time and the
                                    // optional raw name as attributes. The importer validates the
                                    // device and raw attributes.
                                    xw.WriteStartElement("DtmData");
                                    xw.WriteAttributeString("device", m_Bo.DTMModule.DtmDeviceName);
                                    xw.WriteAttributeString("date", DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss"));
                                    if (rawvariablename != "")
                                    {
                                        xw.WriteAttributeString("raw", rawvariablename);
                                    }
                                    for (i = 0; i < al.Count; i++)
                                    {
                                        varid = m_Bo.GetIdByName(CWBaseDefinitions.DATASET.PARAMETER, (string)al[i]);
                                        if (m_Bo.GetCmd(varid) != null)
                                        {
                                            string svalue = "";
                                            vm = m_Bo.GetObject(CWBaseDefinitions.DATASET.PARAMETER, varid);
                                            xw.WriteStartElement("Item");
                                            // The name attribute comes from the parameter object
                                            // rather than the list entry. The importer matches
                                            // this attribute against its own name list.
                                            xw.WriteAttributeString("name", vm.Name);
                                            xw.WriteAttributeString("label", m_Bo.DTMModule.Resource.GetResourceLabel(vm.Name));
                                            // The unit attribute is written only when the
                                            // parameter has a unit. The importer does not read it.
                                            if (!string.IsNullOrEmpty(vm.Unit))
                                            {
                                                xw.WriteAttributeString("unit", vm.Unit);
                                            }

                                            // Statt Standard Gruppentrennzeichen das Standard Dezimalzeichen verwenden.
                                            // ANDI-7309
                                            if (vm.DataType == CWBaseDefinitions.DATATYPES.FLOAT)
                                            {
                                                svalue = vm.Float.ToString(CultureInfo.InvariantCulture);
                                            }
                                            else
                                            {
                                                svalue = vm.String;
                                            }
                                            // WriteString escapes XML special characters, so any
                                            // text value can be stored as element content.
                                            xw.WriteString(svalue);
                                            xw.WriteEndElement();
                                        }
                                    }
                                    if (rawvariablename != "")
                                    {
                                        varid = m_Bo.GetIdByName(CWBaseDefinitions.DATASET.PARAMETER, rawvariablename);
                                        if (m_Bo.GetCmd(varid) != null)
                                        {
                                            vm = m_Bo.GetObject(CWBaseDefinitions.DATASET.PARAMETER, varid);
                                            if (vm.DataType == CWBaseDefinitions.DATATYPES.STRING)
                                            {
                                                string[] s = vm.String.Split('\n');
                                                // The label is looked up once and shared by every
                                                // raw segment item. Raw items carry no unit.
                                                string lbl = m_Bo.DTMModule.Resource.GetResourceLabel(vm.Name);
                                                foreach (string rv in s)
                                                {
                                                    if (rv != "")
                                                    {
                                                        xw.WriteStartElement("Item");
                                                        xw.WriteAttributeString("name", rawvariablename);
                                                        xw.WriteAttributeString("label", lbl);
                                                        xw.WriteString(rv);
                                                        xw.WriteEndElement();
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    xw.WriteEndElement();
                                    xw.WriteEndDocument();
                                }
                                break;
                        }
                        // Closing the StreamWriter flushes its buffered text into the file and
                        // closes fs as well. The following fs.Close and the using block are then
                        // harmless repeats.
                        sw.Close();
                        fs.Close();
                    }
                    // Reached only when the whole file block ran without an exception.
                    isretval = true;
                }
                catch (Exception e)
                {
                    // The error is kept for LastWriteException and is not shown to the user here.
                    m_LastExportException = e;
                    isretval = false;
                }

                Tracer.TraceOut();
            }
            catch (Exception e)
            {
                Tracer.Exception(TRACE_MODULE.UI, e);
            }
            return isretval;
        }

        /// <summary>
        /// Importiert den Datenwuerfel aus einer Datei (CSV, Text oder XML)
        /// </summary>
        /// <param name="rawvariablename">Variablennamen aus dem DV</param>
        /// <param name="rawvalidatevar">Validate var, wird geladen, wenn muster gleich sind.</param>
        /// <param name="msgrawvariablemissing">Meldung, wenn Variable nicht in Datei rawvariablename vorhanden ist.</param>
        /// <param name="addvars">Weitere zu importierende Variablen</param>
        /// <returns>true: Import ok</returns>
        public bool ImportFromFile(string rawvariablename = "", string rawvalidatevar = "", string msgrawvariablemissing = "", params string[] addvars)
        {
            bool isretval = false;

            using (OpenFileDialog ofd = new OpenFileDialog())
            {
                // Same filter order as the export dialog, so the FilterIndex passed on means 1
                // CSV, 2 text, 3 XML.
                ofd.Filter = ToolFunctions.GetLabel(m_Bo.DTMModule.Resource, CLNG_SCOPE, CLNG_FILTERCSV, "CSV Files", "", false) + "(*.csv)|*.csv|" +
                                        ToolFunctions.GetLabel(m_Bo.DTMModule.Resource, CLNG_SCOPE, CLNG_FILTERTXT, "Text Files", "", false) + "(*.txt)|*.txt|" +
                                        ToolFunctions.GetLabel(m_Bo.DTMModule.Resource, CLNG_SCOPE, CLNG_FILTERXML, "XML Files", "", false) + "(*.xml)|*.xml";
                ofd.FilterIndex = 1;
                ofd.DefaultExt = "csv";
                ofd.ValidateNames = true;
                ofd.RestoreDirectory = true;

                // Cancelling returns false and nothing in the BO changes.
                isretval = ofd.ShowDialog() == DialogResult.OK;
                if(isretval)
                {
                    // The selected filter decides how the file is parsed. The extension of the
                    // chosen file is not examined.
                    isretval = ImportFromFile(ofd.FileName, ofd.FilterIndex, rawvariablename, rawvalidatevar, msgrawvariablemissing, addvars);
                }
            }
            return isretval;
        }

        /// <summary>
        /// Importiert den Datenwuerfel im Textformat aus einer Datei siehe <see cref="ImportFromFile(string,string,string,string[])"/>
        /// </summary>
        /// <param name="filename">Darzustellende Datei </param>
        /// <param name="rawvariablename">Variablennamen aus dem DV</param>
        /// <param name="rawvalidatevar">Validate var, wird geladen, wenn muster gleich sind.</param>
        /// <param name="msgrawvariablemissing">Meldung, wenn Variable nicht in Datei rawvariablename vorhanden ist.</param>
        /// <param name="addvars">Weitere zu importierende Variablen</param>
        /// <returns>true: Import ok</returns>
        internal bool ImportFromFile(string filename, string rawvariablename = "", string rawvalidatevar = "", string msgrawvariablemissing = "", params string[] addvars)
        {
            // Index 0 selects the text parser without the header check: the device name is not
            // compared and no raw prompt appears. FillBoValue then receives true as its second
            // argument, whereas the other paths pass false.
            return ImportFromFile(filename, 0, rawvariablename, rawvalidatevar, msgrawvariablemissing, addvars);
        }

        /// <summary>
        /// Importiert den Datenwuerfel aus einer Datei (CSV, Text oder XML)
        /// </summary>
        /// <param name="filename">Darzustellende Datei </param>
        /// <param name="filterindex">Dateityp</param>
        /// <param name="rawvariablename">Variablennamen aus dem DV</param>
        /// <param name="rawvalidatevar">Validate var, wird geladen, wenn muster gleich sind.</param>
        /// <param name="msgrawvariablemissing">Meldung, wenn Variable nicht in Datei rawvariablename vorhanden ist.</param>
        /// <param name="addvars">Weitere zu importierende Variablen</param>
        /// <returns>true: Import ok</returns>
        private bool ImportFromFile(string filename, int filterindex, string rawvariablename = "", string rawvalidatevar = "", string msgrawvariablemissing = "", params string[] addvars)
        {
            // Stays false for a missing file, a rejected header, an unknown filterindex or any
            // exception.
            bool ret = false;
            try
            {
                Tracer.TraceIn();

                try
                {
                    // A file that does not exist returns false without any message.
                    if (System.IO.File.Exists(filename))
                    {
                        string l;
                        string cmd;
                        string line;

                        ArrayList al = null;
                        CWGenericDataType vm = null;
                        string actimportvar = "";

                        bool actionok = false;
                        // Collects every line keyed with the raw or validate variable name, each
                        // followed by '\n'. The result is written into the raw variable at the
                        // end.
                        System.Text.StringBuilder sbrawvars = new System.Text.StringBuilder();

                        //
                        // Datei einlesen
                        //
                        ret = false;
                        // Parameterliste aus BO kopieren 
                        al = new ArrayList(m_Bo.ParameterList);
                        // Zusätzliche Variablen dazwischenmischen, falls sie nicht bereits enthalten sind.
                        if (addvars != null)
                        {
                            foreach (string s in addvars)
                            {
                                if (!al.Contains(s))
                                {
                                    al.Add(s);
                                }
                            }
                        }
                        // The reader's stream must allow seeking, because both the CSV and the
                        // validated text paths rewind it after checking the header.
                        using (StreamReader sr = new StreamReader(filename))
                        {
                            // Valid values are 0 and 2 (text), 1 (CSV) and 3 (XML). Any other
                            // value matches no case, so actionok stays false and the import
                            // returns false without a message.
                            switch (filterindex)
                            {
                                //csv
                                case 1:
                                    // The parser reads fields using the same separator the
                                    // exporter writes. A null result from Read is treated as the
                                    // end of the data.
                                    Csv csv = new Csv(sr, this.m_CSVSeparator);
                                    int irow = 0;
                                    string dtmdRaw = "";
                                    string dtmdSn = "";
                                    string[] ls;

                                    // The first pass reads at most three rows, which covers the
                                    // exporter's device, time and optional raw headers. A header
                                    // placed after the third row is not seen. Rows with fewer than
                                    // two fields still count towards the three.
                                    do
                                    {
                                        // Aktuelle Zeile einlesen.
                                        ls = csv.Read();
                                        if (ls == null)
                                        {
                                            break;
                                        }
                                        irow++;

                                        // Daten auswerten.
                                        if (ls.Length >= 2)
                                        {
                                            // Only the device and raw headers are taken here. The
                                            // time header and any parameter rows among the first
                                            // three are ignored in this pass.
                                            switch (ls[0])
                                            {
                                                //nur 3 Zeilen auswerten
                                                case CDEVICE:
                                                    dtmdSn = ls[1];
                                                    break;
                                                case CRAW:
                                                    dtmdRaw = ls[1];
                                                    break;
                                                default:
                                                    break;
                                            }
                                        }
                                        //Max. 3 Zeilen auswerten
                                    } while (irow < 3);

                                    //hier den Abgleich machen von Knoten und Namen
                                    if (dtmdSn == "")
                                    {
                                        // The checks run in order: a missing device name or a
                                        // different device name is reported and aborts the import.
                                        // Otherwise, if a raw variable and a message are both
                                        // given and the raw header differs from rawvalidatevar,
                                        // the user is asked. For example, a file exported with raw
                                        // name "R" passes without a prompt when rawvalidatevar is
                                        // "R".
                                        actionok = false;
                                        m_Bo.ErrorMessage("MsgDataFileLoadError", filename + "|Devicename not found");
                                    }
                                    //auch wenn wir uns nachher nichtmehr vertragen
                                    else if (dtmdSn != m_Bo.DTMModule.DtmDeviceName)
                                    {
                                        actionok = false;
                                        m_Bo.ErrorMessage("MsgDataFileLoadError", filename + "|Devicename " + dtmdSn + " invalid");
                                    }
                                    else if (rawvariablename != "" && msgrawvariablemissing != "" && dtmdRaw != rawvalidatevar)
                                    {
                                        // The box defaults to No. Answering Yes imports despite
                                        // the raw mismatch, and No ends the import with false
                                        // without a further message.
                                        actionok = m_Bo.DTMModule.Dialog.FdtMessageBox(msgrawvariablemissing, MSGBOXTYPE.Error, MSGBOXBTNGROUP.YesNo, MSGBOXBTN.No) == MSGBOXBTN.Yes;
                                    }
                                    else
                                    {
                                        actionok = true;
                                    }

                                    //jetzt alles noch einmal einlesen
                                    if (actionok)
                                    {
                                        // Setting the position alone is not enough:
                                        // DiscardBufferedData drops the characters the reader
                                        // buffered during the first pass. A fresh parser is then
                                        // built on the rewound reader.
                                        sr.BaseStream.Position = 0;
                                        sr.DiscardBufferedData();
                                        csv = new Csv(sr, this.m_CSVSeparator);
                                        // The second pass visits every row. Header rows are
                                        // skipped by their key, and rows with fewer than two
                                        // fields are ignored.
                                        while ((ls = csv.Read()) != null)
                                        {
                                            if (ls.Length >= 2)
                                            {
                                                switch (ls[0])
                                                {
                                                    case CTIME:
                                                        break;
                                                    case CDEVICE:
                                                        break;
                                                    case CRAW:
                                                        break;
                                                    default:
                                                        // Raw rows are not matched against the parameter
                                                        // list. Rows "a" and "b" under the raw name become
                                                        // "a\nb\n". Rows under the validate name are
                                                        // appended into the same buffer.
                                                        if (rawvariablename == ls[0] || rawvalidatevar == ls[0])
                                                        {
                                                            // Aufsummieren der Rohdaten
                                                            sbrawvars.Append(ls[1]);
                                                            sbrawvars.Append('\n');
                                                        }
                                                        else
                                                        {
                                                            // Parameterliste abarbeiten.
                                                            for (int i = 0; i < al.Count; i++)
                                                            {
                                                                actimportvar = (string)al[i];
                                                                if (actimportvar == ls[0])
                                                                {
                                                                    // Variable laden
                                                                    vm = m_Bo.GetObject(DATASET.PARAMETER, m_Bo.GetIdByName(DATASET.PARAMETER, actimportvar));
                                                                    // in vm.DataValue einfügen.
                                                                    object oval = ls[1];
                                                                    if (vm.DataType == CWBaseDefinitions.DATATYPES.FLOAT)
                                                                    {
                                                                        try
                                                                        {
                                                                            // The invariant culture matches the exporter's float
                                                                            // format, so "3.5" becomes 3.5. Text that does not
                                                                            // parse, such as "abc", leaves oval null.
                                                                            oval = Convert.ToSingle(ls[1], CultureInfo.InvariantCulture);
                                                                        }
                                                                        catch
                                                                        {
                                                                            oval = null;
                                                                        }
                                                                    }
                                                                    if (oval == null)
                                                                    {
                                                                        // An unparsable float skips this row without an
                                                                        // error. The parameter keeps its previous value.
                                                                        break;
                                                                    }

                                                                    m_Bo.FillBoValue(vm, false, oval);
                                                                    break;
                                                                }
                                                            }
                                                        }
                                                        break;
                                                }
                                            }
                                        }
                                        // Written even when no raw rows were found, in which case
                                        // the raw variable receives an empty string.
                                        if (rawvariablename != "")
                                        {
                                            // ggfs. Rohdatenstring in der CWGenericDataType ablegen 
                                            m_Bo.FillBoValue(m_Bo.GetObject(DATASET.PARAMETER, m_Bo.GetIdByName(DATASET.PARAMETER, rawvariablename)), false, sbrawvars.ToString());
                                        }
                                    }

                                    break;

                                //txt
                                case 0:
                                // Index 0 comes from the internal overload and skips the header
                                // check. Index 2 comes from the dialog and validates like the CSV
                                // path.
                                case 2:
                                    if (filterindex == 0)
                                    {
                                        actionok = true;
                                    }
                                    else
                                    {
                                        int i = 0;
                                        dtmdRaw = "";
                                        dtmdSn = "";

                                        actionok = false;
                                        //die ersten drei Datenzeilen einlesen
                                        while ((l = sr.ReadLine()) != null && i < 3)
                                        {
                                            line = l;
                                            i++;
                                            // The key before "=" goes to cmd, and the rest of the
                                            // line stays in line as the value.
                                            cmd = ToolFunctions.NextString(ref line, "=");
                                            switch (cmd)
                                            {
                                                //nur die ersten drei Zeilen auswerten
                                                case CDEVICE:
                                                    dtmdSn = line;
                                                    break;
                                                case CRAW:
                                                    dtmdRaw = line;
                                                    break;
                                                default:
                                                    break;
                                            }
                                            //max. 3 Zeilen auswerten
                                        }

                                        //hier den Abgleich machen von Knoten und Namen
                                        if (dtmdSn == "")
                                        {
                                            // Same check order as the CSV path: missing device,
                                            // then different device, then the raw header compared
                                            // with rawvalidatevar with a Yes/No prompt.
                                            actionok = false;
                                            m_Bo.ErrorMessage("MsgDataFileLoadError", filename + "|Devicename not found");
                                        }
                                        //auch wenn wir uns nachher nichtmehr vertragen
                                        else if (dtmdSn != m_Bo.DTMModule.DtmDeviceName)
                                        {
                                            actionok = false;
                                            m_Bo.ErrorMessage("MsgDataFileLoadError", filename + "|Devicename " + dtmdSn + " invalid");
                                        }
                                        else if (rawvariablename != "" && msgrawvariablemissing != "" && dtmdRaw != rawvalidatevar)
                                        {
                                            actionok = m_Bo.DTMModule.Dialog.FdtMessageBox(msgrawvariablemissing, MSGBOXTYPE.Error, MSGBOXBTNGROUP.YesNo, MSGBOXBTN.No) == MSGBOXBTN.Yes;
                                        }
                                        else
                                        {
                                            actionok = true;
                                        }
                                    }
                                    //jetzt alles noch einmal einlesen
                                    if (actionok)
                                    {
                                        // The rewind and buffer discard are needed for both index
                                        // 0 and 2. For index 0 nothing has been read yet, so this
                                        // is a no-op.
                                        sr.BaseStream.Position = 0;
                                        sr.DiscardBufferedData();
                                        while ((l = sr.ReadLine()) != null)
                                        {
                                            line = l;
                                            cmd = ToolFunctions.NextString(ref line, "=");
                                            // The nested checks skip the time, device and raw
                                            // header lines, so only parameter and raw lines reach
                                            // the buffer or the BO.
                                            if (cmd != CTIME)
                                            {
                                                if (cmd != CDEVICE)
                                                {
                                                    if (cmd != CRAW)
                                                    {
                                                        // die eingelesene Zeile im Parameter ablegen
                                                        if (rawvariablename == cmd || rawvalidatevar == cmd)
                                                        {
                                                            // Aufsummieren der Rohdaten
                                                            sbrawvars.Append(line);
                                                            sbrawvars.Append('\n');
                                                        }
                                                        else
                                                        {
                                                            // Parameterliste abarbeiten.
                                                            for (int i = 0; i < al.Count; i++)
                                                            {
                                                                actimportvar = (string)al[i];
                                                                if (actimportvar == cmd)
                                                                {
                                                                    // Variable laden
                                                                    vm = m_Bo.GetObject(DATASET.PARAMETER, m_Bo.GetIdByName(DATASET.PARAMETER, actimportvar));
                                                                    // in vm.DataValue einfügen.
                                                                    object oval = line;
                                                                    if (vm.DataType == CWBaseDefinitions.DATATYPES.FLOAT)
                                                                    {
                                                                        try
                                                                        {
                                                                            // Same invariant parse as the CSV path. A failure
                                                                            // skips the line and keeps the old value.
                                                                            oval = Convert.ToSingle(line, CultureInfo.InvariantCulture);
                                                                        }
                                                                        catch
                                                                        {
                                                                            oval = null;
                                                                        }
                                                                    }
                                                                    if (oval == null)
                                                                    {
                                                                        break;
                                                                    }
                                                                    // The second argument is true only for the internal
                                                                    // index-0 call, and false for the dialog-driven text
                                                                    // import.
                                                                    m_Bo.FillBoValue(vm, (filterindex == 0), oval);
                                                                    break;
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                        if (rawvariablename != "")
                                        {
                                            // ggfs. Rohdatenstring in der CWGenericDataType ablegen 
                                            m_Bo.FillBoValue(m_Bo.GetObject(DATASET.PARAMETER, m_Bo.GetIdByName(DATASET.PARAMETER, rawvariablename)), (filterindex == 0), sbrawvars.ToString());
                                        }
                                    }
                                    break;

                                case 3:
                                    System.Xml.XmlDocument xml = new System.Xml.XmlDocument();
                                    // With no resolver, external resources referenced by the
                                    // document, such as DTDs, are not fetched during Load.
                                    xml.XmlResolver = null;
                                    string rawType = "";
                                    string devSn = "";

                                    // Malformed XML throws here and is reported by the catch below
                                    // as a load error.
                                    xml.Load(sr);
                                    // "//DtmData" finds the first DtmData element anywhere in the
                                    // document, not only at the root.
                                    System.Xml.XmlElement xe = xml.SelectSingleNode("//DtmData") as System.Xml.XmlElement;
                                    if (xe != null)
                                    {
                                        if (xe.HasAttribute("device"))
                                        {
                                            devSn = xe.GetAttribute("device");
                                        }
                                        if (xe.HasAttribute("raw"))
                                        {
                                            rawType = xe.GetAttribute("raw");
                                        }
                                        // Same check order as the other formats, using the device
                                        // and raw attributes. A missing attribute counts as an
                                        // empty string.
                                        if (devSn == "")
                                        {
                                            actionok = false;
                                            m_Bo.ErrorMessage("MsgDataFileLoadError", filename + "|Devicename not found");
                                        }
                                        //auch wenn wir uns nachher nichtmehr vertragen
                                        else if (devSn != m_Bo.DTMModule.DtmDeviceName)
                                        {
                                            actionok = false;
                                            m_Bo.ErrorMessage("MsgDataFileLoadError", filename + "|Devicename " + devSn + " invalid");
                                        }
                                        else if (rawvariablename != "" && msgrawvariablemissing != "" && rawType != rawvalidatevar)
                                        {
                                            actionok = m_Bo.DTMModule.Dialog.FdtMessageBox(msgrawvariablemissing, MSGBOXTYPE.Error, MSGBOXBTNGROUP.YesNo, MSGBOXBTN.No) == MSGBOXBTN.Yes;
                                        }
                                        else
                                        {
                                            actionok = true;
                                        }
                                    }
                                    else
                                    {
                                        actionok = false;
                                        // Without a DtmData element nothing is imported and the
                                        // result is false.
                                        m_Bo.ErrorMessage("MsgDataFileLoadError", filename + "|Rootelement DtmData not found");
                                    }

                                    if (actionok)
                                    {
                                        // Items under any DtmData element are taken in document
                                        // order. Items without a name attribute are ignored, as
                                        // are the label and unit attributes.
                                        System.Xml.XmlNodeList xnl = xml.SelectNodes("//DtmData/Item");
                                        if (xnl != null)
                                        {
                                            foreach (System.Xml.XmlElement xa in xnl)
                                            {
                                                if (xa.HasAttribute("name"))
                                                {
                                                    cmd = xa.GetAttribute("name");
                                                    if (rawvariablename == cmd || rawvalidatevar == cmd)
                                                    {
                                                        // Aufsummieren der Rohdaten
                                                        sbrawvars.Append(xa.InnerText);
                                                        sbrawvars.Append('\n');
                                                    }
                                                    else
                                                    {
                                                        // Parameterliste abarbeiten.
                                                        for (int i = 0; i < al.Count; i++)
                                                        {
                                                            actimportvar = (string)al[i];
                                                            if (actimportvar == cmd)
                                                            {
                                                                // Variable laden
                                                                vm = m_Bo.GetObject(DATASET.PARAMETER, m_Bo.GetIdByName(DATASET.PARAMETER, actimportvar));
                                                                // in vm.DataValue einfügen.
                                                                object oval = xa.InnerText;
                                                                if (vm.DataType == CWBaseDefinitions.DATATYPES.FLOAT)
                                                                {
                                                                    try
                                                                    {
                                                                        // Same invariant float parse as the other formats. A
                                                                        // failure skips this item.
                                                                        oval = Convert.ToSingle(xa.InnerText, CultureInfo.InvariantCulture);
                                                                    }
                                                                    catch
                                                                    {
                                                                        oval = null;
                                                                    }
                                                                }
                                                                if (oval == null)
                                                                {
                                                                    break;
                                                                }
                                                                m_Bo.FillBoValue(vm, false, oval);
                                                                break;
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                        if (rawvariablename != "")
                                        {
                                            // ggfs. Rohdatenstring in der CWGenericDataType ablegen 
                                            m_Bo.FillBoValue(m_Bo.GetObject(DATASET.PARAMETER, m_Bo.GetIdByName(DATASET.PARAMETER, rawvariablename)), false, sbrawvars.ToString());
                                        }
                                    }
                                    break;
                            }
                        }
                        // True means the header was accepted or the user agreed, and the file was
                        // processed. A skipped or unparsable value does not make it false.
                        ret = actionok;
                    }
                }
                catch(Exception e)
                {
                    // File, parser and BO errors are shown as "filename|message" under the same
                    // message key as the validation errors, and the result stays false.
                    m_Bo.ErrorMessage("MsgDataFileLoadError", filename + "|" + e.Message);
                }
                Tracer.TraceOut();
            }
            catch(Exception e)
            {
                // Only failures outside the inner block, such as tracing, end up here. They are
                // traced without a message to the user.
                Tracer.Exception(TRACE_MODULE.UI, e);
            }
            return ret;
        }

        /// <summary>
        /// Importiert einen Topologiestring in den übergebenen Puffer
        /// </summary>
        /// <param name="filename">Zu ladende Datei</param>
        /// <param name="defvaluelist">Puffer in den geladen wird</param>
        /// <returns>true: Import ok</returns>
        internal bool ImportFromFile(string filename, Hashtable defvaluelist)
        {
            // Reads a text-format file into the given table instead of the BO. It has no device
            // check and no raw handling, and only names from the BO's own parameter list are taken
            // (no extra names).
            bool ret = false;
            try
            {
                Tracer.TraceIn();

                // A missing file returns false without a message, and the table stays unchanged.
                if (System.IO.File.Exists(filename))
                {
                    string l, cmd, line;

                    ArrayList al = null;
                    string actimportvar = "";

                    //
                    // Datei einlesen
                    //
                    ret = false;
                    // Parameterliste aus BO kopieren 
                    al = new ArrayList(m_Bo.ParameterList);
                    // The file is read once from start to end, and each line is split into key and
                    // value at "=".
                    using(StreamReader sr = new StreamReader(filename))
                    {
                        while((l = sr.ReadLine()) != null)
                        {
                            line = l;
                            cmd = ToolFunctions.NextString(ref line, "=");
                            // Time and device lines are skipped. A raw header line is kept only if
                            // its key is also a parameter name.
                            if(cmd != CTIME && cmd != CDEVICE)
                            {
                                // die eingelesene Zeile puffern
                                // Parameterliste abarbeiten.
                                for(int i = 0; i < al.Count; i++)
                                {
                                    actimportvar = (string)al[i];
                                    if(actimportvar == cmd)
                                    {
                                        // Hashtable.Add throws on an existing key, so the old
                                        // entry is removed first. A name that occurs twice in the
                                        // file keeps its last value. The table must not be null
                                        // once a line matches, or the exception is traced and
                                        // false is returned.
                                        if(defvaluelist.ContainsKey(actimportvar))
                                        {
                                            defvaluelist.Remove(actimportvar);
                                        }
                                        defvaluelist.Add(actimportvar, line);
                                        break;
                                    }
                                }
                            }
                        }
                    }
                    // Set only after the whole file was read, so an exception part-way leaves
                    // false while the table already holds the lines read so far.
                    ret = true;
                }
                Tracer.TraceOut();
            }
            catch(Exception e)
            {
                Tracer.Exception(TRACE_MODULE.UI, e);
            }
            return ret;
        }

        /// <summary>
        /// Trennform, z.B. ';'
        /// </summary>
        public string CSVSeparator
        {
            get
            {
                // Defaults to ",". The same value is used for writing CSV and for parsing it, so
                // exporting and importing instances must use the same separator to read each
                // other's files.
                return m_CSVSeparator;                
            }
            set
            {
                // The value is not checked. Whatever is set goes straight into the written lines
                // and into the CSV parser.
                m_CSVSeparator = value;
            }
        }
        /// <summary>
        /// Liefert einen Fehler, der beim letzten Export aufgetreten ist.
        /// </summary>
        public System.Exception LastWriteException
        {
            get
            {
                // Set only by the file-name export overload. It is null after a successful export
                // or after a failure outside the file block, and a cancelled export dialog leaves
                // the previous value in place.
                return m_LastExportException;
            }
        }
    }
}
