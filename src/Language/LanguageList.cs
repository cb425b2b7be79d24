using System.IO;
using System.Xml;

namespace SELBERO.Language
{
    /// <summary>
    /// The languages of a data path: Languages.xml with LANGUAGE elements carrying the Windows LCID (Id)
    /// and the language string (Name).
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public class LanguageList
    {
        const string CLANGUAGEFILE = "Languages.xml";

        private XmlDocument m_Languages;

        public LanguageList(string datapath)
        {
            string filename = Path.Combine(datapath, CLANGUAGEFILE);
            // Without the file every lookup returns ""; a malformed file makes Load throw out of
            // the constructor.
            if (File.Exists(filename))
            {
                m_Languages = new XmlDocument();
                m_Languages.Load(filename);
            }
        }

        /// <summary>The language string for a Windows LCID, "" when the file names none.</summary>
        public string GetLangStringFromLangId(int langId)
        {
            if (m_Languages != null)
            {
                foreach (XmlElement language in m_Languages.GetElementsByTagName("LANGUAGE"))
                {
                    // Ids are matched as the exact decimal text of langId, so leading zeros or hex
                    // text never match; the first matching element wins.
                    if (language.GetAttribute("Id") == langId.ToString())
                    {
                        return language.GetAttribute("Name");
                    }
                }
            }
            return "";
        }
    }
}
