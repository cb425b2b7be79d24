// Replaces the data object of the outside DTM framework (CWGenericBase), which can't be had:
// one typed value of a business object with its unit, handling, validity and write status.
using System;
using System.Globalization;
using CWBaseDefinitions;

namespace CWGenericBase
{
    public delegate void ObjectChanged(CWGenericDataType Changed);

    public class CWGenericDataType
    {
        private object m_Value;
        private ObjectChanged m_Changed;

        public CWGenericDataType(string name, object defvalue, string unit, PERSISTENT persistent)
        {
            Name = name;
            Unit = unit;
            MakePersistent = persistent;
            Validity = true;
            Handling = HANDLING.HANDLING_READONLY;
            DataType = TypeOf(defvalue);
            m_Value = Convert(defvalue);
        }

        public string Name { get; private set; }
        public int ID { get; internal set; }
        public string Unit { get; set; }
        public DATATYPES DataType { get; private set; }
        public PERSISTENT MakePersistent { get; set; }
        public bool Validity { get; set; }
        public HANDLING Handling { get; set; }
        public OBJECT_STATUS Status { get; set; }

        /// <summary>The value, converted to the object's type; a change calls the ObjectChanged delegates.</summary>
        public object Value
        {
            get { lock (this) return m_Value; }
            set
            {
                object newvalue = Convert(value);
                bool changed;
                lock (this)
                {
                    changed = !Equals(m_Value, newvalue);
                    m_Value = newvalue;
                }
                if (changed && m_Changed != null)
                {
                    m_Changed(this);
                }
            }
        }

        /// <summary>Sets the initial value, without calling the ObjectChanged delegates.</summary>
        public object InitValue
        {
            set { lock (this) m_Value = Convert(value); }
        }

        public int Int { get { return System.Convert.ToInt32(Value, CultureInfo.InvariantCulture); } }
        public float Float { get { return System.Convert.ToSingle(Value, CultureInfo.InvariantCulture); } }
        public byte Byte { get { return System.Convert.ToByte(Value, CultureInfo.InvariantCulture); } }
        public string String { get { return System.Convert.ToString(Value, CultureInfo.InvariantCulture); } }

        public void AddDelegate(ObjectChanged changed)
        {
            m_Changed += changed;
        }

        internal CWGenericDataType Copy()
        {
            CWGenericDataType copy = (CWGenericDataType)MemberwiseClone();
            copy.m_Changed = null;
            return copy;
        }

        private object Convert(object value)
        {
            switch (DataType)
            {
                case DATATYPES.FLOAT: return System.Convert.ToSingle(value, CultureInfo.InvariantCulture);
                case DATATYPES.BYTE: return System.Convert.ToByte(value, CultureInfo.InvariantCulture);
                case DATATYPES.INTEGER32: return System.Convert.ToInt32(value, CultureInfo.InvariantCulture);
                case DATATYPES.UNSIGNED32: return System.Convert.ToUInt32(value, CultureInfo.InvariantCulture);
                case DATATYPES.BOOLEAN: return System.Convert.ToBoolean(value, CultureInfo.InvariantCulture);
                case DATATYPES.DATA_TYPE_LONG: return System.Convert.ToInt64(value, CultureInfo.InvariantCulture);
                default: return System.Convert.ToString(value, CultureInfo.InvariantCulture) ?? "";
            }
        }

        private static DATATYPES TypeOf(object value)
        {
            if (value is float || value is double) return DATATYPES.FLOAT;
            if (value is byte) return DATATYPES.BYTE;
            if (value is int || value is short) return DATATYPES.INTEGER32;
            if (value is uint || value is ushort) return DATATYPES.UNSIGNED32;
            if (value is bool) return DATATYPES.BOOLEAN;
            if (value is long) return DATATYPES.DATA_TYPE_LONG;
            return DATATYPES.STRING;
        }
    }
}
