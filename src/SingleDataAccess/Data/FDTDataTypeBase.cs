/*
 * Base for nodes that serialize themselves as XML fragments through a shared XmlWriter, with the
 * name prefix and namespace subclasses use.
 */
using System.Xml;

namespace SELBERO.DTM.SingleDataAccess.Data
{
    public abstract class FDTDataTypeBase
    {
        public const string CTYPE_PREFIX = "Type_";

        public const string CNS_DATATYPES = "x-schema:FDTDataTypesSchema.xml";


        protected FDTDataTypeBase()
        {
        }

        public abstract void AddXmlFragment(XmlWriter xw);
    }
}
