using System.Collections;
using System.Xml;

using SELBERO.DTM.General;

namespace SELBERO.DTM.Validation
{
	/// <summary>
	/// ValidationRuleStringList checks a string value to be within the string list (case sensitive).
	/// </summary>
	[System.Runtime.InteropServices.ComVisible(false)]
	internal class ValidationRuleStringList : ValidationRule
	{
		/// <summary>
		/// Defines the list of strings
		/// </summary>
		private ArrayList m_List = new ArrayList();
		/// <summary>
		/// Defines a message id in case of an error
		/// </summary>
		private string m_MessageId = "";

        /// <summary>
        /// Creates a new instance of class ValidationRuleStringList
        /// </summary>
        /// <param name="tracer">Tracer interface</param>
		/// <param name="baseelement">Mapping file entry for the list of ITEMENTRY tags</param>
		public ValidationRuleStringList(CWGenericBase.CWTracer tracer, XmlElement baseelement)
            : base(tracer)
		{
			string itemvalue = "";
			if (baseelement.HasAttribute("Message"))
			{
				m_MessageId = baseelement.GetAttribute("Message");
			}
			foreach(XmlElement childelement in baseelement.ChildNodes)
			{
				if (childelement.Name == "ITEMENTRY")
				{
					// An ITEMENTRY without an Item attribute adds the empty string, which makes an
					// empty value pass.
					itemvalue = "";
					if (childelement.HasAttribute("Item"))
					{
						itemvalue = childelement.GetAttribute("Item");
					}
					m_List.Add(itemvalue);
				}
			}
		}


		/// <summary>
		/// Clean up local variables
		/// </summary>
		/// <param name="disposing"></param>
		/// <returns></returns>
		protected override bool Dispose(bool disposing)
		{
			if(disposing)
			{
				m_List.Clear();
			}
			// After disposal the list is null, so the rule must not be validated again.
			m_List = null;

			return true;
		}

        /// <summary>
        /// Validates the given value against the string list (case sensitive).
        /// </summary>
        /// <param name="datavalue">The string value</param>
        /// <param name="addvars">Additional parameter items. Not used</param>
        /// <returns>True if validation succeeded, otherwise false</returns>
        internal override bool Validate(ref object datavalue, Hashtable addvars)
		{			
			bool validationsuccess = false;
			
			for (int i=0;i<m_List.Count;i++)
			{
				// This is an exact, case-sensitive string comparison on ToString(), so "abc" does
				// not match "ABC". With an empty list, every value fails.
				if (datavalue.ToString() == (string)m_List[i])
				{
					validationsuccess = true;
					break;
				}
			}
			
			// Unlike the range rule, datavalue is never changed on failure. Only the result
			// reports it.
			return validationsuccess;
		}

		/// <summary>
		/// Message id in case of an error
		/// </summary>
		internal override string MessageId
		{
			get {return m_MessageId;}
		}

        /// <summary>
        /// Gets the message depending on the value scaling
        /// </summary>
        /// <param name="dtm">DTM base instance</param>
        /// <param name="variablename">Name of the parameter to be changed</param>
        /// <param name="oldvalue">The value which did not pass the validation</param>
        /// <param name="newvalue">The scaled value</param>
        /// <returns>The scaling message</returns>
        internal override string GetMessage(CWGenericBase.CWBaseDTM dtm, string variablename, object oldvalue, object newvalue)
        {
            string strMessage = "";
            if (m_MessageId != "")
            {
                // The arguments are pipe-joined in this order: the old value, then the variable
                // label. No list items are included.
                strMessage = ToolFunctions.GetLabel(dtm.Resource, Consts.CLANG_SCOPE, m_MessageId, m_MessageId, oldvalue.ToString() + "|" + ToolFunctions.GetLabel(dtm.Resource, variablename), false);
            }

            return strMessage;
        }
	}
}
