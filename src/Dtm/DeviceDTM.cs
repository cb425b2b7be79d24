/*
 * Exposes a device's business-object variables to an FDT frame as XML item lists. GetItemList,
 * Read and Write answer directly from the instance data list. ItemListRequest, ReadRequest and
 * WriteRequest work on the device data list through queued jobs. Each queued request records its
 * invoke id in a shared cancel map, and its job handler builds the XML, checks that map, and
 * reports through the container's IDtmSingleDeviceDataAccessEvents callbacks unless the request
 * was cancelled. The container used for those callbacks is captured when the frame sets the
 * environment, so asynchronous responses depend on that call having happened first.
 */
namespace SELBERO.DTM.Dtm

{
    using CodeWrights.JobManager;
    using CWBaseDefinitions;
    using SELBERO.DTM.BusinessObject;
    using SELBERO.DTM.General;
    using SELBERO.DTM.SingleDataAccess;
    using SELBERO.DTM.SingleDataAccess.Data;
    using Jigfdt.Fdt100;
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Xml;

    /// <summary>
    /// Visible to COM callers. The class is abstract, so concrete device DTMs derive from it and
    /// may override ReadRequest and GetUserDefinedBusAddressInfo.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    public abstract class DeviceDTM : CWGenericBase.CWDeviceDTM, IBaseDtmAccess
    {
        /// <summary>
        /// Set only in HandleIDtm2_Environment2 and null before that. While it is null, the job
        /// handlers find no event interface and return false without sending any response.
        /// </summary>
        private IFdtContainer m_FdtContainer;
        /// <summary>
        /// Pending asynchronous requests keyed by invoke id, where the value is the cancel flag.
        /// Request methods insert false, CancelRequest flips it to true, and each job handler
        /// removes the entry and stays silent when the flag is true or the entry is gone. Every
        /// access locks this dictionary because request, cancel and job-handler calls can
        /// interleave.
        /// </summary>
        private Dictionary<string, bool> m_JobList = new Dictionary<string, bool>();

        public DeviceDTM()
        {
        }

        protected override void HandleIDtm2_Environment2(string systemTag, IFdtContainer container, string frameinfo)
        {
            // The base class handles the environment first; the container is kept afterwards so
            // later jobs can cast it to IDtmSingleDeviceDataAccessEvents.
            base.HandleIDtm2_Environment2(systemTag, container, frameinfo);
            m_FdtContainer = container;
        }

        /// <summary>
        /// Release preparation is not done inline: the base release logic is queued as a job. The
        /// returned value only says whether queuing succeeded, not whether the release itself
        /// succeeded.
        /// </summary>
        protected override bool HandleIDtm_PrepareToRelease()
        {
            return base.JobManager.QueueJob(new clsAsyncJob(0, "PrepareToReleaseJob", new delAsyncJobExecute(this.JobManager_PrepareToRelease)));
        }

        /// <summary>
        /// Job body for PrepareToRelease. It runs the base handler and turns any exception into
        /// false, so the job manager gets a result instead of an exception.
        /// </summary>
        private bool JobManager_PrepareToRelease(clsAsyncJob Job, bool bSynchronous)
        {
            bool bRet = false;
            try
            {
                bRet = base.HandleIDtm_PrepareToRelease();
            }
            catch (Exception)
            {
            }
            return bRet;
        }

        /// <summary>
        /// Prefers the business object's language list when BOModule is a BaseBo. It falls back to
        /// the base DTM lookup when BOModule is null, is not a BaseBo, or the lookup leaves the
        /// string empty. For example, a langId missing from the BO list but known to the base
        /// returns the base's text.
        /// </summary>
        public override string GetLangStringFromLangId(int langId)
        {
            string langString = "";
            if (base.BOModule != null)
            {
                BaseBo baseBo = base.BOModule as BaseBo;
                if (baseBo != null)
                {
                    langString = baseBo.LanguageList.GetLangStringFromLangId(langId);
                }
            }
            if (langString == "")
            {
                langString = base.GetLangStringFromLangId(langId);
            }
            return langString;
        }

        /// <summary>
        /// Returns an empty string by default; derived DTMs override it to supply their own bus
        /// address text.
        /// </summary>
        public virtual string GetUserDefinedBusAddressInfo()
        {
            return "";
        }

        /// <summary>
        /// Read-only access to the container stored by HandleIDtm2_Environment2.
        /// </summary>
        public IFdtContainer FDTContainer
        {
            get
            {
                return m_FdtContainer;
            }
        }

        /// <summary>
        /// Builds the item-info document synchronously from the instance data list, writing one
        /// entry per dictionary pair in enumeration order. The cast to BaseBo throws when BOModule
        /// is null or of another type, and nothing here catches that.
        /// </summary>
        public string GetItemList()
        {
            string sXML = "";
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Indent = true;
            settings.ConformanceLevel = ConformanceLevel.Document;
            using (StringWriter stringWriter = new StringWriter())
            {
                using (XmlWriter writer = XmlWriter.Create(stringWriter, settings))
                {
                    // The root FDT element sits in the schema namespace. The next line declares
                    // the fdt prefix through the xmlns namespace, so fdt-prefixed names written
                    // inside resolve to CNS_DATATYPES.
                    writer.WriteStartElement("FDT", "x-schema:DTMItemListSchema.xml");
                    writer.WriteAttributeString("fdt", "http://www.w3.org/2000/xmlns/", FDTDataTypeBase.CNS_DATATYPES);
                    writer.WriteStartElement("DtmItemInfoList");
                    foreach (KeyValuePair<string, DtmItemInfo> item in ((BaseBo)base.BOModule).InstanceDataInfoList)
                    {
                        item.Value.AddXmlInfo(writer);
                    }
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                }
                // Read only after the XmlWriter's using block has disposed it. Disposal flushes
                // the writer; reading earlier could return a truncated document.
                sXML = stringWriter.ToString();
            }
            return sXML;
        }

        /// <summary>
        /// Synchronous read against the instance data list. It collects every fdt:id in document
        /// order, keeping duplicates, then writes one item or error element per id. It returns an
        /// empty string when no id was collected, whether the input was empty, malformed or had no
        /// matching elements.
        /// </summary>
        public string Read(string itemSelectionList)
        {
            string result = "";
            List<string> itemIds = new List<string>();
            Dictionary<string, DtmItemInfo> itemInfos = ((BaseBo)base.BOModule).InstanceDataInfoList;
            try
            {
                // Parse or query failures are swallowed, leaving itemIds with whatever was
                // collected before the failure.
                CWGenericBase.XmlSeeker seeker = new CWGenericBase.XmlSeeker(itemSelectionList);
                // Only DtmItemSelection elements under FDT/DtmItemSelectionList count. Selections
                // without an fdt:id attribute are skipped silently.
                XmlNodeList nodes = seeker.SelectNodes("//x:FDT/x:DtmItemSelectionList/x:DtmItemSelection");
                foreach (XmlElement element in nodes)
                {
                    if (element.HasAttribute("fdt:id"))
                    {
                        itemIds.Add(element.Attributes["fdt:id"].Value);
                    }
                }
            }
            catch (Exception)
            {
            }
            if (itemIds.Count > 0)
            {
                XmlWriterSettings settings = new XmlWriterSettings();
                settings.Indent = true;
                settings.ConformanceLevel = ConformanceLevel.Document;
                using (StringWriter stringWriter = new StringWriter())
                {
                    using (XmlWriter writer = XmlWriter.Create(stringWriter, settings))
                    {
                        writer.WriteStartElement("FDT", "x-schema:DTMItemListSchema.xml");
                        writer.WriteAttributeString("fdt", "http://www.w3.org/2000/xmlns/", FDTDataTypeBase.CNS_DATATYPES);
                        writer.WriteStartElement("DtmItemList");
                        foreach (string itemId in itemIds)
                        {
                            // An unknown id does not abort the read; it gets its own error entry,
                            // so the response has one child per requested id. For example,
                            // selecting A, X, A with only A known yields item A, error X, item A.
                            if (itemInfos.ContainsKey(itemId))
                            {
                                DtmItemInfo info = itemInfos[itemId];
                                // BOModule is passed with an as-cast, so this argument is null
                                // when BOModule is not a BaseBo.
                                info.AddXmlItem(writer, base.BOModule as BaseBo);
                            }
                            else
                            {
                                DtmItemInfo.AddXmlError(writer, itemId, enumFDTItemErrorDescription.Type_dtmSpecific, "Variable id not found");
                            }
                        }
                        writer.WriteEndElement();
                        writer.WriteEndElement();
                    }
                    result = stringWriter.ToString();
                }
            }
            return result;
        }

        /// <summary>
        /// Synchronous write against the instance data list, done in two passes. The first pass
        /// applies each DtmItem that has an fdt:id and pairs it with an error object, which is null
        /// on success. The second pass lists each item either with AddXmlItem or as a bad-quality
        /// fragment carrying the error. Returns an empty string when no item with an id was found.
        /// </summary>
        public string Write(string itemList)
        {
            string result = "";
            // Item1 is the item id. Item2 is its error, and null means the item passed every
            // check.
            List<General.Tuple<string, FDTDataTypeBase>> results = new List<General.Tuple<string, FDTDataTypeBase>>();
            Dictionary<string, DtmItemInfo> itemInfos = ((BaseBo)base.BOModule).InstanceDataInfoList;
            // One try surrounds the whole apply pass. Any uncaught failure, such as a child node
            // that is not an element failing the XmlElement cast, ends the pass early. Items
            // already in results are still reported, and values already written stay written.
            try
            {
                CWGenericBase.XmlSeeker seeker = new CWGenericBase.XmlSeeker(itemList);
                XmlNodeList nodes = seeker.SelectNodes("//x:FDT/x:DtmItemList/x:DtmItem");
                foreach (XmlElement element in nodes)
                {
                    FDTDataTypeBase error;
                    if (element.HasAttribute("fdt:id"))
                    {
                        // Reset for each element, so an error from one item never carries over to
                        // the next.
                        error = null;
                        string itemId = element.Attributes["fdt:id"].Value;
                        if (itemInfos.ContainsKey(itemId))
                        {
                            DtmItemInfo info = itemInfos[element.Attributes["fdt:id"].Value];
                            // Read-only variables are rejected with an error and the business
                            // object is not touched.
                            if (info.WriteAccess)
                            {
                                // Fetched only to learn the target data type for NumberData. If
                                // GetObject returns null, the DataType access throws inside the
                                // inner try and is reported as Invalid value.
                                CWGenericBase.CWGenericDataType dataObject = base.BOModule.GetObject(info.Dataset, info.VarId);
                                // Only the first Variant child is used, because of the break after
                                // it. Within it, every switch case sets bHasValue, so only the
                                // first value element is examined.
                                foreach (XmlElement child in element.ChildNodes)
                                {
                                    if (child.LocalName == "Variant")
                                    {
                                        foreach (XmlElement valueElement in child.ChildNodes)
                                        {
                                            bool bHasValue = false;
                                            object value = null;
                                            try
                                            {
                                                switch (valueElement.LocalName)
                                                {
                                                    // Parsing depends on the target type. A REAL target
                                                    // parses a float with the invariant culture, so
                                                    // number="12.5" becomes 12.5f in any locale. Any
                                                    // other target parses an Int32 with the current
                                                    // culture, so "12.5" or "3000000000" throws and
                                                    // becomes an Invalid value error.
                                                    case "NumberData":
                                                        bHasValue = true;
                                                        if (dataObject.DataType == DATATYPES.DATATYPE_REAL)
                                                        {
                                                            value = Convert.ToSingle(valueElement.Attributes["number"].Value, CultureInfo.InvariantCulture);
                                                        }
                                                        else
                                                        {
                                                            value = Convert.ToInt32(valueElement.Attributes["number"].Value);
                                                        }
                                                        break;

                                                    // If the string attribute is missing, the indexer
                                                    // yields null and the .Value access throws, which
                                                    // the catch below reports as Invalid value.
                                                    case "StringData":
                                                        bHasValue = true;
                                                        value = valueElement.Attributes["string"].Value;
                                                        break;

                                                    // Unrecognized value element names are rejected.
                                                    // bHasValue is still set, so the scan stops at this
                                                    // element.
                                                    default:
                                                        bHasValue = true;
                                                        error = new FDTDataTypeItemError(new FDTDataTypeItemErrorDescription(enumFDTItemErrorDescription.Type_invalidValue, "Invalid value"));
                                                        break;
                                                }
                                            }
                                            catch (Exception)
                                            {
                                                error = new FDTDataTypeItemError(new FDTDataTypeItemErrorDescription(enumFDTItemErrorDescription.Type_invalidValue, "Invalid value"));
                                            }
                                            // The value is written only when one was parsed; on
                                            // any error value stays null and the BO is untouched.
                                            // The break ends the scan of value elements either
                                            // way.
                                            if (bHasValue)
                                            {
                                                if (value != null)
                                                {
                                                    base.BOModule.WriteGUIValue(info.Dataset, info.VarId, value);
                                                }
                                                break;
                                            }
                                        }
                                        // Leaves the child loop after the first Variant. A Variant
                                        // with no value elements leaves error null, so the item is
                                        // reported as successful even though nothing was written.
                                        break;
                                    }
                                }
                            }
                            else
                            {
                                error = new FDTDataTypeItemError(new FDTDataTypeItemErrorDescription(enumFDTItemErrorDescription.Type_dtmSpecific, "Variable is readonly"));
                            }
                        }
                        else
                        {
                            error = new FDTDataTypeItemError(new FDTDataTypeItemErrorDescription(enumFDTItemErrorDescription.Type_dtmSpecific, "Variable id not found"));
                        }
                        // Only elements carrying an fdt:id get a results entry; elements without
                        // one produce no response entry.
                        results.Add(new General.Tuple<string, FDTDataTypeBase>(itemId, error));
                    }
                }
            }
            catch (Exception)
            {
            }
            if (results.Count > 0)
            {
                XmlWriterSettings settings = new XmlWriterSettings();
                settings.Indent = true;
                settings.ConformanceLevel = ConformanceLevel.Document;
                using (StringWriter stringWriter = new StringWriter())
                {
                    using (XmlWriter writer = XmlWriter.Create(stringWriter, settings))
                    {
                        writer.WriteStartElement("FDT", "x-schema:DTMItemListSchema.xml");
                        writer.WriteAttributeString("fdt", "http://www.w3.org/2000/xmlns/", FDTDataTypeBase.CNS_DATATYPES);
                        writer.WriteStartElement("DtmItemList");
                        foreach (General.Tuple<string, FDTDataTypeBase> itemResult in results)
                        {
                            // A null error is only possible when the id was found in itemInfos
                            // during the first pass, which is why the indexer below is used
                            // without a ContainsKey check.
                            if (itemResult.Item2 == null)
                            {
                                DtmItemInfo resultInfo = itemInfos[itemResult.Item1];
                                resultInfo.AddXmlItem(writer, base.BOModule as BaseBo);
                            }
                            else
                            {
                                // Failed items are written as a fragment with bad quality and the
                                // stored error object.
                                DtmItemInfo.AddXmlFragment(writer, itemResult.Item1, enumFDTQualityBits.Type_bad, itemResult.Item2);
                            }
                        }
                        writer.WriteEndElement();
                        writer.WriteEndElement();
                    }
                    result = stringWriter.ToString();
                }
            }
            return result;
        }

        /// <summary>
        /// Marks a pending request as cancelled and returns true. It returns false when the id is
        /// unknown: never queued, already completed, or removed after a failed queue. Cancelling
        /// does not stop the job; it only suppresses the final callback.
        /// </summary>
        public bool CancelRequest(string invokeId)
        {
            bool bRet = false;
            lock (m_JobList)
            {
                if (m_JobList.ContainsKey(invokeId))
                {
                    m_JobList[invokeId] = true;
                    bRet = true;
                }
            }
            return bRet;
        }

        /// <summary>
        /// Registers the invoke id as not cancelled before queuing, so a CancelRequest arriving
        /// while the job waits or runs finds it. Reusing an id that is still pending resets its
        /// cancel flag to false.
        /// </summary>
        public void ItemListRequest(string invokeId)
        {
            lock (m_JobList)
            {
                m_JobList[invokeId] = false;
            }
            // If the job manager refuses the job, the entry is removed and the container gets an
            // immediate empty response instead of waiting for a callback that will never come.
            if (!base.JobManager.QueueJob(new AsyncJob(0, "IDtmSingleDeviceDataAccess_ItemListRequest", new delAsyncJobExecute(this.JobManager_ItemListRequest), invokeId)))
            {
                lock (m_JobList)
                {
                    if (m_JobList.ContainsKey(invokeId))
                    {
                        m_JobList.Remove(invokeId);
                    }
                }
                IDtmSingleDeviceDataAccessEvents events = this.FDTContainer as IDtmSingleDeviceDataAccessEvents;
                if (events != null)
                {
                    events.OnItemListResponse(invokeId, "");
                }
            }
        }

        /// <summary>
        /// Job body for ItemListRequest, taking the invoke id from JobData's ToString. It lists the
        /// device data list, not the instance list that GetItemList uses, then consults m_JobList
        /// before calling back. Returns true once the request is handled, cancelled or not. Returns
        /// false when the job is not an AsyncJob, JobData is null, the container lacks the event
        /// interface, or an exception escapes.
        /// </summary>
        private bool JobManager_ItemListRequest(clsAsyncJob Job, bool bSynchronous)
        {
            bool bRet = false;
            try
            {
                AsyncJob asyncJob = Job as AsyncJob;
                if (asyncJob != null)
                {
                    if (asyncJob.JobData != null)
                    {
                        if (FDTContainer is IDtmSingleDeviceDataAccessEvents)
                        {
                            IDtmSingleDeviceDataAccessEvents events = FDTContainer as IDtmSingleDeviceDataAccessEvents;
                            string invokeId = asyncJob.JobData.ToString();
                            XmlWriterSettings settings = new XmlWriterSettings();
                            settings.Indent = true;
                            settings.ConformanceLevel = ConformanceLevel.Document;
                            using (StringWriter stringWriter = new StringWriter())
                            {
                                try
                                {
                                    using (XmlWriter writer = XmlWriter.Create(stringWriter, settings))
                                    {
                                        writer.WriteStartElement("FDT", "x-schema:DTMItemListSchema.xml");
                                        writer.WriteAttributeString("fdt", "http://www.w3.org/2000/xmlns/", FDTDataTypeBase.CNS_DATATYPES);
                                        writer.WriteStartElement("DtmItemInfoList");
                                        foreach (KeyValuePair<string, DtmItemInfo> item in ((BaseBo)base.BOModule).DeviceDataInfoList)
                                        {
                                            item.Value.AddXmlInfo(writer);
                                        }
                                        writer.WriteEndElement();
                                        writer.WriteEndElement();
                                    }
                                }
                                catch (Exception)
                                {
                                    // The XmlWriter's using block has already disposed and flushed
                                    // the writer when this catch runs, so clearing here removes
                                    // everything it wrote. The response becomes an empty string
                                    // rather than a truncated document.
                                    stringWriter.GetStringBuilder().Clear();
                                }
                                bool bCancel = false;
                                lock (m_JobList)
                                {
                                    // Removing the entry ends the request, so a later
                                    // CancelRequest for this id returns false. A missing entry is
                                    // treated as cancelled. For example, if one invoke id was
                                    // queued twice, the first job removes the entry and the second
                                    // job stays silent.
                                    if (m_JobList.ContainsKey(invokeId))
                                    {
                                        bCancel = m_JobList[invokeId];
                                        m_JobList.Remove(invokeId);
                                    }
                                    else
                                    {
                                        bCancel = true;
                                    }
                                }
                                if (!bCancel)
                                {
                                    events.OnItemListResponse(invokeId, stringWriter.ToString());
                                }
                            }
                            bRet = true;
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            return bRet;
        }

        /// <summary>
        /// Uses the same register, queue and fall-back steps as ItemListRequest, carrying the
        /// invoke id and the selection XML as a tuple. It is virtual, so derived DTMs can replace
        /// the whole asynchronous read.
        /// </summary>
        public virtual void ReadRequest(string invokeId, string itemSelectionList)
        {
            lock (m_JobList)
            {
                m_JobList[invokeId] = false;
            }
            if (!base.JobManager.QueueJob(new AsyncJob(0, "IDtmSingleDeviceDataAccess_ReadRequest", new delAsyncJobExecute(this.JobManager_ReadRequest), new General.Tuple<string, string>(invokeId, itemSelectionList))))
            {
                lock (m_JobList)
                {
                    if (m_JobList.ContainsKey(invokeId))
                    {
                        m_JobList.Remove(invokeId);
                    }
                }
                IDtmSingleDeviceDataAccessEvents events = this.FDTContainer as IDtmSingleDeviceDataAccessEvents;
                if (events != null)
                {
                    events.OnReadResponse(invokeId, "");
                }
            }
        }

        /// <summary>
        /// Job body for ReadRequest. It parses and writes like Read, but against the device data
        /// list, and turns build failures into an empty response. It then runs the same
        /// cancellation check as the other job handlers.
        /// </summary>
        private bool JobManager_ReadRequest(clsAsyncJob Job, bool bSynchronous)
        {
            bool bRet = false;
            try
            {
                AsyncJob asyncJob = Job as AsyncJob;
                if (asyncJob != null)
                {
                    if ((asyncJob.JobData != null) && (asyncJob.JobData is General.Tuple<string, string>))
                    {
                        if (FDTContainer is IDtmSingleDeviceDataAccessEvents)
                        {
                            General.Tuple<string, string> request = asyncJob.JobData as General.Tuple<string, string>;
                            string invokeId = request.Item1;
                            string itemSelectionList = request.Item2;
                            IDtmSingleDeviceDataAccessEvents events = FDTContainer as IDtmSingleDeviceDataAccessEvents;
                            List<string> itemIds = new List<string>();
                            Dictionary<string, DtmItemInfo> itemInfos = ((BaseBo)base.BOModule).DeviceDataInfoList;
                            try
                            {
                                CWGenericBase.XmlSeeker seeker = new CWGenericBase.XmlSeeker(itemSelectionList);
                                XmlNodeList nodes = seeker.SelectNodes("//x:FDT/x:DtmItemSelectionList/x:DtmItemSelection");
                                foreach (XmlElement element in nodes)
                                {
                                    if (element.HasAttribute("fdt:id"))
                                    {
                                        itemIds.Add(element.Attributes["fdt:id"].Value);
                                    }
                                }
                            }
                            catch (Exception)
                            {
                            }
                            string response = "";
                            try
                            {
                                // An empty or unparsable selection gives an empty response string,
                                // which is still delivered unless cancelled.
                                if (itemIds.Count > 0)
                                {
                                    XmlWriterSettings settings = new XmlWriterSettings();
                                    settings.Indent = true;
                                    settings.ConformanceLevel = ConformanceLevel.Document;
                                    using (StringWriter stringWriter = new StringWriter())
                                    {
                                        using (XmlWriter writer = XmlWriter.Create(stringWriter, settings))
                                        {
                                            writer.WriteStartElement("FDT", "x-schema:DTMItemListSchema.xml");
                                            writer.WriteAttributeString("fdt", "http://www.w3.org/2000/xmlns/", FDTDataTypeBase.CNS_DATATYPES);
                                            writer.WriteStartElement("DtmItemList");
                                            foreach (string itemId in itemIds)
                                            {
                                                if (itemInfos.ContainsKey(itemId))
                                                {
                                                    DtmItemInfo info = itemInfos[itemId];
                                                    info.AddXmlItem(writer, base.BOModule as BaseBo);
                                                }
                                                else
                                                {
                                                    DtmItemInfo.AddXmlError(writer, itemId, enumFDTItemErrorDescription.Type_dtmSpecific, "Variable id not found");
                                                }
                                            }
                                            writer.WriteEndElement();
                                            writer.WriteEndElement();
                                        }
                                        response = stringWriter.ToString();
                                    }
                                }
                            }
                            catch (Exception)
                            {
                                // Discards any partial document if writing fails partway.
                                response = "";
                            }
                            bool bCancel = false;
                            lock (m_JobList)
                            {
                                if (m_JobList.ContainsKey(invokeId))
                                {
                                    bCancel = m_JobList[invokeId];
                                    m_JobList.Remove(invokeId);
                                }
                                else
                                {
                                    bCancel = true;
                                }
                            }
                            // Only a request that is still registered and not flagged gets its
                            // OnReadResponse; the handler still returns true when it stays silent.
                            if (!bCancel)
                            {
                                events.OnReadResponse(invokeId, response);
                            }
                            bRet = true;
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            return bRet;
        }

        /// <summary>
        /// Queues an asynchronous write with the same invoke-id bookkeeping as ItemListRequest. If
        /// the job manager refuses it, an empty OnWriteResponse is sent at once.
        /// </summary>
        public void WriteRequest(string invokeId, string itemList)
        {
            lock (m_JobList)
            {
                m_JobList[invokeId] = false;
            }
            if (!base.JobManager.QueueJob(new AsyncJob(0, "IDtmSingleDeviceDataAccess_WriteRequest", new delAsyncJobExecute(this.JobManager_WriteRequest), new General.Tuple<string, string>(invokeId, itemList))))
            {
                lock (m_JobList)
                {
                    if (m_JobList.ContainsKey(invokeId))
                    {
                        m_JobList.Remove(invokeId);
                    }
                }
                IDtmSingleDeviceDataAccessEvents events = this.FDTContainer as IDtmSingleDeviceDataAccessEvents;
                if (events != null)
                {
                    events.OnWriteResponse(invokeId, "");
                }
            }
        }

        /// <summary>
        /// Job body for WriteRequest. It applies values to the device data list with the same
        /// per-item rules as Write: the read-only check, the first Variant's first value element,
        /// and type-dependent number parsing. It then builds the same success or bad-quality
        /// response. Values are written before the cancel flag is checked, so cancelling suppresses
        /// only the OnWriteResponse callback, not the writes.
        /// </summary>
        private bool JobManager_WriteRequest(clsAsyncJob Job, bool bSynchronous)
        {
            bool bRet = false;
            try
            {
                AsyncJob asyncJob = Job as AsyncJob;
                if (asyncJob != null)
                {
                    if ((asyncJob.JobData != null) && (asyncJob.JobData is General.Tuple<string, string>))
                    {
                        if (FDTContainer is IDtmSingleDeviceDataAccessEvents)
                        {
                            General.Tuple<string, string> request = asyncJob.JobData as General.Tuple<string, string>;
                            string invokeId = request.Item1;
                            string itemList = request.Item2;
                            IDtmSingleDeviceDataAccessEvents events = FDTContainer as IDtmSingleDeviceDataAccessEvents;
                            List<General.Tuple<string, FDTDataTypeBase>> results = new List<General.Tuple<string, FDTDataTypeBase>>();
                            Dictionary<string, DtmItemInfo> itemInfos = ((BaseBo)base.BOModule).DeviceDataInfoList;
                            try
                            {
                                CWGenericBase.XmlSeeker seeker = new CWGenericBase.XmlSeeker(itemList);
                                XmlNodeList nodes = seeker.SelectNodes("//x:FDT/x:DtmItemList/x:DtmItem");
                                // As in Write, a failure anywhere in this loop ends the apply
                                // pass, but the items already recorded are still reported.
                                foreach (XmlElement element in nodes)
                                {
                                    FDTDataTypeBase error;
                                    if (element.HasAttribute("fdt:id"))
                                    {
                                        error = null;
                                        string itemId = element.Attributes["fdt:id"].Value;
                                        if (itemInfos.ContainsKey(itemId))
                                        {
                                            DtmItemInfo info = itemInfos[itemId];
                                            if (info.WriteAccess)
                                            {
                                                // Used only for its DataType when parsing
                                                // NumberData; a null object ends up as an Invalid
                                                // value error through the inner catch.
                                                CWGenericBase.CWGenericDataType dataObject = base.BOModule.GetObject(info.Dataset, info.VarId);
                                                foreach (XmlElement child in element.ChildNodes)
                                                {
                                                    if (child.LocalName == "Variant")
                                                    {
                                                        foreach (XmlElement valueElement in child.ChildNodes)
                                                        {
                                                            bool bHasValue = false;
                                                            object value = null;
                                                            try
                                                            {
                                                                switch (valueElement.LocalName)
                                                                {
                                                                    // A REAL target parses a float with the invariant
                                                                    // culture; every other type parses an Int32 with the
                                                                    // current culture, so fractional or out-of-range
                                                                    // text becomes an Invalid value error.
                                                                    case "NumberData":
                                                                        bHasValue = true;
                                                                        if (dataObject.DataType == DATATYPES.DATATYPE_REAL)
                                                                        {
                                                                            value = Convert.ToSingle(valueElement.Attributes["number"].Value, CultureInfo.InvariantCulture);
                                                                        }
                                                                        else
                                                                        {
                                                                            value = Convert.ToInt32(valueElement.Attributes["number"].Value);
                                                                        }
                                                                        break;

                                                                    case "StringData":
                                                                        bHasValue = true;
                                                                        value = valueElement.Attributes["string"].Value;
                                                                        break;

                                                                    default:
                                                                        bHasValue = true;
                                                                        error = new FDTDataTypeItemError(new FDTDataTypeItemErrorDescription(enumFDTItemErrorDescription.Type_invalidValue, "Invalid value"));
                                                                        break;
                                                                }
                                                            }
                                                            catch (Exception)
                                                            {
                                                                error = new FDTDataTypeItemError(new FDTDataTypeItemErrorDescription(enumFDTItemErrorDescription.Type_invalidValue, "Invalid value"));
                                                            }
                                                            // A parse error leaves value null, so nothing
                                                            // reaches WriteGUIValue; the break stops after the
                                                            // first value element.
                                                            if (bHasValue)
                                                            {
                                                                if (value != null)
                                                                {
                                                                    base.BOModule.WriteGUIValue(info.Dataset, info.VarId, value);
                                                                }
                                                                break;
                                                            }
                                                        }
                                                        break;
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                error = new FDTDataTypeItemError(new FDTDataTypeItemErrorDescription(enumFDTItemErrorDescription.Type_dtmSpecific, "Variable is readonly"));
                                            }
                                        }
                                        else
                                        {
                                            error = new FDTDataTypeItemError(new FDTDataTypeItemErrorDescription(enumFDTItemErrorDescription.Type_dtmSpecific, "Variable id not found"));
                                        }
                                        // Every item that has an fdt:id is recorded with its
                                        // error, or with null when it passed every check.
                                        results.Add(new General.Tuple<string, FDTDataTypeBase>(itemId, error));
                                    }
                                }
                            }
                            catch (Exception)
                            {
                            }
                            string response = "";
                            try
                            {
                                if (results.Count > 0)
                                {
                                    XmlWriterSettings settings = new XmlWriterSettings();
                                    settings.Indent = true;
                                    settings.ConformanceLevel = ConformanceLevel.Document;
                                    using (StringWriter stringWriter = new StringWriter())
                                    {
                                        using (XmlWriter writer = XmlWriter.Create(stringWriter, settings))
                                        {
                                            writer.WriteStartElement("FDT", "x-schema:DTMItemListSchema.xml");
                                            writer.WriteAttributeString("fdt", "http://www.w3.org/2000/xmlns/", FDTDataTypeBase.CNS_DATATYPES);
                                            writer.WriteStartElement("DtmItemList");
                                            foreach (General.Tuple<string, FDTDataTypeBase> itemResult in results)
                                            {
                                                if (itemResult.Item2 == null)
                                                {
                                                    // A null error means the id was present in itemInfos
                                                    // during the first pass.
                                                    DtmItemInfo resultInfo = itemInfos[itemResult.Item1];
                                                    resultInfo.AddXmlItem(writer, base.BOModule as BaseBo);
                                                }
                                                else
                                                {
                                                    DtmItemInfo.AddXmlFragment(writer, itemResult.Item1, enumFDTQualityBits.Type_bad, itemResult.Item2);
                                                }
                                            }
                                            writer.WriteEndElement();
                                            writer.WriteEndElement();
                                        }
                                        response = stringWriter.ToString();
                                    }
                                }
                            }
                            catch (Exception)
                            {
                                response = "";
                            }
                            // Same cancellation check as the other job handlers: the entry is
                            // removed, and a true flag or a missing entry suppresses the callback.
                            bool bCancel = false;
                            lock (m_JobList)
                            {
                                if (m_JobList.ContainsKey(invokeId))
                                {
                                    bCancel = m_JobList[invokeId];
                                    m_JobList.Remove(invokeId);
                                }
                                else
                                {
                                    bCancel = true;
                                }
                            }
                            if (!bCancel)
                            {
                                events.OnWriteResponse(invokeId, response);
                            }
                            bRet = true;
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            return bRet;
        }
    }
}
