using System;
using System.Collections;
using System.Xml;


using SELBERO.DTM.General;
using CWGenericBase;

namespace SELBERO.DTM.Validation
{
	/// <summary>
	/// ValidationRuleRange defines a range of min max entries. It validates if a single value is within the max min range.
	/// </summary>
	[System.Runtime.InteropServices.ComVisible(false)]
	internal class ValidationRuleRange : ValidationRule
	{
		/// <summary>
		/// Defines the maximal value of the range
		/// </summary>
		private double m_MaxValue;
        /// <summary>
        /// Defines the list of min values defined in the list of ranges
        /// </summary>
        private ArrayList m_MinList = new ArrayList();
        /// <summary>
        /// Defines the list of max values defined in the list of ranges
        /// </summary>
        private ArrayList m_MaxList = new ArrayList();
		/// <summary>
		/// Defines the minimal value of the range
		/// </summary>
		private double m_MinValue = 1E+7;
		/// <summary>
		/// Defines a message id on error.
		/// </summary>
		private string m_MessageId = "";

		/// <summary>
        /// Creates a new instance of class ValidationRuleRange
        /// </summary>
        /// <param name="tracer">Tracer interface</param>
		/// <param name="baseelement">Mapping file entry containing the RANGE tags</param>
        /// <param name="dtm">DTM base instance</param>
        public ValidationRuleRange(CWTracer tracer, CWBaseDTM dtm, XmlElement baseelement)
			:base(tracer)
		{
            double intrangemin = 0;
            double intrangemax = 0;
            int idObject = 0;
		    string sVarName = "";
			if (baseelement.HasAttribute("Message"))
			{
				m_MessageId = baseelement.GetAttribute("Message");
			}
			foreach(XmlElement childelement in baseelement.ChildNodes)
			{
				if (childelement.Name == "RANGEENTRY")
				{
                    // These defaults are reset for every entry, so bounds never carry over from
                    // the previous RANGEENTRY.
                    intrangemin = 1E+7;
                    intrangemax = 0;
					if (childelement.HasAttribute("Min"))
					{
                        intrangemin = ToolFunctions.ToUltraDouble(childelement.GetAttribute("Min"));
					}

                    // A MinVariable that resolves to an id above 0 overrides the literal Min. If
                    // it is not found, the literal or the default stays.
                    if (childelement.HasAttribute("MinVariable"))
                    {
                        sVarName = childelement.GetAttribute("MinVariable");

                        idObject = dtm.BOModule.GetIdByName(CWBaseDefinitions.DATASET.VIRTUALVARIABLES, sVarName);
                        if (idObject > 0)
                        {
                            intrangemin = Convert.ToSingle(dtm.BOModule.GetObject(CWBaseDefinitions.DATASET.VIRTUALVARIABLES, idObject).Value);
                        }
                    }

					if (childelement.HasAttribute("Max"))
					{
                        intrangemax = ToolFunctions.ToUltraDouble(childelement.GetAttribute("Max"));
					}

                    // A MaxVariable that resolves overrides the literal Max in the same way.
                    if (childelement.HasAttribute("MaxVariable"))
                    {
                        sVarName = childelement.GetAttribute("MaxVariable");

                        idObject = dtm.BOModule.GetIdByName(CWBaseDefinitions.DATASET.VIRTUALVARIABLES, sVarName);
                        if (idObject > 0)
                        {
                            intrangemax = Convert.ToSingle(dtm.BOModule.GetObject(CWBaseDefinitions.DATASET.VIRTUALVARIABLES, idObject).Value);
                        }
                    }

					// An entry that is missing a bound collapses to its max. With only Max=5 the
					// entry is [5,5]. With only Min=3, or with no bounds at all, the entry is
					// [0,0].
					if (intrangemin>intrangemax)
					{
						intrangemin = intrangemax;
					}

					// This keeps the lowest min across all entries, and Validate uses it as the
					// lower clamp target.
					if(m_MinValue > intrangemin)
					{
						m_MinValue = intrangemin;
					}
					
					// This keeps the highest max across all entries, and Validate uses it as the
					// upper clamp target.
					if(m_MaxValue < intrangemax)
					{
						m_MaxValue = intrangemax;
					}

					// Both lists are filled at the same index, and Validate and GetMessage rely on
					// this pairing.
					m_MinList.Add(intrangemin);
					m_MaxList.Add(intrangemax);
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
				m_MinList.Clear();
				m_MaxList.Clear();
			}
			// After disposal the lists are null, so the rule must not be validated or asked for a
			// message again.
			m_MinList = null;
			m_MaxList = null;

			return true;
		}

		/// <summary>
		/// Validates the given value. Checks if the value is within the ranges defined in the list. If not the values will be modified and returned.
		/// </summary>
		/// <param name="datavalue">The value of the online / offline parameter</param>
		/// <param name="addvars">A list of additional parameters passed. By now not used</param>
		/// <returns>Validation succeeded or not</returns>
		internal override bool Validate(ref object datavalue, Hashtable addvars)
		{
			bool validationsuccess = false;
			double val = ToolFunctions.ToDouble(datavalue);
            // A value that converts to 0 is replaced by the number 0 before the check, even if it
            // then passes.
            if (val == 0)
            {
                datavalue = 0;
            }
			
			double realmin, realmax;
            for (int i = 0; i < m_MaxList.Count; i++)
            {
                realmin = (double)m_MinList[i];
                realmax = (double)m_MaxList[i];
                // Bounds are inclusive and the first entry that contains the value ends the
                // search. The entries may leave gaps between them, and a value in a gap fails.
                if ((val >= realmin) && (val <= realmax))
                {
                    validationsuccess = true;
                    break;
                }
            }
			
			// A failing value is snapped to the overall bounds, even if it lies in a gap. With
			// entries [0,10] and [20,30], 15 is not above 30, so it becomes 0.
			if (validationsuccess == false)
			{
				if (val > m_MaxValue)
				{
					datavalue = m_MaxValue;
				}
				else
				{
					datavalue = m_MinValue;
				}
			}

			return validationsuccess;
		}

        /// <summary>
        /// Gets the message id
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
        internal override string GetMessage(CWBaseDTM dtm, string variablename, object oldvalue, object newvalue)
        {
            string strMessage = "";
            if (m_MessageId != "")
            {
                double realmin = 0;
                double realmax = 0;
                // The message shows only the first entry's bounds. With no entries it shows 0 and
                // 0.
                if (m_MaxList.Count > 0)
                {
                    realmin = (double)m_MinList[0];
                    realmax = (double)m_MaxList[0];
                }
                // The arguments are pipe-joined in this order: the old value, the variable label,
                // min and max. "0.0##" prints 3 as "3.0" and 2.5 as "2.5".
                strMessage = ToolFunctions.GetLabel(dtm.Resource, Consts.CLANG_SCOPE, m_MessageId, m_MessageId, oldvalue.ToString()+"|"+ ToolFunctions.GetLabel(dtm.Resource, variablename)+"|"+realmin.ToString("0.0##")+"|"+realmax.ToString("0.0##"), false);
            }

            return strMessage;
        }

        /// <summary>
        /// Get the minimal value
        /// </summary>
        public double MinValue
        {
            get { return m_MinValue; }
        }
	}
}
