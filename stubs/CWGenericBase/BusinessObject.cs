// Replaces the business object base of the outside DTM framework (CWGenericBase), which can't be had:
// the data sets (the objects by id and by name), object access and the module links of a business object.
using System.Collections.Generic;
using System.Xml;
using CWBaseDefinitions;

namespace CWGenericBase
{
    public class CWBaseDataSet
    {
        private readonly Dictionary<int, CWGenericDataType> m_ById = new Dictionary<int, CWGenericDataType>();
        private readonly Dictionary<string, int> m_IdByName = new Dictionary<string, int>();

        internal void Add(int id, CWGenericDataType obj)
        {
            m_ById.Add(id, obj);
            m_IdByName[obj.Name] = id;
        }

        internal void Clear()
        {
            m_ById.Clear();
            m_IdByName.Clear();
        }

        internal CWGenericDataType Get(int id)
        {
            CWGenericDataType obj;
            return m_ById.TryGetValue(id, out obj) ? obj : null;
        }

        internal int IdOf(string name)
        {
            int id;
            return (name != null && m_IdByName.TryGetValue(name, out id)) ? id : 0;
        }
    }

    public abstract class CWBaseBusinessObject
    {
        private CWBaseDataSet m_OnlineSet;
        private CWBaseDataSet m_WriteSet = new CWBaseDataSet();

        /// <summary>ONLINE means the online set when there is one; every other data set means the write set.</summary>
        private CWBaseDataSet SetOf(DATASET dataset)
        {
            return (dataset == DATASET.ONLINE && m_OnlineSet != null) ? m_OnlineSet : m_WriteSet;
        }

        protected void SetDataSet(CWBaseDataSet online, CWBaseDataSet write)
        {
            m_OnlineSet = online;
            m_WriteSet = write;
        }

        protected void ClearDataSets()
        {
            m_WriteSet.Clear();
            if (m_OnlineSet != null) m_OnlineSet.Clear();
        }

        protected void AddObject(int id, CWGenericDataType obj, ObjectChanged changed)
        {
            obj.ID = id;
            if (changed != null) obj.AddDelegate(changed);
            m_WriteSet.Add(id, obj);
            if (m_OnlineSet != null) m_OnlineSet.Add(id, obj.Copy());
        }

        public CWGenericDataType GetObject(DATASET dataset, int id)
        {
            return SetOf(dataset).Get(id);
        }

        public int GetIdByName(DATASET dataset, string name)
        {
            return SetOf(dataset).IdOf(name);
        }

        public bool WriteValue(DATASET dataset, int id, object value)
        {
            CWGenericDataType obj = GetObject(dataset, id);
            if (obj == null) return false;
            obj.Value = value;
            return true;
        }

        /// <summary>A value written from a GUI or the frame; false when there is no such object.</summary>
        public virtual bool WriteGUIValue(DATASET enDataSet, int ObjectId, object Value)
        {
            return WriteValue(enDataSet, ObjectId, Value);
        }
    }

    public class CWCustomBusinessObject : CWBaseBusinessObject
    {
        public CWCustomBusinessObject()
        {
            Tracer = new CWTracer(GetType().Name);
        }

        public CWTracer Tracer { get; private set; }
        public CWBaseDTM DTMModule { get; internal set; }
        public CWBaseComm CommModule { get; internal set; }

        /// <summary>Builds the data set of the named device: starts from empty data sets.</summary>
        public virtual void InitializeDataSet(string DeviceName)
        {
            ClearDataSets();
        }

        /// <summary>Imports variables from the frame's XML; true when it is an FDT document.</summary>
        public virtual bool ImportVariables(XmlSeeker xmlSeeker, EXPORT exportMode)
        {
            return xmlSeeker.SelectSingleNode("/x:FDT") != null;
        }

        /// <summary>Called when the DTM has linked its modules.</summary>
        protected internal virtual void OnInitialized()
        {
            Tracer.TraceIn();
        }

        /// <summary>Called when the DTM is released.</summary>
        protected internal virtual void OnRelease()
        {
            Tracer.TraceIn();
        }
    }
}
