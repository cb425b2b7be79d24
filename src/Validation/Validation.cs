/*
 * Checks and corrects values written to device variables against rules loaded from an XML file.
 * ValidationParameterList reads the file once at construction. It maps each named VARIABLE to its
 * global variable id and builds a ValidationParameter that holds that variable's rules in file
 * order. ValidateValue looks the id up and runs the rules one after another; a failing rule may
 * replace the value, and later rules see the replacement. Comparison rules take their reference
 * values from other global variables, preferring pending values passed in the addvars table by
 * variable name over stored ones. When verbose output is requested, at most one error message is
 * raised per validation.
 */
using System;
using CWGenericBase;
using CWBaseDefinitions;
using System.Xml;
using System.Collections;
using System.Runtime.InteropServices;
using SELBERO.DTM.General;
using System.IO;

namespace SELBERO.DTM.Validation
{
    [ComVisible(false)]
    class ValidationParameter : BaseClass
    {
        private CWBaseDTM m_Dtm;
        private string m_Name = "";
        /// <summary>
        /// Rules are kept in the order their elements appear, and Validate and GetRangeMinValue
        /// walk this list front to back.
        /// </summary>
        private ArrayList m_RuleList = new ArrayList();

        #region constructing/destructing
        public ValidationParameter(CWTracer tracer, CWBaseDTM dtm, string name, XmlElement baseelement)
            : base(tracer)
        {
            m_Dtm = dtm;
            m_Name = name;
            // Each child node is cast to XmlElement, so the VARIABLE element may contain only
            // elements. A child whose name matches no case is skipped without creating a rule.
            foreach (XmlElement ruleelement in baseelement.ChildNodes)
            {
                switch (ruleelement.Name)
                {
                    case "RANGE":
                        m_RuleList.Add(new ValidationRuleRange(tracer, dtm, ruleelement));
                        break;
                    case "LESSER":
                        m_RuleList.Add(new ValidationRuleLesser(tracer, dtm, ruleelement));
                        break;
                    case "GREATERSWITCH":
                        m_RuleList.Add(new ValidationRuleGreaterSwitch(tracer, dtm, ruleelement));
                        break;
                    case "LESSERSWITCH":
                        m_RuleList.Add(new ValidationRuleLesserSwitch(tracer, dtm, ruleelement));
                        break;
                    case "GREATER":
                        m_RuleList.Add(new ValidationRuleGreater(tracer, dtm, ruleelement));
                        break;
                    case "STRINGLIST":
                        // The string-list rule is the only one built without the DTM.
                        m_RuleList.Add(new ValidationRuleStringList(tracer, ruleelement));
                        break;
                }
            }
        }

        protected override bool Dispose(bool disposing)
        {
            // Only drops the DTM reference; the rules in m_RuleList are not disposed here.
            m_Dtm = null;
            return true;
        }

        /// <summary>
        /// Returns false if any rule fails, but every rule still runs. newvalue is shared across
        /// the loop, so a correction made by one failing rule is the input of the next. datavalue
        /// is then updated to that correction and valuechanged is set.
        /// </summary>
        internal bool Validate(ref object datavalue, bool verbose, ref bool valuechanged, Hashtable addvars)
        {
            bool retValue = true;
            ValidationRule rule;
            object newvalue = datavalue;
            string error = "";

            valuechanged = false;
            for (int rulecount = 0; rulecount < m_RuleList.Count; rulecount++)
            {
                rule = (ValidationRule)m_RuleList[rulecount];
                // Only failing rules are examined for a changed value; a passing rule's effect on
                // newvalue is never copied back here.
                if (!rule.Validate(ref newvalue, addvars))
                {
                    retValue = false;
                    // Each qualifying failure overwrites error, so only the last failing rule that
                    // has a message id is reported. The oldvalue given to GetMessage is datavalue
                    // before this rule's correction is copied in.
                    if (verbose && rule.MessageId != "")
                    {
                        error = rule.GetMessage(m_Dtm, m_Name, datavalue, retValue);
                    }
                    // The != test compares object references, so any value a rule assigned counts
                    // as a change even if it is numerically equal.
                    if (newvalue != datavalue)
                    {
                        datavalue = newvalue;
                        valuechanged = true;
                    }
                }
            }

            // The message is raised once, after all rules have run and every correction has been
            // applied.
            if (error != "")
            {
                m_Dtm.Events.OnErrorMessage(error);
            }
            return retValue;
        }

        /// <summary>
        /// gets the minimum value to which this variable can be set
        /// only takes the RANGE rules into account
        /// </summary>
        /// <returns>minumum value if there is a range rule, otherwise zero</returns>
        public double GetRangeMinValue()
        {
            // Starts at zero for the case without RANGE rules. found lets the first range minimum
            // replace that default even if it is above zero, and later minimums can only lower it.
            // Example: RANGE minimums 5 then 2 give 2, and no RANGE rule gives 0.
            double value = 0;
            bool found = false;
            ValidationRuleRange range = null;
            for (int rulecount = 0; rulecount < m_RuleList.Count; rulecount++)
            {
                range = m_RuleList[rulecount] as ValidationRuleRange;
                if (range != null)
                {
                    if (!found)
                    {
                        value = range.MinValue;
                        found = true;
                    }
                    else
                    {
                        if (range.MinValue < value)
                        {
                            value = range.MinValue;
                        }
                    }
                }
            }
            return value;
        }

        #endregion

        #region properties
        internal string Name
        {
            get { return m_Name; }
        }
        #endregion

    }

    [ComVisible(false)]
    public class ValidationParameterList : BaseClass
    {
        private const string CDEVICELISTFILE = "DEVICELIST.XML";
        /// <summary>
        /// Maps boxed variable ids to their ValidationParameter. Ids without rules are absent, and
        /// lookups for them validate as true.
        /// </summary>
        private Hashtable m_RangeList;
        /// <summary>
        /// Together with m_ValidateVarId, marks the validation in progress; m_ValidateVarId is -1
        /// when none is running.
        /// </summary>
        private object m_ValidateVarValue;
        private int m_ValidateVarId = -1;

        #region constructing/destructing
        public ValidationParameterList(CWTracer tracer, CWBaseDTM dtm, string rangefile)
            : base(tracer)
        {
            // The range file is read only here, so edits to it after construction are not seen.
            LoadRangeList(rangefile, dtm);
        }

        protected override bool Dispose(bool disposing)
        {
            // m_RangeList is set to null only when clearing succeeded or nothing had to be
            // cleared; a failing Clear leaves it in place and returns false.
            bool retValue = false;

            if (disposing)
            {
                try
                {
                    m_RangeList.Clear();
                    retValue = true;
                }
                catch
                {
                    // nothing to do
                }
            }
            else
            {
                // no additional non-managed ressources to delete
                retValue = true;
            }
            if (retValue)
            {
                m_RangeList = null;
            }
            return retValue;
        }

        /// <summary>
        /// Convenience form that discards the pass/fail result and the changed flag, and returns
        /// the value either corrected by failing rules or unchanged.
        /// </summary>
        public object ValidateValue(int varid, object datavalue, bool verbose, Hashtable addvars)
        {
            bool valuechanged = false;
            ValidateValue(varid, ref datavalue, ref valuechanged, verbose, addvars);
            return datavalue;
        }

        public bool ValidateValue(int varid, ref object datavalue, ref bool datavaluechanged, bool verbose, Hashtable addvars)
        {
            bool retValue = true;

            // A nested call for the same id with the very same value object, made while this id is
            // still being validated, returns true without running the rules again. The value test
            // compares references.
            if ((m_ValidateVarId != varid) || (m_ValidateVarValue != datavalue))
            {
                m_ValidateVarId = varid;
                m_ValidateVarValue = datavalue;

                // Variables without a rule entry pass unchanged, and datavaluechanged keeps
                // whatever the caller set; with an entry, Validate resets it to false first.
                if (m_RangeList.Contains(varid))
                {
                    ValidationParameter param = (ValidationParameter)m_RangeList[varid];
                    retValue = param.Validate(ref datavalue, verbose, ref datavaluechanged, addvars);
                }

                // Resetting to -1 ends the guard, so a later call with the same id and the same
                // value validates again.
                m_ValidateVarId = -1;
            }
            return retValue;
        }

        /// <summary>
        /// gets the minimum value to which this variable can be set
        /// only takes the RANGE rules into account
        /// </summary>
        /// <param name="varid">variable id</param>
        /// <returns>minumum value if there is a range rule, otherwise zero</returns>
        public double GetRangeMinValue(int varid)
        {
            double value = 0;

            // Zero is returned for unknown ids as well as for ids that have no RANGE rule.
            if (m_RangeList.Contains(varid))
            {
                ValidationParameter param = (ValidationParameter)m_RangeList[varid];
                value = param.GetRangeMinValue();
            }

            return value;
        }

        private void LoadRangeList(string rangefile, CWBaseDTM dtm)
        {

            // The table is created before the file check, so a missing or unreadable file yields
            // an empty list in which every variable passes.
            m_RangeList = new Hashtable();
            if (File.Exists(rangefile))
            {
                XmlDocument doc = new XmlDocument();
                XmlElement varelement = null;
                string varname = "";
                int varid;

                try
                {
                    doc.Load(rangefile);
                }
                catch (Exception e)
                {
                    doc = null;
                    // A load failure is only traced; construction continues with the empty table.
                    Tracer.Exception(TRACE_MODULE.TM_VALIDATION, e);
                }
                if (doc != null)
                {
                    // Only the first VARIABLES element found anywhere in the document is used.
                    varelement = (XmlElement)doc.DocumentElement.SelectSingleNode("//VARIABLES");
                    if (varelement != null)
                    {
                        foreach (XmlElement variableelement in varelement.ChildNodes)
                        {
                            // Children that are not VARIABLE elements, or that lack a non-empty
                            // Name, are ignored.
                            if ((variableelement.Name == "VARIABLE") && (variableelement.HasAttribute("Name")))
                            {
                                varname = variableelement.GetAttribute("Name");
                                if (varname != "")
                                {
                                    varid = dtm.BOModule.GetIdByName(DATASET.DSGLOBAL, varname);
                                    // Names that the business object module does not resolve to a
                                    // positive id are skipped. For a name listed twice, the first
                                    // VARIABLE element wins and later ones are ignored.
                                    if (varid > 0)
                                    {
                                        if (!m_RangeList.Contains(varid))
                                        {
                                            m_RangeList.Add(varid, new ValidationParameter(Tracer, dtm, varname, variableelement));
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
        #endregion
    }

    /// <summary>
    /// abstract base class (interface) for rules
    /// </summary>
    [ComVisible(false)]
    abstract class ValidationRule : BaseClass
    {
        /// <summary>
        /// Checks datavalue and returns false when the rule is violated; a rule may then replace
        /// datavalue with a corrected value through the reference. In the comparison rules below,
        /// addvars, when not null, supplies values by variable name that take precedence over
        /// stored ones.
        /// </summary>
        internal abstract bool Validate(ref object datavalue, Hashtable addvars);
        /// <summary>
        /// An empty id means the rule produces no message, and ValidationParameter asks for one
        /// only when this is non-empty.
        /// </summary>
        internal abstract string MessageId { get; }
        internal abstract string GetMessage(CWBaseDTM dtm, string variablename, object oldvalue, object newvalue);

        public ValidationRule(CWTracer tracer)
            : base(tracer)
        {
        }
    }

    [ComVisible(false)]
    class ValidationRuleGreater : ValidationRule
    {
        #region members
        /// <summary>
        /// The control variable the value is compared with. It is null when Name is absent or
        /// unresolved, and then the rule always passes.
        /// </summary>
        private CWGenericDataType m_ValidationObject;
        private int m_Offset = 0;
        private bool m_DoubleFlag = false;
        private bool m_DisableValueFlag = false;
        private float m_DisableValue = 0;
        private bool m_DisableGreaterValueFlag = false;
        private float m_DisableGreaterValue = 0;
        private string m_MessageId = "";

        #endregion

        #region constructing/destructing

        /// <summary>
        /// Reads the optional attributes of a GREATER element. Absent attributes keep the field
        /// defaults, which leave both disable checks off and the offset at 0.
        /// </summary>
        public ValidationRuleGreater(CWTracer tracer, CWBaseDTM dtm, XmlElement baseelement)
            : base(tracer)
        {
            string offsettext = "";

            // A value equal to Disable always passes, and DisableGreater switches the rule off
            // while the control variable equals it. Both are parsed with ToInt and compared as
            // floats.
            if (baseelement.HasAttribute("Disable"))
            {
                m_DisableValue = baseelement.GetAttribute("Disable").ToInt();
                m_DisableValueFlag = true;
            }

            if (baseelement.HasAttribute("DisableGreater"))
            {
                m_DisableGreaterValue = baseelement.GetAttribute("DisableGreater").ToInt();
                m_DisableGreaterValueFlag = true;
            }

            if (baseelement.HasAttribute("Message"))
            {
                m_MessageId = baseelement.GetAttribute("Message");
            }

            if (baseelement.HasAttribute("Offset"))
            {
                // The text is upper-cased first. DOUBLE selects double mode with offset 0,
                // DOUBLEINT selects double mode with offset 1, and anything else is parsed as a
                // number.
                offsettext = baseelement.GetAttribute("Offset").ToUpper();
                if (offsettext == "DOUBLE")
                {
                    m_DoubleFlag = true;
                }
                else if (offsettext == "DOUBLEINT")
                {
                    m_DoubleFlag = true;
                    m_Offset = 1;
                }
                else
                {
                    m_Offset = offsettext.ToInt();
                }
            }

            if (baseelement.HasAttribute("Name"))
            {
                string varname = baseelement.GetAttribute("Name");
                int varid = dtm.BOModule.GetIdByName(DATASET.DSGLOBAL, varname);
                if (varid > 0)
                {
                    m_ValidationObject = dtm.BOModule.GetObject(DATASET.DSGLOBAL, varid);
                }
            }
        }

        /// <summary>
        /// Only drops the control reference and reports success in both disposing modes.
        /// </summary>
        protected override bool Dispose(bool disposing)
        {
            m_ValidationObject = null;
            return true;
        }

        #endregion

        #region getting message & validation

        internal override bool Validate(ref object datavalue, Hashtable addvars)
        {
            bool validationok = false;
            // The value is compared as a float, whatever its boxed type.
            float intvalue = datavalue.ToFloat();

            if (m_DisableValueFlag && (intvalue == m_DisableValue))
            {
                validationok = true;
            }

            if (!validationok)
            {
                if (m_ValidationObject != null)
                {
                    float valueofcontrol = 0;
                    // A pending value for the control variable in addvars overrides its stored
                    // value.
                    if ((addvars != null) && addvars.ContainsKey(m_ValidationObject.Name))
                    {
                        valueofcontrol = addvars[m_ValidationObject.Name].ToFloat();
                    }
                    else
                    {
                        valueofcontrol = m_ValidationObject.Value.ToFloat();
                    }

                    if (m_DisableGreaterValueFlag && (m_DisableGreaterValue == valueofcontrol))
                    {
                        validationok = true;
                    }

                    if (!validationok)
                    {
                        // Double mode requires the value to be strictly greater than twice the
                        // control value; otherwise it is replaced with twice the control plus the
                        // offset. Example with DOUBLEINT and control 10: 20 fails and becomes 21,
                        // while 21 passes. Corrections in both modes are boxed floats.
                        if (m_DoubleFlag)
                        {
                            if (intvalue > (valueofcontrol * 2))
                            {
                                validationok = true;
                            }
                            else
                            {
                                datavalue = (valueofcontrol * 2) + m_Offset;
                            }
                        }
                        else
                        {
                            // Plain mode requires the value to be at least control plus offset, or
                            // it is replaced with that sum. Example with offset 2 and control 10:
                            // 11 becomes 12, and 12 passes.
                            if (intvalue >= (valueofcontrol + m_Offset))
                            {
                                validationok = true;
                            }
                            else
                            {
                                datavalue = valueofcontrol + m_Offset;
                            }
                        }
                    }
                }
                else
                {
                    validationok = true;
                }
            }
            return validationok;
        }

        internal override string MessageId
        {
            get
            {
                return m_MessageId;
            }
        }

        internal override string GetMessage(CWBaseDTM dtm, string variablename, object oldvalue, object newvalue)
        {
            string retresult = "";

            // Message parameters are joined with | in the order old value, variable label, control
            // variable label, offset. With no message id or no control variable the result is
            // empty.
            if ((m_MessageId != "") && (m_ValidationObject != null))
            {
                retresult = dtm.Resource.GetLabel(Consts.CLANG_SCOPE, m_MessageId, m_MessageId
                    , oldvalue + "|" + dtm.Resource.GetLabel(variablename) + "|" + dtm.Resource.GetLabel(m_ValidationObject.Name) + "|" + m_Offset, false);
            }
            return retresult;
        }
        #endregion

    }

    [ComVisible(false)]
    class ValidationRuleGreaterSwitch : ValidationRule
    {
        #region members
        private CWGenericDataType m_ValidationObject;
        private CWGenericDataType m_ValidationAddObject;
        private CWGenericDataType m_SwitchObject;
        /// <summary>
        /// Defaults to 0 when SwitchValue is absent.
        /// </summary>
        private int m_SwitchValue;
        private string m_MessageId = "";

        #endregion

        #region constructing/destructing

        /// <summary>
        /// Reads the optional attributes of a GREATERSWITCH element; a missing attribute or an
        /// unresolved name leaves the matching variable null.
        /// </summary>
        public ValidationRuleGreaterSwitch(CWTracer tracer, CWBaseDTM dtm, XmlElement baseelement)
            : base(tracer)
        {
            if (baseelement.HasAttribute("SwitchValue"))
            {
                m_SwitchValue = baseelement.GetAttribute("SwitchValue").ToInt();
            }

            if (baseelement.HasAttribute("Message"))
            {
                m_MessageId = baseelement.GetAttribute("Message");
            }

            string varname;
            int varid;
            // Reference variables are looked up by name in the global dataset, and only positive
            // ids are used.
            if (baseelement.HasAttribute("SwitchName"))
            {
                varname = baseelement.GetAttribute("SwitchName");
                varid = dtm.BOModule.GetIdByName(DATASET.DSGLOBAL, varname);
                if (varid > 0)
                {
                    m_SwitchObject = dtm.BOModule.GetObject(DATASET.DSGLOBAL, varid);
                }
            }

            if (baseelement.HasAttribute("ValidationName"))
            {
                varname = baseelement.GetAttribute("ValidationName");
                varid = dtm.BOModule.GetIdByName(DATASET.DSGLOBAL, varname);
                if (varid > 0)
                {
                    m_ValidationObject = dtm.BOModule.GetObject(DATASET.DSGLOBAL, varid);
                }
            }

            if (baseelement.HasAttribute("ValidationNameAdd"))
            {
                varname = baseelement.GetAttribute("ValidationNameAdd");
                varid = dtm.BOModule.GetIdByName(DATASET.DSGLOBAL, varname);
                if (varid > 0)
                {
                    m_ValidationAddObject = dtm.BOModule.GetObject(DATASET.DSGLOBAL, varid);
                }
            }
        }

        protected override bool Dispose(bool disposing)
        {
            m_ValidationObject = null;
            m_ValidationAddObject = null;
            m_SwitchObject = null;
            return true;
        }

        #endregion

        #region  validation & messages

        internal override bool Validate(ref object datavalue, Hashtable addvars)
        {
            bool validationok = false;
            float intvalue = 0;
            int switchvalue = 0;

            // check switch value
            if (m_SwitchObject != null)
            {
                // The rule applies only while the switch variable, pending value first, equals
                // m_SwitchValue; any other switch value passes at once. Without a switch variable
                // the rule always applies.
                if ((addvars != null) && addvars.ContainsKey(m_SwitchObject.Name))
                {
                    switchvalue = addvars[m_SwitchObject.Name].ToInt();
                }
                else
                {
                    switchvalue = m_SwitchObject.Int;
                }
                if (switchvalue != m_SwitchValue)
                {
                    validationok = true;
                }
            }

            // check variable value against variable in control object
            if (!validationok)
            {
                // Without a control variable, validationok stays false, so an active rule then
                // fails. Unlike the plain comparison rules, this rule never corrects datavalue.
                if (m_ValidationObject != null)
                {
                    intvalue = datavalue.ToFloat();
                    float valueofcontrol = 0;

                    if ((addvars != null) && addvars.ContainsKey(m_ValidationObject.Name))
                    {
                        valueofcontrol = addvars[m_ValidationObject.Name].ToFloat();
                    }
                    else
                    {
                        valueofcontrol = m_ValidationObject.Float;
                    }

                    // The optional second variable is added to the limit. Example: control 10 plus
                    // added 5 gives a limit of 15, so 14 fails and 15 passes.
                    if (m_ValidationAddObject != null)
                    {
                        float valueadd = 0;

                        if ((addvars != null) && addvars.ContainsKey(m_ValidationAddObject.Name))
                        {
                            valueadd = addvars[m_ValidationAddObject.Name].ToFloat();
                        }
                        else
                        {
                            valueadd = m_ValidationAddObject.Float;
                        }

                        valueofcontrol += valueadd;
                    }
                    if (intvalue >= valueofcontrol)
                    {
                        validationok = true;
                    }
                }
            }
            return validationok;
        }

        internal override string MessageId
        {
            get
            {
                return m_MessageId;
            }
        }

        internal override string GetMessage(CWBaseDTM dtm, string variablename, object oldvalue, object newvalue)
        {
            string retresult = "";

            // Same parameter string as the plain greater rule, but without an offset.
            if ((m_MessageId != "") && (m_ValidationObject != null))
            {
                retresult = dtm.Resource.GetLabel(Consts.CLANG_SCOPE, m_MessageId, m_MessageId
                    , oldvalue + "|" + dtm.Resource.GetLabel(variablename) + "|" + dtm.Resource.GetLabel(m_ValidationObject.Name), false);
            }
            return retresult;
        }

        #endregion
    }

    [ComVisible(false)]
    class ValidationRuleLesser : ValidationRule
    {
        #region members
        private CWGenericDataType m_ValidationObject;
        private int m_Offset = 0;
        private bool m_HalfFlag = false;
        private bool m_DisableValueFlag = false;
        private float m_DisableValue = 0;
        private bool m_DisableLesserValueFlag = false;
        private float m_DisableLesserValue = 0;
        /// <summary>
        /// Set by HALFINT, which makes the half comparison run on integers.
        /// </summary>
        private bool m_IntFlag = false;
        private string m_MessageId = "";

        #endregion

        #region constructing/destructing

        /// <summary>
        /// Reads the optional attributes of a LESSER element. Absent attributes keep the field
        /// defaults, which leave both disable checks off and the offset at 0.
        /// </summary>
        public ValidationRuleLesser(CWTracer tracer, CWBaseDTM dtm, XmlElement baseelement)
            : base(tracer)
        {
            string offsettext = "";
            if (baseelement.HasAttribute("Disable"))
            {
                m_DisableValue = baseelement.GetAttribute("Disable").ToInt();
                m_DisableValueFlag = true;
            }

            if (baseelement.HasAttribute("DisableLesser"))
            {
                m_DisableLesserValue = baseelement.GetAttribute("DisableLesser").ToInt();
                m_DisableLesserValueFlag = true;
            }

            if (baseelement.HasAttribute("Message"))
            {
                m_MessageId = baseelement.GetAttribute("Message");
            }

            if (baseelement.HasAttribute("Offset"))
            {
                // Unlike the greater rule, the offset text is matched case-sensitively, so only
                // upper-case HALF and HALFINT select half mode.
                offsettext = baseelement.GetAttribute("Offset");
                if (offsettext == "HALF")
                {
                    m_HalfFlag = true;
                }
                else if (offsettext == "HALFINT")
                {
                    m_HalfFlag = true;
                    m_IntFlag = true;
                }
                else
                {
                    m_Offset = offsettext.ToInt();
                }
            }

            if (baseelement.HasAttribute("Name"))
            {
                string varname = baseelement.GetAttribute("Name");
                int varid = dtm.BOModule.GetIdByName(DATASET.DSGLOBAL, varname);
                if (varid > 0)
                {
                    m_ValidationObject = dtm.BOModule.GetObject(DATASET.DSGLOBAL, varid);
                }
            }
        }

        protected override bool Dispose(bool disposing)
        {
            m_ValidationObject = null;
            return true;
        }

        #endregion

        #region validation & messages

        internal override bool Validate(ref object datavalue, Hashtable addvars)
        {
            bool validationok = false;
            float intvalue = datavalue.ToFloat();

            if (m_DisableValueFlag && (intvalue == m_DisableValue))
            {
                validationok = true;
            }

            if (!validationok)
            {
                if (m_ValidationObject != null)
                {
                    float valueofcontrol = 0;

                    if ((addvars != null) && addvars.ContainsKey(m_ValidationObject.Name))
                    {
                        valueofcontrol = addvars[m_ValidationObject.Name].ToFloat();
                    }
                    else
                    {
                        valueofcontrol = m_ValidationObject.Value.ToFloat();
                    }

                    // The rule is switched off while the control variable equals DisableLesser.
                    if (m_DisableLesserValueFlag && (m_DisableLesserValue == valueofcontrol))
                    {
                        validationok = true;
                    }

                    if (!validationok)
                    {
                        if (m_HalfFlag)
                        {
                            if (!m_IntFlag)
                            {
                                // HALF requires the value to be strictly below half the control;
                                // otherwise it becomes that half, as a boxed float.
                                if (intvalue < (valueofcontrol / 2))
                                {
                                    validationok = true;
                                }
                                else
                                {
                                    datavalue = (valueofcontrol / 2);
                                }
                            }
                            else
                            {
                                // HALFINT converts both numbers with ToInt and corrects to a boxed
                                // int. For a non-negative control, the limit is the largest
                                // integer strictly below half of it. Control 10 allows at most 4,
                                // so 5 becomes 4; control 11 allows at most 5 through integer
                                // division 11 / 2 = 5, so 6 becomes 5.
                                int valueofcontrolint = valueofcontrol.ToInt();
                                int intvalueofvalue = intvalue.ToInt();
                                if (valueofcontrolint % 2 == 0)
                                {
                                    if (intvalueofvalue < (valueofcontrolint / 2))
                                    {
                                        validationok = true;
                                    }
                                    else
                                    {
                                        datavalue = valueofcontrolint / 2 - 1;
                                    }
                                }
                                else
                                {
                                    if (intvalueofvalue <= (valueofcontrolint / 2))
                                    {
                                        validationok = true;
                                    }
                                    else
                                    {
                                        datavalue = valueofcontrolint / 2;
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Plain mode requires the value not to exceed control minus offset, or
                            // it becomes that difference as a boxed float. Example with offset 3
                            // and control 10: 8 becomes 7.
                            if (intvalue <= (valueofcontrol - m_Offset))
                            {
                                validationok = true;
                            }
                            else
                            {
                                datavalue = valueofcontrol - m_Offset;
                            }
                        }
                    }
                }
                else
                {
                    // Without a control variable the rule passes.
                    validationok = true;
                }
            }
            return validationok;
        }

        internal override string MessageId
        {
            get
            {
                return m_MessageId;
            }
        }

        internal override string GetMessage(CWBaseDTM dtm, string variablename, object oldvalue, object newvalue)
        {
            string retresult = "";

            // Parameters are old value, variable label, control label and offset; the offset stays
            // 0 in both half modes.
            if ((m_MessageId != "") && (m_ValidationObject != null))
            {
                retresult = dtm.Resource.GetLabel(Consts.CLANG_SCOPE, m_MessageId, m_MessageId
                    , oldvalue + "|" + dtm.Resource.GetLabel(variablename) + "|" + dtm.Resource.GetLabel(m_ValidationObject.Name) + "|" + m_Offset, false);
            }
            return retresult;
        }
        #endregion

    }

    [ComVisible(false)]
    class ValidationRuleLesserSwitch : ValidationRule
    {
        #region members
        private CWGenericDataType m_ValidationObject;
        /// <summary>
        /// Optional variable subtracted from the control value to form the upper limit.
        /// </summary>
        private CWGenericDataType m_ValidationDiffObject;
        private CWGenericDataType m_SwitchObject;
        private int m_SwitchValue;
        private string m_MessageId = "";

        #endregion

        #region constructing/destructing

        /// <summary>
        /// Reads the optional attributes of a LESSERSWITCH element; a missing attribute or an
        /// unresolved name leaves the matching variable null.
        /// </summary>
        public ValidationRuleLesserSwitch(CWTracer tracer, CWBaseDTM dtm, XmlElement baseelement)
            : base(tracer)
        {
            if (baseelement.HasAttribute("SwitchValue"))
            {
                m_SwitchValue = baseelement.GetAttribute("SwitchValue").ToInt();
            }

            if (baseelement.HasAttribute("Message"))
            {
                m_MessageId = baseelement.GetAttribute("Message");
            }

            string varname;
            int varid;
            if (baseelement.HasAttribute("SwitchName"))
            {
                varname = baseelement.GetAttribute("SwitchName");
                varid = dtm.BOModule.GetIdByName(DATASET.DSGLOBAL, varname);
                if (varid > 0)
                {
                    m_SwitchObject = dtm.BOModule.GetObject(DATASET.DSGLOBAL, varid);
                }
            }

            if (baseelement.HasAttribute("ValidationName"))
            {
                varname = baseelement.GetAttribute("ValidationName");
                varid = dtm.BOModule.GetIdByName(DATASET.DSGLOBAL, varname);
                if (varid > 0)
                {
                    m_ValidationObject = dtm.BOModule.GetObject(DATASET.DSGLOBAL, varid);
                }
            }

            if (baseelement.HasAttribute("ValidationNameDiff"))
            {
                varname = baseelement.GetAttribute("ValidationNameDiff");
                varid = dtm.BOModule.GetIdByName(DATASET.DSGLOBAL, varname);
                if (varid > 0)
                {
                    m_ValidationDiffObject = dtm.BOModule.GetObject(DATASET.DSGLOBAL, varid);
                }
            }
        }

        protected override bool Dispose(bool disposing)
        {
            m_ValidationObject = null;
            m_ValidationDiffObject = null;
            m_SwitchObject = null;
            return true;
        }

        #endregion

        #region validation & messages

        internal override bool Validate(ref object datavalue, Hashtable addvars)
        {
            bool validationok = false;
            float intvalue = 0;
            int switchvalue = 0;
            // check switch value
            if (m_SwitchObject != null)
            {
                // As in the greater switch rule, the check runs only while the switch variable,
                // pending value first, equals m_SwitchValue.
                if ((addvars != null) && addvars.ContainsKey(m_SwitchObject.Name))
                {
                    switchvalue = addvars[m_SwitchObject.Name].ToInt();
                }
                else
                {
                    switchvalue = m_SwitchObject.Int;
                }
                if (switchvalue != m_SwitchValue)
                {
                    validationok = true;
                }
            }

            // check variable value against variable in control object
            if (!validationok)
            {
                if (m_ValidationObject != null)
                {
                    // The value must not exceed control minus the optional diff variable. Example
                    // with control 20 and diff 5: 15 passes and 16 fails. Nothing is corrected,
                    // and a missing control variable leaves the result false.
                    intvalue = datavalue.ToFloat();
                    float valueofcontrol = 0;

                    if ((addvars != null) && addvars.ContainsKey(m_ValidationObject.Name))
                    {
                        valueofcontrol = addvars[m_ValidationObject.Name].ToFloat();
                    }
                    else
                    {
                        valueofcontrol = m_ValidationObject.Float;
                    }

                    if (m_ValidationDiffObject != null)
                    {
                        float valueadd = 0;

                        if ((addvars != null) && addvars.ContainsKey(m_ValidationDiffObject.Name))
                        {
                            valueadd = addvars[m_ValidationDiffObject.Name].ToFloat();
                        }
                        else
                        {
                            valueadd = m_ValidationDiffObject.Float;
                        }

                        valueofcontrol -= valueadd;
                    }
                    if (intvalue <= valueofcontrol)
                    {
                        validationok = true;
                    }
                }
            }
            return validationok;
        }

        internal override string MessageId
        {
            get
            {
                return m_MessageId;
            }
        }


        internal override string GetMessage(CWBaseDTM dtm, string variablename, object oldvalue, object newvalue)
        {
            string retresult = "";

            // Message parameters carry no offset, unlike the plain lesser rule.
            if ((m_MessageId != "") && (m_ValidationObject != null))
            {
                retresult = dtm.Resource.GetLabel(Consts.CLANG_SCOPE, m_MessageId, m_MessageId
                    , oldvalue + "|" + dtm.Resource.GetLabel(variablename) + "|" + dtm.Resource.GetLabel(m_ValidationObject.Name), false);
            }
            return retresult;
        }
        #endregion
    }
}
