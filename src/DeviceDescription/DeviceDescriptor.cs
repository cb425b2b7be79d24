/*
 * Holds one device's catalogue data, read from an XML device element or given directly: name, part
 * number, vendor, group, version date, active flag, and the paths of its picture, icon, default,
 * range and help files. The XML constructor turns stored file names into paths under a data
 * directory, optionally inside a subfolder named after the device id. Save writes the data back as
 * a DEVICE element holding only file names, so reading that element again with the same data path
 * and id rebuilds the same paths. Derived descriptors add their own attributes through
 * SaveAttributes.
 */
using System;
using System.Globalization;
using System.IO;
using System.Xml;
using SELBERO.DTM.BusinessObject;
using SELBERO.DTM.General;

namespace SELBERO.DTM.DeviceDescription
{
    /// <summary>
    /// Container class. Filenames and name come usual from the Devicelist.xml
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public class DeviceDescriptor : DisposableBaseClass
    {
        #region const strings
        const string CNAME = "Name";
        const string CDEVICEPICTURE = "DevicePicture";
        const string CDEVICEICON = "DeviceIcon";
        const string CDEFVALUES = "DefValues";
        const string CRANGEVALUES = "RangeValues";
        const string CDEVICEPARTNUMBER = "DevicePartnumber";
        const string CHELPFILE = "HelpFile";
        const string CDEFHELPFILE = "DefaultHelpFile";
        const string CACTIVE = "Active";
        const string CVENDOR = "Vendor";
        const string CVERSIONDATE = "VersionDate";
        const string CID = "ID";
        const string CGROUP = "Group";
        #endregion

        #region members
        private string m_DeviceName = "";
        private string m_DevicePicture = "";
        private string m_DeviceIcon = "";
        private string m_DefFilename = "";
        private string m_RangeFilename = "";
        private string m_DevicePartnumber = "";
        private string m_HelpFilename = "";
        private string m_DefHelpFilename = "";
        private bool m_Active = true;
        private string m_Vendor = "";
        /// <summary>
        /// Null when the element has no VersionDate or its value isn't in yyyy-MM-dd form.
        /// </summary>
        private DateTime? m_VersionDate = null;
        private string m_Id = "";
        /// <summary>
        /// True only when the id was made from a new GUID. Save then omits the ID attribute, so a
        /// reload creates a new GUID rather than keeping this one.
        /// </summary>
        private bool m_IdGenerated = false;
        private string m_Group = "";
        #endregion

        #region methods
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="deviceelement"></param>
        /// <param name="datapath"></param>
        /// <param name="id">
        /// dtm user identifier; App needs to give pictures and @files the correct id to build the filename)
        /// </param>
        public DeviceDescriptor(XmlElement deviceelement, string datapath, string id = "")
        {
            // Decides whether file names are placed in a subfolder named after the id.
            bool useidfolder = true;

            // Parsing uses the invariant culture and the exact yyyy-MM-dd format. Any parse
            // failure is swallowed and leaves VersionDate null.
            if (deviceelement.HasAttribute(CVERSIONDATE))
            {
                try
                {
                    m_VersionDate = DateTime.ParseExact(deviceelement.GetAttribute(CVERSIONDATE), "yyyy-MM-dd",
                        System.Globalization.CultureInfo.InvariantCulture);
                }
                catch
                {
                }
            }

            // Id precedence is the element's ID attribute, then the id argument, then a new GUID.
            // An empty ID attribute turns the id folder off, and a generated GUID never uses one.
            if (deviceelement.HasAttribute(CID))
            {
                m_Id = deviceelement.GetAttribute(CID);
                useidfolder = m_Id != "";
            }
            else if (id == "")
            {
                m_Id = Guid.NewGuid().ToString();
                useidfolder = false;
                m_IdGenerated = true;
            }
            else
            {
                m_Id = id;
            }
            if (deviceelement.HasAttribute(CACTIVE))
            {
                // Any value that ToInt turns into non-zero means active. Without the attribute the
                // device stays active.
                m_Active = SELBERO.DTM.General.ToolFunctions.ToInt(deviceelement.GetAttribute(CACTIVE)) != 0;
            }
            if (deviceelement.HasAttribute(CNAME))
            {
                m_DeviceName = deviceelement.GetAttribute(CNAME);
            }
            if (deviceelement.HasAttribute(CDEVICEPARTNUMBER))
            {
                m_DevicePartnumber = deviceelement.GetAttribute(CDEVICEPARTNUMBER);
            }
            if (deviceelement.HasAttribute(CDEVICEPICTURE))
            {
                m_DevicePicture = deviceelement.GetAttribute(CDEVICEPICTURE);
                // Example: datapath "data", id "A1" and DevicePicture "p.png" give
                // "data\A1\p.png"; without an id folder they give "data\p.png". The backslash
                // before the file name is fixed, while Path.Combine supplies the separator after
                // datapath. Icon, default and range files follow the same rule.
                if (m_DevicePicture != "")
                {
                    if (useidfolder)
                        m_DevicePicture = m_Id + @"\" + m_DevicePicture;
                   
                    m_DevicePicture = Path.Combine(datapath, m_DevicePicture);
                }
            }
            if (deviceelement.HasAttribute(CDEVICEICON))
            {
                m_DeviceIcon = deviceelement.GetAttribute(CDEVICEICON);
                if (m_DeviceIcon != "")
                {
                    if (useidfolder)
                        m_DeviceIcon = m_Id + @"\" + m_DeviceIcon;
                    m_DeviceIcon = Path.Combine(datapath, m_DeviceIcon);
                }
            }
            if (deviceelement.HasAttribute(CDEFVALUES))
            {
                m_DefFilename = deviceelement.GetAttribute(CDEFVALUES);
                if (m_DefFilename != "")
                {
                    if (useidfolder)
                        m_DefFilename = m_Id + @"\" + m_DefFilename;
                    m_DefFilename = Path.Combine(datapath, m_DefFilename);
                }
            }
            if (deviceelement.HasAttribute(CRANGEVALUES))
            {
                m_RangeFilename = deviceelement.GetAttribute(CRANGEVALUES);
                if (m_RangeFilename != "")
                {
                    if (useidfolder)
                        m_RangeFilename = m_Id + @"\" + m_RangeFilename;
                    m_RangeFilename = Path.Combine(datapath, m_RangeFilename);
                }
            }
            if (deviceelement.HasAttribute(CHELPFILE))
            {
                m_HelpFilename = deviceelement.GetAttribute(CHELPFILE);
                if (m_HelpFilename != "")
                {
                    // HelpFile gets no id folder and is joined by plain concatenation, so datapath
                    // must end in a separator. For example, "data" + "h.chm" gives "datah.chm",
                    // whereas "data\" gives "data\h.chm".
                    m_HelpFilename = datapath + m_HelpFilename;
                }
            }
            if (deviceelement.HasAttribute(CDEFHELPFILE))
            {
                m_DefHelpFilename = deviceelement.GetAttribute(CDEFHELPFILE);
                if (m_DefHelpFilename != "")
                {
                    // DefaultHelpFile does use the id folder but is also concatenated, so the same
                    // trailing-separator rule applies.
                    if (useidfolder)
                        m_DefHelpFilename = m_Id + @"\" + m_DefHelpFilename;
                    m_DefHelpFilename = datapath + m_DefHelpFilename;
                }
            }
            if (deviceelement.HasAttribute(CGROUP))
            {
                m_Group = deviceelement.GetAttribute(CGROUP);
            }
            if (deviceelement.HasAttribute(CVENDOR))
            {
                m_Vendor = deviceelement.GetAttribute(CVENDOR);
            }
        }
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="devicename">Device name.</param>
        internal DeviceDescriptor(string devicename)
        {
            // Only the name is set. Id stays "" and Active stays true, so Save would write an
            // empty ID attribute.
            m_DeviceName = devicename;
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="datapath">Filename of the Datafile</param>
        /// <param name="devicename">Name of the device (shown in Cataloguedialog)</param>
        /// <param name="devicepicturefile">Name of the picturefile</param>
        /// <param name="deviceiconfile">Name of the iconfile</param>
        /// <param name="rangefile">Name of the Rangefile</param>
        /// <param name="defvaluesfile">Name of the Defaultfile</param>
        public DeviceDescriptor(string datapath, string devicename, string devicepicturefile, string deviceiconfile, string rangefile, string defvaluesfile)
        {
            // Paths are combined without an id folder and Id stays "". An empty file name stays
            // empty instead of being combined. Arguments must be non-null, because a null name
            // passes the "" test and reaches Path.Combine, which throws on null.
            m_DeviceName = devicename; 
            m_DevicePicture = devicepicturefile;
            if (m_DevicePicture != "")
            {
                m_DevicePicture = Path.Combine(datapath, m_DevicePicture);
            }
            m_DeviceIcon = deviceiconfile;
            if (m_DeviceIcon != "")
            {
                m_DeviceIcon = Path.Combine(datapath, m_DeviceIcon);
            }
            m_DefFilename = defvaluesfile;
            if (m_DefFilename != "")
            {
                m_DefFilename = Path.Combine(datapath, m_DefFilename);
            }
            m_RangeFilename = rangefile;
            if (m_RangeFilename != "")
            {
                m_RangeFilename = Path.Combine(datapath, m_RangeFilename);
            }
        }

        /// <summary>
        /// Dispose called by destructor
        /// </summary>
        /// <param name="disposing">True if called by IDisposable.Dispose() otherwise called by destructor</param>
        protected override bool Dispose(bool disposing)
        {
            // Nothing is held that needs releasing, so this always reports success.
            return true;
        }
        #endregion
        #region properties

        public string Id
        {
            get { return m_Id; }
        }

        public DateTime? VersionDate
        {
            get { return m_VersionDate; }
        }

        public bool Active
        {
            get { return m_Active; }
            set { m_Active = value; }
        }

        public string DeviceName
        {
            get { return m_DeviceName; }
        }

        public string DevicePartnumber
        {
            get { return m_DevicePartnumber; }
        }

        public string DevicePicture
        {
            get { return m_DevicePicture; }
        }

        public string DeviceIcon
        {
            get { return m_DeviceIcon; }
            set { m_DeviceIcon = value; }
        }

        public string DefFilename
        {
            get { return m_DefFilename; }
        }

        public string RangeFilename
        {
            get { return m_RangeFilename; }
        }

        public string HelpFilename
        {
            get { return m_HelpFilename; }
        }

        public string DefHelpFilename
        {
            get { return m_DefHelpFilename; }
        }

        /// <summary>
        /// Gets or sets the group of the device
        /// </summary>
        public string Group
        {
            get { return m_Group; }
            set { m_Group = value; }
        }

        /// <summary>
        /// Gets the name of the device vendor implementing the device
        /// </summary>
        public string Vendor
        {
            get { return m_Vendor; }
            // Only derived descriptors can change the vendor after construction.
            protected set { m_Vendor = value; }
        }

        #endregion

        #region saverestore
        /// <summary>
        /// write all the devicespecific settings for restoration of the changes made in tree.
        /// </summary>
        public void Save(XmlTextWriter wrt)
        {
            // Attributes are written in a fixed order, and empty values are left out except Name
            // and Active. File attributes keep only Path.GetFileName, dropping the datapath and id
            // folder the constructor added.
            wrt.WriteStartElement("DEVICE");
            if (!m_IdGenerated)
            {
                wrt.WriteAttributeString(CID, m_Id);
            }

            // Stored as "1" or "0", which the constructor reads back through ToInt.
            wrt.WriteAttributeString(CACTIVE, m_Active ? "1" : "0");
            if (m_VersionDate != null)
            {
                // Uses the same invariant yyyy-MM-dd format the constructor parses, so the date
                // survives a save and reload.
                wrt.WriteAttributeString(CVERSIONDATE, m_VersionDate.Value.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));
            }
            wrt.WriteAttributeString(CNAME, m_DeviceName);
            if (m_DevicePartnumber != "")
            {
                wrt.WriteAttributeString(CDEVICEPARTNUMBER, m_DevicePartnumber);
            }
            if (m_DefFilename != "")
            {
                wrt.WriteAttributeString(CDEFVALUES, Path.GetFileName(m_DefFilename));
            }
            if (m_RangeFilename != "")
            {
                wrt.WriteAttributeString(CRANGEVALUES, Path.GetFileName(m_RangeFilename));
            }
            if (m_HelpFilename != "")
            {
                wrt.WriteAttributeString(CHELPFILE, Path.GetFileName(m_HelpFilename));
            }
            if (m_DefHelpFilename != "")
            {
                wrt.WriteAttributeString(CDEFHELPFILE, Path.GetFileName(m_DefHelpFilename));
            }
            if (m_DevicePicture != "")
            {
                wrt.WriteAttributeString(CDEVICEPICTURE, Path.GetFileName(m_DevicePicture));
            }
            if (m_DeviceIcon != "")
            {
                wrt.WriteAttributeString(CDEVICEICON, Path.GetFileName(m_DeviceIcon));
            }
            // Group and Vendor are tested with IsNullOrEmpty because their setters can store null.
            if (!String.IsNullOrEmpty(m_Group))
            {
                wrt.WriteAttributeString(CGROUP, m_Group);
            }
            if (!String.IsNullOrEmpty(m_Vendor))
            {
                wrt.WriteAttributeString(CVENDOR, m_Vendor);
            }

            // Called before WriteEndElement, so derived classes write their attributes onto this
            // same DEVICE element.
            SaveAttributes(wrt);

            wrt.WriteEndElement();
        }

        /// <summary>
        /// Writes additional attributes of derived descriptors.
        /// </summary>
        /// <param name="wrt"></param>
        protected virtual void SaveAttributes(XmlTextWriter wrt)
        {
        }
        #endregion
    }
}
