/*
 * Base business object for a device DTM. It keeps the device variables in a write dataset, plus an
 * online dataset when online variables are supported, and registers each variable through
 * AddObjectInt. That call records the variable's default, its device-variable flag, how its
 * handling follows the communication state, any extension role, and its single data access info.
 * Commands registered with AddCmd go into a key lookup and into upload, download, connect and
 * priority lists. FDT state changes switch handling and restore release values, and a parameter
 * download pushes address and tag values into the module. InitializeDataSet picks a device
 * descriptor, lets the subclass register variables, imports defaults from the descriptor's def
 * file and builds the validator, so variables must be registered before that import step.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;

using System.Runtime.InteropServices;


using CWBaseDefinitions;
using CWGenericBase;

using SELBERO.DTM.General;
using SELBERO.DTM.Cmds;
using SELBERO.DTM.Dtm;

using SELBERO.Language;
using SELBERO.DTM.DeviceDescription;
using SELBERO.DTM.Validation;
using SELBERO.DTM.Communication;
using SELBERO.DTM.SingleDataAccess;
using SELBERO.DTM.SingleDataAccess.Data;
using SELBERO.DTM.Printing;


namespace SELBERO.DTM.BusinessObject
{
	/// <summary>
	/// Holds the variable and command registries for one DTM instance, and receives transaction
	/// block callbacks to drive cyclic readers and reset request ids on the comm module.
	/// </summary>
	[ComVisible(false)]
	public class BaseBo : CWCustomBusinessObject, ITransactionCallback
	{

		/// <summary>
		/// When true an online dataset exists, and every registration and communication change also
		/// updates the online object of a variable.
		/// </summary>
		private bool m_SupportOnlineVariables;
		/// <summary>
		/// Set in the constructor from GetDeviceDescriptorList or built from the data path;
		/// disposed and nulled in OnRelease.
		/// </summary>
		private DeviceDescriptorList m_DeviceDescriptorList;
		private string m_DataPath="";

		/// <summary>
		/// Changes only on a direct switch between communication set and released, in
		/// OnStateChange.
		/// </summary>
		private bool m_IsCommunicationSet;

		/// <summary>
		/// Guards the lazy creation of m_LanguageList so concurrent first accesses build only one
		/// list.
		/// </summary>
		private object m_LockObject = new object();

		/// <summary>
		/// Maps each enumExtensionVariable role to the variable id registered for it; only the
		/// first registration of a role is stored.
		/// </summary>
		private Hashtable m_ExtensionVarHash;
		/// <summary>
		/// Names of variables registered with savedefvalue, in registration order; reset, change
		/// detection and def-file import all walk this list.
		/// </summary>
		private List<string> m_ParameterList;
		/// <summary>
		/// Variable id to name, filled for persistent variables flagged as device variables;
		/// membership makes writes and resets mark the object OBJECT_WRITTEN.
		/// </summary>
		private Hashtable m_DeviceVariableList; 
		/// <summary>
		/// Default value keyed by variable name; InitializeDataSet replaces entries with values
		/// imported from the def file.
		/// </summary>
		private Hashtable m_DefValueList;
		/// <summary>
		/// VariableDataItem entries for variables whose value or handling must change when
		/// communication is set or released.
		/// </summary>
		private ArrayList m_ResetReleaseCommunicationList;
		private DeviceDescriptor m_DeviceDescriptor;
		private ValidationParameterList m_Validator;
		/// <summary>
		/// Variable ids set by SetValidationVariables; both stay 0 until it is called.
		/// </summary>
		private int m_ValidationVariable;
		private int m_LastValidationFailVariable;

		private Hashtable m_PrintMenus;

		/// <summary>
		/// Keyed by Hashkey and, when present, also by Hashkey2, so one command can sit under two
		/// keys.
		/// </summary>
		private Dictionary<string,BaseCmd> m_CmdList;
		private ArrayList m_UploadCmdList;
		private ArrayList m_DownloadCmdList;
		private ArrayList m_ConnectCmdList;
		private List<BaseCmd> m_PriorityCmdList;

		/// <summary>
		/// Readers told to download when a read transaction block ends; the list object itself is
		/// the lock for every access.
		/// </summary>
		private ArrayList m_CyclicDataReaderList;

		/// <summary>
		/// Single data access info keyed by the variable id as a string, filled by AddObjectInt for
		/// instance and device datasets respectively.
		/// </summary>
		private Dictionary<string,DtmItemInfo> m_InstanceDataInfoList = new Dictionary<string,DtmItemInfo>();
		private Dictionary<string,DtmItemInfo> m_DeviceDataInfoList = new Dictionary<string,DtmItemInfo>();



		private SELBERO.Language.LanguageList m_LanguageList;



		/// <summary>
		/// Builds the object without an online dataset.
		/// </summary>
		public BaseBo(string datapath) : this (datapath,false)
		{
		}
		/// <summary>
		/// GetDeviceDescriptorList is virtual and runs here before any derived constructor body,
		/// and m_ParameterList and the lists created below it are still null at that point, so an
		/// override must not rely on them.
		/// </summary>
		public BaseBo(string datapath, bool supportonlinevariables)
		{
			m_CyclicDataReaderList = new ArrayList();

			m_ExtensionVarHash = new Hashtable();
			m_CmdList = new Dictionary<string,BaseCmd>();
			m_UploadCmdList = new ArrayList();
			m_DownloadCmdList = new ArrayList();
			m_ConnectCmdList = new ArrayList();
			m_PriorityCmdList = new List<BaseCmd>();
			

			m_SupportOnlineVariables = supportonlinevariables;

			m_DataPath= datapath;

			// A null result makes the list load from the data path; an empty list only shows a
			// message and construction goes on.
			m_DeviceDescriptorList = GetDeviceDescriptorList();
			if(m_DeviceDescriptorList !=null)
			{
				if (m_DeviceDescriptorList.Count==0)
				{
					System.Windows.Forms.MessageBox.Show("No device description for path <"+datapath+"> defined!");
				}
			}
			else
			{
				m_DeviceDescriptorList = new DeviceDescriptorList(datapath,null,true);
				if (m_DeviceDescriptorList.Count<=0)
				{
					System.Windows.Forms.MessageBox.Show("The device list using file <"+datapath+@"\Devicelist.xml>"+" could not be initialized!");
				}
			}

			// The write dataset always exists; the first argument is non-null only when online
			// variables are supported.
			if(m_SupportOnlineVariables==true)
			{
				SetDataSet(new CWBaseDataSet(),new CWBaseDataSet());
			}
			else
			{
				SetDataSet(null,new CWBaseDataSet());
			}

			m_ParameterList = new List<string>();
			m_DefValueList = new Hashtable();
			m_DeviceVariableList = new Hashtable();
			m_ResetReleaseCommunicationList = new ArrayList();

			m_PrintMenus = new Hashtable();
		}




		/// <summary>
		/// Creates the language list on first use under m_LockObject, so it is built once even if
		/// two threads ask at once.
		/// </summary>
		private void InitializeLanguageList()
		{
			lock(m_LockObject)
			{
				if (m_LanguageList==null)
				{
					m_LanguageList= new LanguageList(DataPath);
				}
			}
		}

		/// <summary>
		/// Subscribes to FDT state changes after base initialization; failures are traced, not
		/// rethrown.
		/// </summary>
		protected override void OnInitialized()
		{
			try
			{
				this.Tracer.TraceIn();
				base.OnInitialized ();

				//Subscribe to pac state changing
				base.DTMModule.Delegates.DelegateStateChanged += new DelegateStateChanged(this.OnStateChange);
				
				this.Tracer.TraceOut();
			}
			catch(Exception ex)
			{
				this.Tracer.Exception(TRACE_MODULE.TRACE_PAC_CORE,ex);
			}
			
		}

		/// <summary>
		/// Reacts only to real transitions: set is handled only when coming from released and
		/// released only when coming from set, so repeated notices of the same state do nothing.
		/// </summary>
		private void OnStateChange(FDT_STATE oldState, FDT_STATE newState)
		{
			try
			{
				this.Tracer.TraceIn();
				CWGenericDataType GenericDataType;

				switch(newState)
				{
					case FDT_STATE.FDT_COMMUNICATION_SET:
						if(oldState==FDT_STATE.FDT_COMMUNICATION_RELEASED)
						{
							m_IsCommunicationSet = true;
							OnCommunicationSet();
						}
						break;

					case FDT_STATE.FDT_COMMUNICATION_RELEASED:
						if(oldState==FDT_STATE.FDT_COMMUNICATION_SET)
						{
							m_IsCommunicationSet = false;
							OnCommunicationReleased();
						}
						break;
					// Before a parameter download, copies the current write-dataset values of the
					// registered extension variables into the comm module and the DTM parameters.
					// This matches the change handlers below but does not raise
					// OnParameterChanged.
					case FDT_STATE.FDT_DOWNLOAD_PARAMETER:
						if(m_ExtensionVarHash.ContainsKey(enumExtensionVariable.SlaveAddress)==true)
						{
							// The id stored in m_ExtensionVarHash is boxed, hence the conversion
							// before the lookup.
							GenericDataType = GetObject(DATASET.WRITE,Convert.ToInt32(m_ExtensionVarHash[enumExtensionVariable.SlaveAddress]));
							if(GenericDataType!=null)
							{
								base.CommModule.BusAddress = GenericDataType.Byte;
								base.DTMModule.Parameter.SetAddress(Convert.ToString(GenericDataType.Byte).PadLeft(1,'0'));
							}
						}
						if(m_ExtensionVarHash.ContainsKey(enumExtensionVariable.MasterSlaveAddress)==true)
						{
							GenericDataType = GetObject(DATASET.WRITE,Convert.ToInt32(m_ExtensionVarHash[enumExtensionVariable.MasterSlaveAddress]));
							if(GenericDataType!=null)
							{
								// The master-slave role passes the raw Value, not Byte, and hands
								// its text form to SetPBInfo.
								base.CommModule.BusAddress = GenericDataType.Value;
								base.DTMModule.Parameter.SetPBInfo(GenericDataType.Value.ToString(),"");
							}
						}
						if(m_ExtensionVarHash.ContainsKey(enumExtensionVariable.UserAddress)==true)
						{
							GenericDataType = GetObject(DATASET.WRITE,Convert.ToInt32(m_ExtensionVarHash[enumExtensionVariable.UserAddress]));
							if(GenericDataType!=null)
							{
								base.CommModule.BusAddress = GenericDataType.Value;
								// The cast throws if the module is not a DeviceDTM; the catch
								// below traces it.
								base.DTMModule.Parameter.UserDefinedBus = ((DeviceDTM) base.DTMModule).GetUserDefinedBusAddressInfo();
							}
						}

						if(m_ExtensionVarHash.ContainsKey(enumExtensionVariable.FdtTagName)==true)
						{
							GenericDataType = GetObject(DATASET.WRITE,Convert.ToInt32(m_ExtensionVarHash[enumExtensionVariable.FdtTagName]));
							if(GenericDataType!=null)
							{
								base.DTMModule.Parameter.Tag = GenericDataType.String;
							}
						}

						break;
				}

				
				
				this.Tracer.TraceOut();
			}
			catch(Exception ex)
			{
				this.Tracer.Exception(TRACE_MODULE.TRACE_PAC_CORE,ex);
			}
			
		}


		protected Dictionary<string,BaseCmd> CmdList
		{
			get
			{
				return m_CmdList;
			}
		}

		public ValidationParameterList Validator
		{
			get
			{
				return m_Validator;
			}
		}


		protected Hashtable DeviceVariableList
		{
			get
			{
				return m_DeviceVariableList;
			}
		}

		/// <summary>
		/// Lazily created on first access through InitializeLanguageList, from DataPath.
		/// </summary>
		public LanguageList LanguageList
		{
			get
			{
				InitializeLanguageList();
				return m_LanguageList;
			}
		}

		public DeviceDescriptorList DeviceDescriptorList
		{
			get
			{
				return m_DeviceDescriptorList;
			}
		}

		internal ArrayList ConnectCmdList
		{
			get
			{
				return m_ConnectCmdList;
			}
		}

		public List<BaseCmd> PriorityCmdList
		{
			get
			{
				return m_PriorityCmdList;
			}
		}

		public ArrayList UploadCmdList
		{
			get
			{
				return m_UploadCmdList;
			}
		}


		public ArrayList DownloadCmdList
		{
			get
			{
				return m_DownloadCmdList;
			}
		}

		protected string DataPath
		{
			get
			{
				return m_DataPath;
			}
		}

		public DeviceDescriptor DeviceDescriptor
		{
			get
			{
				return m_DeviceDescriptor;
			}
		}


		public bool IsCommunicationSet
		{
			get
			{
				return m_IsCommunicationSet;
			}
		}

		/// <summary>
		/// Read-only wrapper over the live list, so later registrations show through it.
		/// </summary>
		public ReadOnlyCollection<string> ParameterList
		{
			get
			{
				return m_ParameterList.AsReadOnly();
			}
		}

		internal int ValidationVariable
		{
			get
			{
				return m_ValidationVariable;
			}
		}


		internal int LastValidationFailVariable
		{
			get
			{
				return m_LastValidationFailVariable;
			}
		}

		protected bool SupportOnlineVariables
		{
			get
			{
				return m_SupportOnlineVariables;
			}
		}


		internal Dictionary<string,DtmItemInfo> InstanceDataInfoList
		{
			get
			{
				return m_InstanceDataInfoList;
			}
		}

		internal Dictionary<string,DtmItemInfo> DeviceDataInfoList
		{
			get
			{
				return m_DeviceDataInfoList;
			}
		}



		//Event called by the container when a new tag has been assigned
		//<param name="Changed">New value. See the "CWGenericDataType"-descripton for further information</param>
		public void OnTagChanged(CWGenericDataType Changed)
		{
			// Copies the new tag into the DTM parameters and reports the parameter change with
			// true.
			try
			{
				this.Tracer.TraceIn();
				this.DTMModule.Parameter.Tag = Changed.String;
				DTMModule.OnParameterChanged(true);
				this.Tracer.TraceOut();
			}
			catch(Exception ex)
			{
				this.Tracer.Exception(TRACE_MODULE.TRACE_PAC_CORE,ex);
			}
			
		}


		/// <summary>
		/// Switches write-dataset handling for a live connection: ReadOnlyOnline items become
		/// read-write and ReadOnlyOffline items become read-only. AddObjectInt set the opposite for
		/// the released state.
		/// </summary>
		protected virtual void OnCommunicationSet()
		{
			VariableDataItem dataitem=null;
			for(int l=0;l<m_ResetReleaseCommunicationList.Count;l++)
			{
				dataitem = (VariableDataItem) m_ResetReleaseCommunicationList[l];

				if(dataitem.ReadonlyHandling == enumReadOnlyHandling.ReadOnlyOnline)
				{
					GetObject(DATASET.WRITE,dataitem.VariableId).Handling = HANDLING.HANDLING_READ_WRITE;
				}
				else if(dataitem.ReadonlyHandling == enumReadOnlyHandling.ReadOnlyOffline)
				{
					// change handling to read only at setting communication connection
					GetObject(DATASET.WRITE,dataitem.VariableId).Handling = HANDLING.HANDLING_READONLY;
				}

				// Makes the online object read-only for items that are not ReadWrite, unless they
				// were registered with READ_WRITE as initial online handling. An item registered
				// with HANDLING_NO_CHANGE counts as not READ_WRITE, so it is locked here even
				// though AddObjectInt first made it read-write.
				if(m_SupportOnlineVariables==true&&dataitem.ReadonlyHandling!=enumReadOnlyHandling.ReadWrite&&dataitem.InitialOnlineHandling!=HANDLING.HANDLING_READ_WRITE)
				{
					GetObject(DATASET.ONLINE,dataitem.VariableId).Handling=HANDLING.HANDLING_READONLY;
				}
			}
		}

		/// <summary>
		/// Undoes OnCommunicationSet. It first restores release values, then swaps write handling
		/// back: ReadOnlyOffline becomes read-write and ReadOnlyOnline becomes read-only.
		/// </summary>
		protected virtual void OnCommunicationReleased()
		{
			try
			{
				this.Tracer.TraceIn();
				VariableDataItem dataitem=null;
				for(int l=0;l<m_ResetReleaseCommunicationList.Count;l++)
				{
					dataitem = (VariableDataItem) m_ResetReleaseCommunicationList[l];

					if(dataitem.ReleaseCommunicationValue!=null)
					{
						CWGenericDataType WriteCWobject = GetObject(DATASET.WRITE,dataitem.VariableId);
						// The release value overwrites the write object only for non-persistent
						// variables, so persisted settings survive a disconnect; the online object
						// always gets it.
						if(WriteCWobject.MakePersistent == PERSISTENT.PERSISENT_NO)
						{
							WriteCWobject.Value = dataitem.ReleaseCommunicationValue;							
						}
						if(m_SupportOnlineVariables==true)
						{
							CWGenericDataType OnlineCWobject = GetObject(DATASET.ONLINE,dataitem.VariableId);
							OnlineCWobject.Value = dataitem.ReleaseCommunicationValue;
						}

					}
				
					if(dataitem.ReadonlyHandling == enumReadOnlyHandling.ReadOnlyOffline)
					{
						GetObject(DATASET.WRITE,dataitem.VariableId).Handling = HANDLING.HANDLING_READ_WRITE;
					}
					else if(dataitem.ReadonlyHandling == enumReadOnlyHandling.ReadOnlyOnline)
					{
						GetObject(DATASET.WRITE,dataitem.VariableId).Handling = HANDLING.HANDLING_READONLY;
					}
			
					if(m_SupportOnlineVariables==true)
					{
						// Online objects of items that are neither ReadWrite nor ReadOnlyOffline
						// become writable again while released.
						if(dataitem.ReadonlyHandling != enumReadOnlyHandling.ReadWrite && dataitem.ReadonlyHandling != enumReadOnlyHandling.ReadOnlyOffline)
						{
							GetObject(DATASET.ONLINE,dataitem.VariableId).Handling=HANDLING.HANDLING_READ_WRITE;
						}
					}
				}
				this.Tracer.TraceOut();
			}
			catch (Exception ex)
			{
				this.Tracer.Exception(TRACE_MODULE.TRACE_PAC_CORE,ex);
			}

		}

		/// <summary>
		/// Hook called after the descriptor is chosen and before the def-file import, so variables
		/// registered here receive imported defaults.
		/// </summary>
		protected virtual void OnInitializeDataset(DeviceDescriptor devdesc)
		{
		}

		protected virtual void OnInitializeFinished()
		{
		}

		/// <summary>
		/// Supplies the name for every object AddObjectInt creates. With the default empty name, a
		/// second savedefvalue registration would add a duplicate key and throw.
		/// </summary>
		protected virtual string GetVariableName(int var)
		{
			return "";
		}

		/// <summary>
		/// Default lets every download proceed.
		/// </summary>
		public virtual bool PrepareDownload()
		{
			return true;
		}

		/// <summary>
		/// Returning null makes the constructor load the descriptor list from the data path.
		/// </summary>
		protected virtual DeviceDescriptorList GetDeviceDescriptorList()
		{
			return null;
		}

		public virtual void OnResetAllVariablesToDefault()
		{
		}

		/// allow to open a modal dialog
		public bool OpenModalDialog(int functionid)
		{
			// Returns false when the module is not an IBaseDtmAccess or its container lacks the
			// dialog interface.
			bool ret=false;
			IBaseDtmAccess dtmaccess= this.DTMModule as IBaseDtmAccess;
			if(dtmaccess!=null)
			{
				Jigfdt.Fdt100.IFdtActiveX2 FDTContainer = dtmaccess.FDTContainer as Jigfdt.Fdt100.IFdtActiveX2;
				if ( FDTContainer != null )
				{
					// Function call XML carrying the id, e.g. 12 gives functionId="12"; it is sent
					// as a dialog request so the container shows it modally.
					string strxml="<?xml version=\"1.0\"?>\n<FDT xmlns=\"x-schema:DTMFunctionCallSchema.xml\" xmlns:func=\"x-schema:DTMFunctionsSchema.xml\" xmlns:appId=\"x-schema:FDTApplicationIdSchema.xml\" xmlns:ops=\"x-schema:FDTOperationPhaseSchema.xml\" >\n"
						+" <FDTFunctionCall func:functionId=\""+functionid.ToString()+"\"/>\n</FDT>";
					ret= FDTContainer.OpenDialogActiveXControlRequest(this.DTMModule.SystemTag,strxml);
				}
			}
			return ret;
		}


		/// allow open a non modal window
		public bool OpenWindow(int functionid)
		{
			bool ret=false;
			IBaseDtmAccess dtmaccess= this.DTMModule as IBaseDtmAccess;
			if(dtmaccess!=null)
			{
				// Same call as OpenModalDialog, but through the container's plain ActiveX request
				// for a non-modal window.
				Jigfdt.Fdt100.IFdtActiveX FDTContainer = dtmaccess.FDTContainer as Jigfdt.Fdt100.IFdtActiveX;
				if ( FDTContainer != null )
				{
					string strxml="<?xml version=\"1.0\"?>\n<FDT xmlns=\"x-schema:DTMFunctionCallSchema.xml\" xmlns:func=\"x-schema:DTMFunctionsSchema.xml\" xmlns:appId=\"x-schema:FDTApplicationIdSchema.xml\" xmlns:ops=\"x-schema:FDTOperationPhaseSchema.xml\" >\n"
						+" <FDTFunctionCall func:functionId=\""+functionid.ToString()+"\"/>\n</FDT>";
					ret= FDTContainer.OpenActiveXControlRequest(this.DTMModule.SystemTag,strxml);
				}
			}
			return ret;
		}

		public CWGenericDataType GetExtensionVar(enumExtensionVariable extensionvar)
		{
			CWGenericDataType ret=null;
			// Returns the write-dataset object for the role, or null if no variable was registered
			// for it.
			if(m_ExtensionVarHash.ContainsKey(extensionvar)==true)
			{
				ret = GetObject(DATASET.WRITE,(int)m_ExtensionVarHash[extensionvar]);
			}
			return ret;
		}


		/// <summary>
		/// Looks up by either key of a command; null if unknown.
		/// </summary>
		public BaseCmd GetCmd(string hashkey)
		{
			BaseCmd ret = null;
			if(m_CmdList.ContainsKey(hashkey))
			{
				ret=m_CmdList[hashkey];
			}
			return ret;
		}


		public virtual BaseCmd GetCmd(int varid)
		{
			BaseCmd ret=null;
			// Linear scan that returns the first command whose VarList holds the id, in dictionary
			// enumeration order; null if none does.
			foreach(KeyValuePair<string,BaseCmd> entry in m_CmdList)
			{
				if(entry.Value.VarList.Contains(varid))
				{
					ret=entry.Value;
					break;
				}	
			}
			return ret;
		}




		/// <summary>
		/// True as soon as any saved-default parameter in the write dataset has OBJECT_WRITTEN
		/// status; an empty list gives false.
		/// </summary>
		public bool DeviceParameterChanged()
		{
			bool ret=false;
			CWGenericDataType dataType =null;
			for(int cnt=0; cnt<m_ParameterList.Count;cnt++)
			{
				dataType = GetObject(DATASET.WRITE,GetIdByName(DATASET.WRITE,m_ParameterList[cnt]));
				if(dataType.Status==OBJECT_STATUS.OBJECT_WRITTEN)
				{
					ret = true;
					break;
				}
			}
			return ret;
		}

		public PrintRootMenu GetPrintMenu(string variableid)
		{
			PrintRootMenu ret=null;
			// Null when no menu was added for the variable id.
			if(m_PrintMenus.ContainsKey(variableid)==true)
			{
				ret = (m_PrintMenus[variableid] as PrintRootMenu);
			}
			return ret;
		}

		/// <summary>
		/// Set the validation variable and the variable containing the last validation fail in the instance data
		/// </summary>
		/// <param name="validationvar"></param>
		/// <param name="lastvaidationfailvar"></param>
		public void SetValidationVariables(int validationvar, int lastvaidationfailvar)
		{
			m_ValidationVariable = validationvar;
			m_LastValidationFailVariable = lastvaidationfailvar;
		}



		#region public methods

		/// <summary>
		/// An empty msgid resets without asking; otherwise it asks a yes/no question with No
		/// preselected. It returns whether the reset ran.
		/// </summary>
		public bool ResetAllValuesToDefault(string msgid)
		{
			bool ret=false;
			if(msgid!="")
			{
				string message = GetLangStringMsg(msgid,"");
				ret= (DTMModule.Dialog.FdtMessageBox(message,
					MSGBOXTYPE.MSGTYPE_QUESTION,
					MSGBOXBTNGROUP.BTN_YESNO,
					MSGBOXBTN.BTN_NO)==MSGBOXBTN.BTN_YES);
			}
			else
			{
				ret=true;
			}
			if(ret==true)
			{
				CWGenericDataType writeobject=null;
				for(int cnt=0; cnt<m_ParameterList.Count;cnt++)
				{
					writeobject = GetObject(DATASET.WRITE,GetIdByName(DATASET.WRITE,m_ParameterList[cnt]));
					// Writes the stored default, which may be the def-file value, and marks device
					// variables written so they are downloaded. OnResetAllVariablesToDefault runs
					// after all values are set.
					writeobject.Value = m_DefValueList[m_ParameterList[cnt]];
					if(m_DeviceVariableList.ContainsKey(writeobject.ID))
					{
						writeobject.Status = OBJECT_STATUS.OBJECT_WRITTEN;
					}
				}
				OnResetAllVariablesToDefault();
			}
			return ret;
		}

		public void SetVariableToDefault(CWGenericDataType obj)
		{
			// Looks up the default by name; a variable registered without savedefvalue gets null
			// from the Hashtable.
			obj.Value = m_DefValueList[obj.Name];
			if(m_DeviceVariableList.ContainsKey(obj.ID))
			{
				obj.Status = OBJECT_STATUS.OBJECT_WRITTEN;
			}
		}



		public object GetVariableDefaultValue(string variablename)
		{
			return m_DefValueList[variablename];
		}

		/// <summary>
		/// initialdataflag picks InitValue instead of Value. Either way the object is marked
		/// OBJECT_DATA_TO_BE_WRITTEN so it goes out on the next download.
		/// </summary>
		internal void FillBoValue(CWGenericDataType gobj, bool initialdataflag, object datavalue)
		{
			if(initialdataflag==true)
			{
				gobj.InitValue = datavalue;
			}
			else
			{
				gobj.Value=datavalue;
			}
			gobj.Status= OBJECT_STATUS.OBJECT_DATA_TO_BE_WRITTEN;
		}


		/// <summary>
		/// This method is used to set a BO value and the download state of the value,
		/// the BO value is marked to be written to the device
		/// </summary>
		/// <param name="variable"></param>
		/// <param name="initialdataflag"></param>
		/// <param name="datavalue"></param>
		public void FillBoValue(int variable, bool initialdataflag, object datavalue)
		{
			CWGenericDataType obj = GetObject(DATASET.WRITE,variable);
			FillBoValue(obj,initialdataflag,datavalue);
		}



		/// <summary>
		/// This method is used to set the BO value state to written state "data to be written",
		/// the BO value database is not touched (should be done before)
		/// it is mainly used to set the database to download state
		/// </summary>
		/// <param name="variable"></param>
		public void ResetBoValueToBeWrittenState(int variable)
		{
			CWGenericDataType obj = GetObject(DATASET.WRITE,variable);
			ResetBoValueToBeWrittenState(obj);
		}


		/// <summary>
		/// This method is used to set the BO value state to written state "data to be written",
		/// the BO value database is not touched (should be done before)
		/// it is mainly used to set the database to download state
		/// 
		/// </summary>
		/// <param name="obj"></param>
		public void ResetBoValueToBeWrittenState(CWGenericDataType obj)
		{
			obj.Status= OBJECT_STATUS.OBJECT_DATA_TO_BE_WRITTEN;
		}



		public CWGenericDataType AddObjectInt(int var,object defvalue, string unit,PERSISTENT persistent, bool validity,
				ObjectChanged changedcallback, bool savedefvalue, DATASET? singledataaccessdataset=null, DATASET? singledeviceaccessdataset=null)
		{
			// Short form: ReadWrite handling, no release value, and device-variable flag true
			// exactly when the variable is persistent.
			return AddObjectInt(var, defvalue, unit, persistent,
				 validity, changedcallback, enumReadOnlyHandling.ReadWrite,savedefvalue, ((persistent!=PERSISTENT.PERSISENT_NO)?true:false),
				 null, HANDLING.HANDLING_NO_CHANGE, singledataaccessdataset,singledeviceaccessdataset);
		}


		public CWGenericDataType AddObjectInt(int var,object defvalue, string unit,PERSISTENT persistent, bool validity,
			ObjectChanged changedcallback, enumReadOnlyHandling readonlyhandling, bool savedefvalue)
		{
			// Same defaults as above, but with chosen read-only handling and no single data access
			// entries.
			return AddObjectInt(var, defvalue, unit, persistent,
				validity, changedcallback, readonlyhandling, savedefvalue, ((persistent!=PERSISTENT.PERSISENT_NO)?true:false), null, HANDLING.HANDLING_NO_CHANGE);

		}



		/// <summary>
		/// the variable is added to the BO with his database name and id.
		/// If validity is flagged as true and the parameters not null a single data access object @see SELBERO.DTM.SingleDataAccess
		/// will be generated
		/// </summary>
		/// <param name="var"></param>
		/// <param name="defvalue"></param>
		/// <param name="unit"></param>
		/// <param name="persistent"></param>
		/// <param name="validity"></param>
		/// <param name="changedcallback"></param>
		/// <param name="readonlyhandling"></param>
		/// <param name="savedefvalue"></param>
		/// <param name="devicevariableflag"></param>
		/// <param name="releasecommunicationvalue"></param>
		/// <param name="singledataaccessdataset"></param>
		/// <param name="singledeviceaccessdataset"></param>
		/// <returns></returns>
		public CWGenericDataType AddObjectInt(int var,object defvalue, string unit,PERSISTENT persistent, bool validity,
			ObjectChanged changedcallback, enumReadOnlyHandling readonlyhandling, bool savedefvalue, bool devicevariableflag, object releasecommunicationvalue,
			DATASET? singledataaccessdataset=null, DATASET? singledeviceaccessdataset=null)
		{
			return AddObjectInt(var, defvalue, unit, persistent,
				 validity, changedcallback, readonlyhandling,savedefvalue,devicevariableflag,
				 releasecommunicationvalue, HANDLING.HANDLING_NO_CHANGE, singledataaccessdataset,singledeviceaccessdataset);
		}



		/// <summary>
		/// the variable is added to the BO with his database name and id.
		/// If validity is flagged as true and the parameters not null a single data access object @see SELBERO.DTM.SingleDataAccess
		/// will be generated
		/// </summary>
		/// <param name="var"></param>
		/// <param name="defvalue"></param>
		/// <param name="unit"></param>
		/// <param name="persistent"></param>
		/// <param name="validity"></param>
		/// <param name="changedcallback"></param>
		/// <param name="readonlyhandling"></param>
		/// <param name="savedefvalue"></param>
		/// <param name="devicevariableflag"></param>
		/// <param name="releasecommunicationvalue"></param>
		/// <param name="initialonlinehandlng"></param>
		/// <param name="singledataaccessdataset"></param>
		/// <param name="singledeviceaccessdataset"></param>
		/// <returns></returns>
		public CWGenericDataType AddObjectInt(int var,object defvalue, string unit,PERSISTENT persistent, bool validity,
			ObjectChanged changedcallback, enumReadOnlyHandling readonlyhandling, bool savedefvalue, bool devicevariableflag, object releasecommunicationvalue,
			HANDLING initialonlinehandlng,
			DATASET? singledataaccessdataset=null, DATASET? singledeviceaccessdataset=null, string semanticid=null, string applicationdomain=null)
		{
			// Creates the write object under the subclass name; the steps below record it in every
			// registry its flags ask for.
			string tmp = GetVariableName(var);
			CWGenericDataType newobj = new CWGenericDataType(tmp,defvalue, unit,persistent);
			newobj.Validity = validity;

			// ReadOnlyOnline leaves the handling the constructor gave, which is the released-state
			// setting OnCommunicationReleased also applies.
			if(readonlyhandling==enumReadOnlyHandling.ReadWrite || readonlyhandling==enumReadOnlyHandling.ReadOnlyOffline)
			{
				newobj.Handling = HANDLING.HANDLING_READ_WRITE;
			}

			
			AddObject(var,newobj,changedcallback);

			// Hashtable.Add throws on a name registered twice with savedefvalue.
			if(savedefvalue==true)
			{
				m_DefValueList.Add(tmp,defvalue);
				m_ParameterList.Add(tmp);
			}

			
			if(m_SupportOnlineVariables==true)
			{
				// Online objects get the given initial handling, with NO_CHANGE meaning
				// read-write; a release value is also preset into them.
				HANDLING initialhandling = initialonlinehandlng;
				if(initialhandling == HANDLING.HANDLING_NO_CHANGE)
				{
					initialhandling = HANDLING.HANDLING_READ_WRITE;
				}

				CWGenericDataType onlineobj = GetObject(DATASET.ONLINE,var);
				onlineobj.Handling = initialhandling;
				if(releasecommunicationvalue!=null)
					onlineobj.Value = releasecommunicationvalue;
			}

			// Only persistent variables can be device variables, so a non-persistent one is never
			// auto-marked written.
			if(persistent!=PERSISTENT.PERSISENT_NO)
			{
				if(devicevariableflag==true) m_DeviceVariableList.Add(var, tmp);
			}

			// Tracked for communication changes when there is a release value or read-only
			// handling. For example, a ReadWrite variable without release value is left out even
			// with online support, while ReadOnlyOnline is always added.
			if(releasecommunicationvalue !=null|| readonlyhandling==enumReadOnlyHandling.ReadOnlyOffline || readonlyhandling==enumReadOnlyHandling.ReadOnlyOnline || 
				(m_SupportOnlineVariables==true&&readonlyhandling!=enumReadOnlyHandling.ReadWrite))
			{
				m_ResetReleaseCommunicationList.Add(new VariableDataItem(var,releasecommunicationvalue,readonlyhandling,initialonlinehandlng));
			}


			if(validity==true)
			{
				if(singledataaccessdataset!=null || singledeviceaccessdataset!=null)
				{
					// Maps the object's data type to an FDT type; LONG maps to Type_int, and any
					// type not listed stays Type_dtmSpecific.
					enumFDTDataType accesstype = enumFDTDataType.Type_dtmSpecific;				
					switch (newobj.DataType)
					{
						case DATATYPES.DATA_TYPE_BYTE:
							accesstype = enumFDTDataType.Type_byte;
							break;
						case DATATYPES.DATA_TYPE_FLOAT:
							accesstype = enumFDTDataType.Type_float;
							break;
						case DATATYPES.DATA_TYPE_INT:
							accesstype = enumFDTDataType.Type_int;
							break;
						case DATATYPES.DATA_TYPE_LONG:
							accesstype = enumFDTDataType.Type_int;
							break;
						case DATATYPES.DATA_TYPE_STRING:
							accesstype = enumFDTDataType.Type_ascii;
							break;
						case DATATYPES.DATA_TYPE_UNSIGNED:
							accesstype = enumFDTDataType.Type_unsigned;
							break;							
					}						


					string paramName=null;

					// Names starting with "Var" give a parameter name without that prefix, e.g.
					// "VarSpeed" gives "Speed"; other names give null.
					if (tmp.StartsWith("Var"))
						paramName=tmp.Substring(3);
				


					if(singledataaccessdataset!=null)
					{
						DtmItemInfo info = new DtmItemInfo(var,(DATASET) singledataaccessdataset,tmp,accesstype,enumFDTItemType.Type_specific,
							paramName, semanticid, applicationdomain);
						

						// Only ReadWrite variables are exposed as writable through single data
						// access.
						if(readonlyhandling==enumReadOnlyHandling.ReadWrite)
						{
							info.WriteAccess=true;
						}

						// Dictionary.Add throws if the same id is registered twice for a dataset.
						m_InstanceDataInfoList.Add(var.ToString(),info);
					}

					if(singledeviceaccessdataset!=null)
					{
						DtmItemInfo info = new DtmItemInfo(var,(DATASET) singledeviceaccessdataset,tmp,accesstype,enumFDTItemType.Type_specific,
							paramName, semanticid, applicationdomain);


						if(readonlyhandling==enumReadOnlyHandling.ReadWrite)
						{
							info.WriteAccess=true;
						}

						m_DeviceDataInfoList.Add(var.ToString(),info);
					}
				}
			}
			return newobj;
		}


		public CWGenericDataType AddObjectInt(int var,object defvalue, string unit, PERSISTENT persistent, bool validity, ObjectChanged changedcallback, enumReadOnlyHandling readonlyhandling, 
			bool savedefvalue, bool devicevariableflag, object releasecommunicationvalue, enumExtensionVariable extensionvar, DATASET? singledataaccessdataset=null)
		{


			// This overload never passes a device access dataset, so the variable gets at most an
			// instance data entry.
			CWGenericDataType ret = AddObjectInt(var, defvalue, unit, persistent,
				validity, changedcallback, readonlyhandling,savedefvalue,devicevariableflag,
				releasecommunicationvalue, HANDLING.HANDLING_NO_CHANGE, singledataaccessdataset);

 			// Only the first variable for a role is recorded and hooked; a later one is still
 			// added to the BO but gets no role and no handler.
 			if(m_ExtensionVarHash.ContainsKey(extensionvar)==false)
			{
				
				m_ExtensionVarHash.Add(extensionvar,var);
				
				// Attaches the handler that pushes changes of this role into the comm module and
				// DTM parameters.
				switch(extensionvar)
				{
					case enumExtensionVariable.SlaveAddress:
						ret.AddDelegate(new  ObjectChanged (OnSlaveAddressChanged));
						break;
					case enumExtensionVariable.MasterSlaveAddress:
						ret.AddDelegate(new  ObjectChanged (OnMasterSlaveAddressChanged));
						break;							
					case enumExtensionVariable.UserAddress:
						ret.AddDelegate(new  ObjectChanged (OnUserAddressChanged));
						break;
					case enumExtensionVariable.FdtTagName:
						ret.AddDelegate(new  ObjectChanged (OnFdtTagChanged));
						break;
					
				}				
			}
		
			return ret;
		}

		public void ErrorMessage(string resname, string filltext)
		{
			string message;
			message = GetLangStringMsg(resname, filltext);
			DTMModule.Events.OnErrorMessage(message);
		}

		/// <summary>
		/// A missing resource yields "#Unknown message: name#". Literal backslash-n sequences
		/// become real newlines, then each '|'-separated fill token replaces its numbered
		/// placeholder, e.g. "A|B" puts A for %s1 and B for %s2. The loop ends only once NextString
		/// has consumed filltext to empty.
		/// </summary>
		public string GetLangStringMsg(string resname, string filltext)
		{
			string ret = "";
			string token;
			int cnt = 0;
			ret = DTMModule.Resource.GetResourceLabel(resname);
			if(ret == "")
			{
				ret = "Unknown message: " + resname;
				ret = "#" + ret + "#";
			}
			ret = ret.Replace(@"\n","\n");
			while(filltext != "")
			{				
				cnt++;
				token = ToolFunctions.NextString(ref filltext, "|");
				ret = ret.Replace("%s" + cnt.ToString().Trim(), token);
			}						
			return ret;
		}

		/// <summary>
		/// A missing resource yields the default text wrapped in '#'.
		/// </summary>
		public string GetLangString(string resname, string deftext)
		{
			string ret = "";
			ret = DTMModule.Resource.GetResourceLabel(resname);
			if(ret == "")
			{
				ret = "#" + deftext + "#";
			}							
			return ret;
		}


		/// <summary>
		/// Returns false and keeps the existing menu when one is already registered for the same
		/// VariableId.
		/// </summary>
		protected bool AddPrintMenu(PrintRootMenu menu)
		{
			bool ret=false;
			if(m_PrintMenus.ContainsKey(menu.VariableId)==false)
			{
				m_PrintMenus.Add(menu.VariableId, menu);
				ret = true;
			}
			return ret;
		}


		public void AddCmd(BaseCmd cmd, bool uploadflag, bool downloadflag)
		{
			AddCmd(cmd, uploadflag, downloadflag, false);
		}

		/// <summary>
		/// Dictionary.Add throws on a duplicate key, including a Hashkey2 that matches another key.
		/// Each flag then adds the same command object to its list in registration order.
		/// </summary>
		public void AddCmd(BaseCmd cmd, bool uploadflag, bool downloadflag, bool connectflag, bool priorityflag=false)
		{
			m_CmdList.Add(cmd.Hashkey,cmd);
			if(string.IsNullOrEmpty(cmd.Hashkey2)!=true)
			{
				m_CmdList.Add(cmd.Hashkey2,cmd);
			}
			if(uploadflag == true)
			{
				m_UploadCmdList.Add(cmd);
			}
			if(downloadflag == true)
			{
				m_DownloadCmdList.Add(cmd);
			}
			if (connectflag == true)
			{
				m_ConnectCmdList.Add(cmd);
			}
			if (priorityflag==true)
			{
				m_PriorityCmdList.Add(cmd);
			}
		}

		/// <summary>
		/// Locks on the list itself, the same lock OnTransactionBlockStateChange takes, so readers
		/// are not changed while being iterated. Returns false for a reader already present.
		/// </summary>
		protected bool AddCyclicDataReader(CyclicCmdReader reader)
		{
			bool ret=false;
			lock(m_CyclicDataReaderList)
			{
				if(m_CyclicDataReaderList.Contains(reader)==false)
				{
					m_CyclicDataReaderList.Add(reader);
					ret=true;
				}
			}
			return ret;
		}

		/// <summary>
		/// Returns false when the reader was not in the list.
		/// </summary>
		protected bool RemoveCyclicDataReader(CyclicCmdReader reader)
		{
			bool ret=false;
			lock(m_CyclicDataReaderList)
			{
				if(m_CyclicDataReaderList.Contains(reader)==true)
				{
					m_CyclicDataReaderList.Remove(reader);
					ret=true;
				}
			}
			return ret;
		}

		#endregion

		#region overrided methods

		/// <summary>
		/// Picks the descriptor by name, else the first listed device, else a new descriptor with
		/// that name. It then calls the subclass hook, imports defaults and creates the validator.
		/// An exception is traced and skips the remaining steps, including OnInitializeFinished.
		/// </summary>
		public override void InitializeDataSet(string DeviceName)
		{
			try
			{
				this.Tracer.TraceIn();
				DeviceDescriptor devdesc = null;

				//first initialize the base
				base.InitializeDataSet (DeviceName);

				

				devdesc = m_DeviceDescriptorList.GetDescriptionByName(DeviceName);

				if(devdesc==null && m_DeviceDescriptorList.Count>0)
				{
					string[] devlist = m_DeviceDescriptorList.GetDeviceNameList();
					devdesc = m_DeviceDescriptorList.GetDescriptionByName(devlist[0]);
				}

				if(devdesc==null)
				{
					devdesc = new DeviceDescriptor(DeviceName);
				}
				m_DeviceDescriptor = devdesc;

				OnInitializeDataset(devdesc);

				if(devdesc!=null)
				{
					//Import device data if a device def file was defined
					if(devdesc.DefFilename!="")
					{
						// Values from the def file replace both the stored default and the initial
						// value of each matching parameter; parameters absent from the file keep
						// their registered default.
						Hashtable hashimport = new Hashtable();
						CWGenericDataType varobj = null;
						ExportImportDeviceData def = new ExportImportDeviceData(this.Tracer,this);				
						
						//convert def data
						def.ImportFromFile(devdesc.DefFilename,hashimport);
						for(int cnt=0;cnt<m_ParameterList.Count;cnt++)
						{	
							varobj = GetObject(DATASET.WRITE,GetIdByName(DATASET.WRITE,m_ParameterList[cnt]));
							if(hashimport.ContainsKey(m_ParameterList[cnt]))
							{
								if(m_DefValueList.ContainsKey(m_ParameterList[cnt]))
								{
									m_DefValueList.Remove(m_ParameterList[cnt]);
								}
								m_DefValueList.Add(m_ParameterList[cnt],hashimport[m_ParameterList[cnt]]);
								
								//for correct conversion of float values
								if(varobj.DataType==DATATYPES.DATA_TYPE_FLOAT)
								{
									// Float defaults go through their string form and
									// ToUltraFloat; other types take the imported value as is.
									varobj.InitValue = m_DefValueList[m_ParameterList[cnt]].ToString().ToUltraFloat();
								}
								else
								{
									varobj.InitValue = m_DefValueList[m_ParameterList[cnt]];
								}
							}
						}					
					}

					if(devdesc.RangeFilename!="")
					{						
						// No range file means no validator, and WriteGUIValue then accepts every
						// validation request.
						m_Validator = new ValidationParameterList(this.Tracer,this.DTMModule,devdesc.RangeFilename);
					}
				}

				OnInitializeFinished();
				
				this.Tracer.TraceOut();
			}
			catch (Exception ex)
			{
				this.Tracer.Exception(TRACE_MODULE.TRACE_PAC_CORE,ex);
			}
		}


		protected override void OnRelease()
		{
			// Base release runs first; afterwards the registries below are null, so no method that
			// uses them may be called.
			base.OnRelease ();

			if(m_DeviceDescriptorList!=null)
			{
				m_DeviceDescriptorList.Dispose();
				m_DeviceDescriptorList = null;
			}

			if(m_Validator!=null)
			{
				m_Validator.Dispose();
				m_Validator = null;
			}

			m_ParameterList = null;
			m_DefValueList = null;
			m_DeviceVariableList = null;
			m_ResetReleaseCommunicationList = null;
			m_PrintMenus = null;
			m_CmdList = null;
			m_UploadCmdList = null;
			m_DownloadCmdList = null;
			m_ConnectCmdList = null;
			m_ExtensionVarHash = null;

		}

		public override bool WriteGUIValue(DATASET enDataSet, int ObjectId, Object Value)
		{
			bool ret=false;
			try
			{
				this.Tracer.TraceIn();


				// A write to the validation variable is a request laid out as
				// prefix:Name=value|key=value|... For example "V:Speed=120|Limit=100" gives
				// varname "Speed", datavalue "120" and hash_utility {Limit: "100"}. The result
				// goes into the last-fail variable as "Speed:+" or "Speed:-".
				if(ObjectId==m_ValidationVariable)
				{
					CWGenericDataType lastfailvar = GetObject(DATASET.WRITE,m_LastValidationFailVariable);
					if(lastfailvar!=null)
					{
						string varname="";

						string validate_complete = Value.ToString();
						string datavalue="";
						//cut the validation start id
						ToolFunctions.NextString(ref  validate_complete, ":");

						datavalue = ToolFunctions.NextString(ref  validate_complete, "|");
						varname = ToolFunctions.NextString(ref  datavalue, "=");

						//only validate if a validation class was defined
						if(m_Validator!=null)
						{
							int varid=0;
							object adjusteddatavalue;
							string checkvar="";
							Hashtable hash_utility = new Hashtable();
							bool adjustdatavalue=false;

							while(validate_complete != "")
							{
								checkvar = ToolFunctions.NextString(ref validate_complete, "=");
								// Hashtable.Add throws on a repeated key; the catch below then
								// makes the write return false.
								hash_utility.Add(checkvar,ToolFunctions.NextString(ref validate_complete, "|"));
							}							

							
							varid = GetIdByName(DATASET.WRITE,varname);
							// Ids of 0 or below count as unknown names and are reported as failed.
							if(varid>0)
							{
								CWGenericDataType datavalueobj;
								datavalueobj = GetObject(DATASET.WRITE,GetIdByName(DATASET.WRITE,varname));
								adjusteddatavalue= datavalue;

								if(!m_Validator.ValidateValue(varid,ref adjusteddatavalue,ref adjustdatavalue,true,hash_utility))
								{
									// When the validator also proposes a value, the validation
									// variable gets "UPDATE:Name=value", converted to int first
									// for int variables.
									if(adjustdatavalue==true)
									{
										// adjust data value for integer
										if(datavalueobj.DataType==DATATYPES.DATA_TYPE_INT)
										{
											adjusteddatavalue = Convert.ToInt32(adjusteddatavalue);
										}
										GetObject(DATASET.WRITE,ObjectId).Value="UPDATE:"+varname+"="+adjusteddatavalue.ToString();
									}
									lastfailvar.Value=varname+":-";
								}
								else
								{
									lastfailvar.Value=varname+":+";

									// An empty value that passes for an int variable is answered
									// with "UPDATE:Name=0".
									if(datavalueobj.DataType==DATATYPES.DATA_TYPE_INT && datavalue=="")
									{
										GetObject(DATASET.WRITE,ObjectId).Value="UPDATE:"+varname+"=0";
									}
								}
							}
							else
							{
								lastfailvar.Value=varname+":-";
							}
						}
						else
						{
							lastfailvar.Value=varname+":+";
						}
					}

				}
				// Device variables are marked written before the base write, so they are included
				// in the next download.
				if(m_DeviceVariableList.ContainsKey(ObjectId))
				{
					GetObject(enDataSet,ObjectId).Status = OBJECT_STATUS.OBJECT_WRITTEN;
				}
				ret = base.WriteGUIValue(enDataSet,ObjectId,Value);

				this.Tracer.TraceOut();
			}
			catch(Exception ex)
			{
				this.Tracer.Exception(TRACE_MODULE.TRACE_PAC_CORE,ex);
				// Any exception is traced and reported as a failed write.
				ret = false;
			}
			return ret;
		}



		/// <summary>
		/// Reads the tag, master-slave bus address and slave address from the imported FDT XML, but
		/// only for roles that have a registered variable. Base import runs last.
		/// </summary>
		public override bool ImportVariables(XmlSeeker xmlSeeker, EXPORT exportMode)
		{
			System.Xml.XmlNode xmlNode = null;

			if(m_ExtensionVarHash.ContainsKey(enumExtensionVariable.FdtTagName))
			{					


				xmlNode = xmlSeeker.SelectSingleNode(@"//x:FDT/x:DtmDevice/@fdt:tag");
				if(xmlNode !=null)
				{
					this.WriteValue(DATASET.WRITE,(int)m_ExtensionVarHash[enumExtensionVariable.FdtTagName],xmlNode.InnerText);	
				}
			}

			if(m_ExtensionVarHash.ContainsKey(enumExtensionVariable.MasterSlaveAddress))
			{
				xmlNode = xmlSeeker.SelectSingleNode(@"//x:FDT/x:DtmDevice/x:BusInformation/x:MasterSlaveBus/@busAddress");
				if(xmlNode !=null)
				{
					CWGenericDataType writeobject = GetObject(DATASET.WRITE,(int)m_ExtensionVarHash[enumExtensionVariable.MasterSlaveAddress]);					
					// Set directly on the object as a decimal int, not through WriteValue like the
					// other two.
					writeobject.Value = Convert.ToInt32(xmlNode.InnerXml.Trim(),10);
				}
			}

			if(m_ExtensionVarHash.ContainsKey(enumExtensionVariable.SlaveAddress))
			{
				xmlNode = xmlSeeker.SelectSingleNode(@"//x:FDT/x:DtmDevice/x:BusInformation/x:SlaveAddress/@slaveAddress");
				if(xmlNode !=null)
				{
						// Parsed as a decimal Int16, then cast to byte before writing.
						byte address = (byte) Convert.ToInt16(xmlNode.InnerXml.Trim(),10);

						this.WriteValue(DATASET.WRITE,(int)m_ExtensionVarHash[enumExtensionVariable.SlaveAddress],address);						
				}
			}

			return base.ImportVariables (xmlSeeker, exportMode);
		}

		
		#endregion

		#region ITransactionCallback

		/// <summary>
		/// When a read transaction block ends with success or error, the download request id is
		/// reset and every cyclic reader is called with Download(false). A user cancel calls
		/// Download(true) instead, and suspend or resume does nothing. When a write block ends, the
		/// upload request id is reset.
		/// </summary>
		public virtual void OnTransactionBlockStateChange(TransactionBlock TBlock, TBLOCK_STATE blockState) 
		{
			switch(TBlock.Type)
			{	
				case  TRANSACTION_TYPE.TRANS_READ_PRIMARYLINK:         
					switch(blockState)
					{
						case TBLOCK_STATE.TBLOCK_COMPLETED_WITH_ERROR:
						case TBLOCK_STATE.TBLOCK_DEVICE_ACCESS_ERROR:
						case TBLOCK_STATE.TBLOCK_COMPLETED_SUCCESSFULLY:
							DeviceComm comm = this.CommModule as DeviceComm;
							if(comm!=null)
							{
								comm.ResetDownloadRequestId();
							}
							lock(m_CyclicDataReaderList)
							{
								foreach (CyclicCmdReader entry in m_CyclicDataReaderList)
								{
									entry.Download(false);
								}
							}					
							break;
						case TBLOCK_STATE.TBLOCK_SUSPENDED:
							break;
						case TBLOCK_STATE.TBLOCK_RESUMED:
							break;					
						case TBLOCK_STATE.TBLOCK_COMPLETED_WITH_USER_CANCEL:
							//start reading foreground after cancel
							lock(m_CyclicDataReaderList)
							{
								foreach (CyclicCmdReader entry in m_CyclicDataReaderList)
								{
									entry.Download(true);
								}
							}
							break;					
					}
					break;
				case  TRANSACTION_TYPE.TRANS_WRITE_PRIMARYLINK:
					switch(blockState)
					{
						case TBLOCK_STATE.TBLOCK_COMPLETED_WITH_ERROR:
						case TBLOCK_STATE.TBLOCK_DEVICE_ACCESS_ERROR:
						case TBLOCK_STATE.TBLOCK_COMPLETED_SUCCESSFULLY:
							DeviceComm comm = this.CommModule as DeviceComm;
							if(comm!=null)
							{
								comm.ResetUploadRequestId();
							}					
							break;
					}
					break;
			}
		}

		/// <summary>
		/// No-op by default; transaction responses are ignored unless overridden.
		/// </summary>
		public virtual void OnTransactionResponse(BaseTransactionInfo TInfo) 
		{
		}

		#endregion

		#region event handler


		/// <summary>
		/// Takes the new slave address as a byte, pushes it to the comm module and DTM parameters,
		/// then reports the parameter change. Exceptions are traced only.
		/// </summary>
		private void OnSlaveAddressChanged(CWGenericDataType Changed)
		{
			try
			{
				this.Tracer.TraceIn();
				base.CommModule.BusAddress = Changed.Byte;
				base.DTMModule.Parameter.SetAddress(Convert.ToString(Changed.Byte).PadLeft(1,'0'));
				DTMModule.OnParameterChanged(true);
				this.Tracer.TraceOut();
			}
			catch(Exception ex)
			{
				this.Tracer.Exception(TRACE_MODULE.TRACE_PAC_CORE,ex);
			}

		}



		/// <summary>
		/// Uses the raw Value as bus address and its text as the PB info.
		/// </summary>
		private void OnMasterSlaveAddressChanged(CWGenericDataType Changed)
		{
			try
			{
				this.Tracer.TraceIn();
				base.CommModule.BusAddress = Changed.Value;
				base.DTMModule.Parameter.SetPBInfo(Changed.Value.ToString(),"");
				DTMModule.OnParameterChanged(true);
				this.Tracer.TraceOut();
			}
			catch(Exception ex)
			{
				this.Tracer.Exception(TRACE_MODULE.TRACE_PAC_CORE,ex);
			}
		
		}

		/// <summary>
		/// The DeviceDTM cast throws for other module types; the catch traces it.
		/// </summary>
		private void OnUserAddressChanged(CWGenericDataType Changed)
		{
			try
			{
				this.Tracer.TraceIn();
				base.CommModule.BusAddress = Changed.Value;
				base.DTMModule.Parameter.UserDefinedBus = ((DeviceDTM) base.DTMModule).GetUserDefinedBusAddressInfo();
				DTMModule.OnParameterChanged(true);
				this.Tracer.TraceOut();
			}
			catch(Exception ex)
			{
				this.Tracer.Exception(TRACE_MODULE.TRACE_PAC_CORE,ex);
			}
		}


		/// <summary>
		/// Same effect as OnTagChanged, hooked to the FdtTagName extension variable.
		/// </summary>
		private void OnFdtTagChanged(CWGenericDataType Changed)
		{
			try
			{
				this.Tracer.TraceIn();
				this.DTMModule.Parameter.Tag = Changed.String;
				DTMModule.OnParameterChanged(true);
				this.Tracer.TraceOut();
			}
			catch(Exception ex)
			{
				this.Tracer.Exception(TRACE_MODULE.TRACE_PAC_CORE,ex);
			}
		}
		#endregion
	}



}
