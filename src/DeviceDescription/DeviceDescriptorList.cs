using System.Collections.Generic;
using System.IO;
using System.Xml;
using SELBERO.DTM.General;

namespace SELBERO.DTM.DeviceDescription
{
    /// <summary>
    /// The devices of a data path: one DeviceDescriptor per DEVICE element of the device list file.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public class DeviceDescriptorList : DisposableBaseClass
    {
        const string CDEVICELISTFILE = "Devicelist.xml";

        /// <summary>
        /// The list owns its descriptors; Dispose disposes each of them.
        /// </summary>
        private List<DeviceDescriptor> m_Descriptors = new List<DeviceDescriptor>();

        /// <summary>
        /// Reads the device list; a missing or unreadable file gives an empty list.
        /// </summary>
        /// <param name="datapath">Folder of the device list and the files it names</param>
        /// <param name="filename">Device list file, null for Devicelist.xml</param>
        /// <param name="activeonly">Only the active devices</param>
        public DeviceDescriptorList(string datapath, string filename, bool activeonly)
        {
            XmlDocument doc = new XmlDocument();
            try
            {
                // A null filename falls back to Devicelist.xml, resolved inside datapath.
                doc.Load(Path.Combine(datapath, filename ?? CDEVICELISTFILE));
            }
            catch (IOException)
            {
                // A missing or malformed file leaves the list empty; exceptions of other types
                // still propagate out of the constructor.
                return;
            }
            catch (XmlException)
            {
                return;
            }
            foreach (XmlElement element in doc.GetElementsByTagName("DEVICE"))
            {
                DeviceDescriptor descriptor = new DeviceDescriptor(element, datapath);
                // With activeonly false every DEVICE element is kept, active or not.
                if (descriptor.Active || !activeonly)
                {
                    m_Descriptors.Add(descriptor);
                }
            }
        }

        protected override bool Dispose(bool disposing)
        {
            if (disposing)
            {
                foreach (DeviceDescriptor descriptor in m_Descriptors)
                {
                    descriptor.Dispose();
                }
                m_Descriptors.Clear();
            }
            return true;
        }

        public int Count
        {
            get { return m_Descriptors.Count; }
        }

        /// <summary>The descriptor of the named device, null for an unknown name.</summary>
        public DeviceDescriptor GetDescriptionByName(string name)
        {
            // Names are compared exactly; when two devices share a name, the first in file order
            // wins.
            return m_Descriptors.Find(descriptor => descriptor.DeviceName == name);
        }

        public string[] GetDeviceNameList()
        {
            // Names keep file order.
            return m_Descriptors.ConvertAll(descriptor => descriptor.DeviceName).ToArray();
        }
    }
}
