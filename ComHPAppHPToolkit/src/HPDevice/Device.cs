/*
 * Builds a named container of values and objects from XML device definitions. Construction stores
 * core entries, then loads only the constructor lists, either from a definition embedded in the
 * HPToolkit assembly or from per-model files along a child-to-parent inheritance chain. The
 * XmlObjectManager and general object lists load later, the first time the indexer misses a key.
 * Definition values may embed $$Token$$ markers, replaced from a table built at construction and
 * then parsed by their declared data type. Objects are created by reflection from parameters that
 * are literal values or names of entries already in the container, so entry order in a definition
 * matters.
 */
using System;
using System.IO;
using System.Text;
using System.Collections;
using System.Collections.Specialized;
using System.Reflection;
using System.Xml;
using System.Xml.Serialization;
using Com.HP.App.HPTools.HPDebug;

namespace Com.HP.App.HPToolkit.HPDevice
{
	public class Device : NameObjectCollectionBase
	{
		#region FIELDS
		/// <summary>
		/// Read by LoadConstructor and LoadRestOfList through the DeviceDefinition property;
		/// LoadModelList replaces it for each model file, so it has to be set before each load
		/// call.
		/// </summary>
		protected DeviceDefinition _devDefinition;
		/// <summary>
		/// Path of the definition file being read; LoadModelList rewrites it for each model in the
		/// chain, and RetrieveDeviceDefinitionObj opens it.
		/// </summary>
		protected string _devDocumentPath;
        /// <summary>
        /// Root folder holding one subfolder per model, reused by the deferred load in the indexer.
        /// </summary>
        protected string _devBasePath;
		/// <summary>
		/// Maps marker-wrapped tokens such as $$Model$$ to their values for GetSubstitutedValue;
		/// only AddSubstitutions builds it.
		/// </summary>
		protected Hashtable _substitutions;
		protected string _connectionType;
        protected ConnectionOverride _connectionOverride;
        /// <summary>
        /// Model names ordered from the device's own model to its farthest ancestor; also stored in
        /// the container under InheritanceList.
        /// </summary>
        protected ArrayList _modelInheritance;
		protected bool _ledmDevice;
		/// <summary>
		/// Chooses which XmlObjectManager section of a definition is loaded; null means a default
		/// picked from the LEDM flag.
		/// </summary>
		protected string _xmlObjectManagerName;
        protected IHPLaserJetService _hsc;

        /// <summary>
        /// Bare names are container keys; the same names wrapped in SubstitutionMarker are
        /// substitution tokens.
        /// </summary>
        public static readonly string FixedFriendlyName = "FixedFriendlyName";
        public static readonly string ProductPath = "ProductPath";
        public static readonly string InheritedProducts = "InheritanceList";
        public static readonly string Drivers = "DriverList";

        protected static readonly string DeviceGuid = "DeviceGuid";
        protected static readonly string DeviceService = "DeviceService";
        protected static readonly string DeviceModel = "Model";
		protected static readonly string DeviceName = "DeviceName";
		protected static readonly string DeviceAddress = "Address";
        protected static readonly string DeviceIpAddress = "IpAddress";
        protected static readonly string DevicePort = "Port";
		/// <summary>
		/// Wraps a token name on both sides inside definition values, as in $$PortName$$.
		/// </summary>
		protected static readonly string SubstitutionMarker = "$$";
		protected static readonly string DeviceThis = "ThisDevice";
		protected static readonly string DevicePortName = "PortName";
		protected static readonly string DidDeviceConnect = "DidDeviceConnect";

		/// <summary>
		/// True until the first lookup miss in the indexer, which clears it before loading so the
		/// deferred load is attempted at most once.
		/// </summary>
		protected bool _initializingDevice;
        protected bool _deviceLoaded;
		#endregion
		#region CONSTRUCTORS

        /// <summary>
        /// Stores core entries, then loads only the constructor lists of the embedded definition;
        /// the remaining lists load on the first lookup miss.
        /// </summary>
        public Device(PrinterInfo printerInfo, string xmlObjectManagerName, IHPLaserJetService hsc)
		{
			_initializingDevice = true;
            _deviceLoaded = false;

            BaseSet(DeviceGuid, printerInfo.guid);
            BaseSet(DeviceService, hsc);
            BaseSet(DidDeviceConnect, printerInfo.isConnected);

			_ledmDevice = printerInfo.ledmPrinter;

			// The self reference lets a definition object name ThisDevice as a constructor
			// parameter and receive this container.
			BaseSet(DeviceThis, this);

			_devDefinition = RetrieveDeviceDefinitionResource;
			LoadConstructor();

			// Set after LoadConstructor because only LoadXmlObjectManagerList reads it, during the
			// deferred load.
			_xmlObjectManagerName = xmlObjectManagerName;
		}


        public Device(string devGuid,
                      IHPLaserJetService hsc,
                      DriverListModel devModel,
                      ArrayList friendlyNames,
                      string portName,
                      ArrayList addrsFromEnum,
                      uint portNum,
                      bool isConnected,
					  bool isLedmDevice,                      
                      string devDocumentPath,
					  NameValueCollection parents,
                      Hashtable additionalInfo)
		{
            _initializingDevice = true;
            _deviceLoaded = false;

            // Kept for the deferred load; for base defs and model M1 the definition path below
            // becomes defs/M1/M1.xml with the platform separator.
            _devBasePath = devDocumentPath;

            // Append model to device path to correctly form the definition file path.
            _devDocumentPath = new StringBuilder(devDocumentPath)
                                        .Append(Path.DirectorySeparatorChar)
                                        .Append(devModel.name)
                                        .Append(Path.DirectorySeparatorChar)
                                        .Append(devModel.name)
                                        .Append(".xml")
                                        .ToString();

            BaseSet(DeviceGuid, devGuid);
            BaseSet(DeviceService, hsc);
            BaseSet(DidDeviceConnect, isConnected);
            BaseSet(DeviceThis, this);
            // ProductPath is the model folder without the file name, for example defs/M1.
            BaseSet(ProductPath, devDocumentPath + Path.DirectorySeparatorChar + devModel.name);
            BaseSet(Drivers, devModel);

            _ledmDevice = isLedmDevice;

            // Get any substitutions that need to be added to the container
            AddSubstitutions(GetFixedFriendlyName(friendlyNames), 
                             devModel.name, 
                             portName, 
                             addrsFromEnum, 
                             portNum, 
                             additionalInfo);

            // See if the hierarchy level applies. If it does, mark each level we need to read.
            _modelInheritance = new ArrayList();

            // Inherit it's own model definition
            _modelInheritance.Add(devModel.name);

            // Inherit the listed parent models:
            // Keep getting parents until there are no more.
            if (parents != null)
            {
                // Follows child-to-parent links in the parents map; with M1 mapped to P1 and P1 to
                // P0 the list becomes M1, P1, P0, and the walk stops at the first model with no
                // entry.
                for (string parentModel = parents[devModel.name]; (parentModel != null); parentModel = parents[parentModel])
                {
                    _modelInheritance.Add(parentModel);
                }

                // Loads the constructor lists of each existing model file, farthest ancestor
                // first, so a child's values overwrite its parents'.
                LoadModelList(devDocumentPath, true);
            }
            else
            {
                //Backward-compatibility with k2 when no parents.
                _devDefinition = RetrieveDeviceDefinitionObj;
                // Without a parents map only the device's own model file is read; if that file is
                // absent, opening the FileStream throws.
                LoadConstructor();
            }

            BaseSet(InheritedProducts, _modelInheritance);

            //Check if device's transport type needs to be overriden.
            string value = GetConnectionTypeOverride();
            if (value != null)
            {
                // The connectionTypeOverride entry comes from the constructor lists just loaded;
                // NONE or any other unlisted text matches no case and leaves the override at its
                // default, none.
                switch (value)
                {
                    case "FILE":
                        _connectionOverride = ConnectionOverride.file;
                        break;
                    case "NETWORK":
                        _connectionOverride = ConnectionOverride.networked;
                        break;
                    case "DIRECTCOMPOSITE":
                    case "DIRECTDOT4":
                        _connectionOverride = ConnectionOverride.usb;
                        break;
                }
            }
        }

        /// <summary>
        /// Get only device friendly name from friendly names.
        /// </summary>
        /// <param name="friendlyNames"> List of friendly names</param>
        /// <returns> Fixed FriendlyName </returns>
        protected string GetFixedFriendlyName(ArrayList friendlyNames)
        {
            // For example Office Printer 2 becomes Office_Printer_2; an empty list gives null,
            // which then becomes the FixedFriendlyName substitution.
            if (friendlyNames.Count > 0)
            {
                string name = (string)friendlyNames[0];
                return name.Replace(' ', '_');
            }

            return null;
        }

        /// <summary>
        /// Determine the list of substitutions (keys and values) that should be added to the container.
        /// </summary>
        /// <param name="devName">The fixed friendly name</param>
        /// <param name="devModel">The device Model</param>
        /// <param name="portName">The port name</param>
        /// <param name="addrsFromEnum">The Ip address list</param>
        /// <param name="devPort">The port number</param>
        /// <param name="additionalInfo">Any extra things to add.</param>
        protected void AddSubstitutions(string devName, 
                                        string devModel, 
                                        string portName,
                                        ArrayList addrsFromEnum,
                                        uint devPort,
                                        Hashtable additionalInfo)
        {
            
            // Rebuilt on each call, so earlier substitutions are discarded.
            _substitutions = new Hashtable();

            _substitutions[SubstitutionMarker + FixedFriendlyName + SubstitutionMarker] = devName;
            _substitutions[SubstitutionMarker + DeviceModel + SubstitutionMarker] = devModel;
            _substitutions[SubstitutionMarker + DevicePortName + SubstitutionMarker] = portName;
            // Only the first enumerated address is used; a null or empty list maps the token to
            // null.
            _substitutions[SubstitutionMarker + DeviceIpAddress + SubstitutionMarker] = (addrsFromEnum != null && addrsFromEnum.Count > 0) ? addrsFromEnum[0] : null;
            // The port is stored as a uint and turned into text only when substituted.
            _substitutions[SubstitutionMarker + DevicePort + SubstitutionMarker] = devPort;

			// Substitutions for backwards compatibility
            _substitutions[SubstitutionMarker + DeviceName + SubstitutionMarker] = devModel;
            // DeviceName maps to the model name and Address to the port number, not to a network
            // address.
            _substitutions[SubstitutionMarker + DeviceAddress + SubstitutionMarker] = devPort;

            // Add any additional substitutions
            if (additionalInfo != null)
            {
                IDictionaryEnumerator enumerator = additionalInfo.GetEnumerator();
                
                while(enumerator.MoveNext())
                {
                    // Extra keys are wrapped in markers and written to both the table and the
                    // container, so an extra key named Model replaces the built-in $$Model$$
                    // value.
                    string tempKey = SubstitutionMarker + enumerator.Key + SubstitutionMarker;
                    this._substitutions[tempKey] = enumerator.Value;
                    BaseSet(tempKey, enumerator.Value);
                }
            }
        }

        /// <summary>
        /// Creates a list of models inheritance.  
        /// Single Model Inheritance is supported.
        /// </summary>
        /// <param name="devDocumentPath">The current Path to device definition</param>
        protected void LoadModelList(string devDocumentPath, bool constructor)
        {
            // Walks the list backwards: for M1, P1, P0 it reads P0, then P1, then M1, skipping
            // models without a file, and leaves _devDefinition and _devDocumentPath on the last
            // file read.
            for (int index = _modelInheritance.Count; (index > 0); --index)
            {
                string model = (string)_modelInheritance[index - 1];
                
                _devDocumentPath = new StringBuilder(devDocumentPath)
                                        .Append(Path.DirectorySeparatorChar)
                                        .Append(model)
                                        .Append(Path.DirectorySeparatorChar)
                                        .Append(model)
                                        .Append(".xml")
                                        .ToString();

                if (File.Exists(_devDocumentPath))
                {
                    _devDefinition = RetrieveDeviceDefinitionObj;
                    // The same walk serves construction and the deferred load, so each model file
                    // is deserialized once for each.
                    if (constructor)
                    {
                        LoadConstructor();
                    }
                    else
                    {
                        LoadRestOfList();
                    }
                }
            }
        }
        #endregion

        #region PUBLIC PROPERTIES*********************

        public ArrayList InheritanceList
        {
            get { return _modelInheritance;  }
        }

        #endregion
		#region PUBLIC METHODS**********************

		/// <summary>
		/// Constructors is always loaded first.
		/// </summary>
		protected void LoadConstructor()
		{
            // load the constructor list
            LoadValues(DeviceDefinition.ConstructorList.ValueList);
            // Values load before objects so that object parameters can name them.
            LoadObjects(DeviceDefinition.ConstructorList.ObjectList);
		}

        /// <summary>
        /// Processes the Object and XML Object Manager Lists.
        /// </summary>
        protected void LoadRestOfList()
		{
			// Load the Xml Object Manager specific list
			LoadXmlObjectManagerList(DeviceDefinition.XmlObjectManagerList);

            // Finally, load the rest of the list
            LoadObjects(DeviceDefinition.ObjectList);
		}

        protected void LoadConnectionList(DeviceDefinitionConnection[] connectionList)
		{
			if (connectionList != null)
			{
				// parse the connection list to find the supported connection type
				for (int index = 0; index < connectionList.Length; index++)
				{
					// Only the first section whose name equals _connectionType is loaded; a null
					// _connectionType matches no section.
					if (connectionList[index].name.Equals(_connectionType))
					{
						// Load the connection specific list
						LoadValues(connectionList[index].ValueList);
						LoadObjects(connectionList[index].ObjectList);
						break; // allow no more than one supported transport level
					}
				}
			}
		}

		protected void LoadXmlObjectManagerList(DeviceDefinitionXmlObjectManager[] xmlObjectManagerList)
		{
			if (xmlObjectManagerList != null)
			{
				// If no XmlObjectManager name specified, pick LEDM if an LEDM device and PLSDM otherwise.
				if (_xmlObjectManagerName == null)
				{
					// The default only applies while no name was given; once set, it persists for
					// later calls.
					if (_ledmDevice)
					{
						_xmlObjectManagerName = "LedmXmlObjectManager";
					}
					else
					{
						_xmlObjectManagerName = "PlsdmXmlObjectManager";
					}
				}
				
				// parse the list to find the names
				for (int listIndex = 0; listIndex < xmlObjectManagerList.Length; listIndex++)
				{
					// Names are compared case-sensitively, and the break keeps a second section
					// with the same name from loading.
					if (xmlObjectManagerList[listIndex].name.Equals(_xmlObjectManagerName))
					{
						LoadValues(xmlObjectManagerList[listIndex].ValueList);
						LoadObjects(xmlObjectManagerList[listIndex].ObjectList);
						break; // allow no more than one supported transport level
					}
				}
			}
		}

        /// <summary>
        /// LoadValues
        /// </summary>
        /// <param name="values"></param>
        protected void LoadValues(ValueType[] values)
        {
            if (values != null)
            {
                for (int index = 0; index < values.Length; index++)
                {                    
                    // Substitution and type parsing happen before storing; a later value with the
                    // same name overwrites the earlier one.
                    object val = ParseValueType(values[index]);

                    BaseSet(values[index].name, val);
                }
            }
        }

        protected void LoadObjects(ObjectListTypeObject[] objects)
        {
            if (objects != null)
            {
                for (int t = 0; t < objects.Length; ++t)
                {
                    string name = objects[t].name;
                    string assembly = objects[t].assembly;
                    string className = objects[t].ClassName;

                    object[] paramList = objects[t].ParameterList;
                    object[] param = new object[paramList.Length];
                    for (int j = 0; j < paramList.Length; ++j)
                    {
                        object p = paramList[j];
						
                        // cast to see if parameter is a value or reference
                        ValueType vt = p as ValueType;
                        // Non-ValueType parameters are container keys resolved with BaseGet, so an
                        // object can receive an earlier value, an earlier object or ThisDevice; an
                        // unknown key yields null.
                        if (vt == null)
                        {
                            // handle reference
                            p = BaseGet(p as string);
                        }
                        else
                        {
                            // handle value
                            p = ParseValueType(vt);
                        }

                        param[j] = p;
                    }

                    // create the class and add it to our container
                    if (assembly == null)
                    {
                        // Without an assembly name, Type.GetType searches the calling assembly and
                        // mscorlib unless className is assembly-qualified; an instance that is not
                        // an IDeviceObject is rejected.
                        object obj = Activator.CreateInstance(Type.GetType(className), param) as IDeviceObject;
                        if (obj != null)
                        {
                            BaseSet(name, obj);
                        }
                        else
                        {
                            // class does not implement the interface
                            throw new DevKitBaseException(string.Format("Class {0} does not implement the IDeviceObject interface.  " +
                                "Class was not added to container.", className));
                        }
                    }
                    else
                    {
                        // load the assembly that contains our class type
                        Assembly asm = Assembly.Load(assembly);
                        Type type = asm.GetType(className);

                        // Assembly.GetType returns null for an unknown class name, which is turned
                        // into a descriptive error here.
                        if (type == null)
                        {
							throw new DevKitBaseException(string.Format("Error getting class type, {0}, from assembly, {1}.", className, assembly));
                        }

                        // create the class and add it to our container
                        try
                        {
                            // The rejection thrown below is itself caught by the handler and
                            // rethrown as a Failed to create class error.
                            object obj = Activator.CreateInstance(type, param) as IDeviceObject;
                            if (obj != null)
                            {
                                BaseSet(name, obj);
                            }
                            else
                            {
                                // class does not implement the interface
								throw new DevKitBaseException(string.Format("Class {0} does not implement the IDeviceObject interface.  " +
									"Class was not added to container.", className));
                            }
                        }
                        catch (Exception ex)
                        {
                            StringBuilder exceptMesg = new StringBuilder();
                            exceptMesg.Append(ex.Message);

                            // Appends each nested InnerException message on its own line, so
                            // errors wrapped by reflection keep their underlying cause in the
                            // final message.
                            while (ex.InnerException != null)
                            {
                                exceptMesg.Append("\r\n").Append(ex.InnerException.Message);
                                ex = GetInnerException(ex);
                            }

                            throw new DevKitBaseException("Failed to create class {0}: {1}", (int) DebugModes.PROD_ERROR, className, exceptMesg.ToString());
                        }
                    }
                }
            }
        }

        protected Exception GetInnerException(Exception e)
        {
            return e.InnerException;
        }

        /// <summary>
        /// ParseValueType(ValueType)
        /// </summary>
        /// <param name="valType"></param>
        /// <returns></returns>
        protected object ParseValueType(ValueType valType)
        {
            // Markers are replaced first, so a value $$Port$$ declared as integer becomes the port
            // number parsed to an int; text that does not parse makes the Parse call throw.
            object val = GetSubstitutedValue(valType.Value);
            if (valType.dataType.Equals("boolean"))
            {
                val = bool.Parse(val.ToString());
            }
            else if (valType.dataType.Equals("double"))
            {
                val = double.Parse(val.ToString());
            }
            else if (valType.dataType.Equals("integer"))
            {
                val = int.Parse(val.ToString());
            }
            else if (valType.dataType.Equals("short"))
            {
                val = short.Parse(val.ToString());
            }
            else if (valType.dataType.Equals("byte"))
            {
                val = byte.Parse(val.ToString());
            }
            else if (valType.dataType.Equals("string"))
            {
                val = val.ToString();
            }
            else
            {
                // kind of a catch-all
                val = val.ToString();
            }

            return val;
        }

		protected object GetSubstitutedValue(string key)
		{
			// attempt to find the substitution markers and replace embedded tokens
			int tokenLoc;

			// Keep loking for substitution marker until there is none
			tokenLoc = key.IndexOf(SubstitutionMarker, 0, key.Length);
			// Replaces one token per pass until no marker remains; any token missing from the
			// table aborts with an exception.
			while (tokenLoc != -1)
			{
				StringBuilder sb = new StringBuilder(key);
				string temp = key.Substring(tokenLoc);

				// Searching from offset 2 skips the opening marker: for a$$Model$$b, temp is
				// $$Model$$b, the closing marker is at 7 and the token is $$Model$$.
				tokenLoc = temp.IndexOf(SubstitutionMarker, SubstitutionMarker.Length);
				string token = temp.Substring(0, tokenLoc + SubstitutionMarker.Length);

				// An opening marker without a closing one yields the token $, which is not a table
				// key, so that case throws as well.
				if (_substitutions.ContainsKey(token))
				{
					sb.Replace(token, Convert.ToString(_substitutions[token]));
				}
				else
				{
					throw new DevKitBaseException("Key not found in Substitution Table for Device: " + key);
				}

				key = sb.ToString();
				// Rescans from the start, so markers produced by a substituted value are replaced
				// too.
				tokenLoc = key.IndexOf(SubstitutionMarker, 0, key.Length);
			}

			return key;
		}

		protected object ConvertToContainerElement(string val)
		{
			object result = val;
			// For example $$Port$$ becomes Port and returns that container entry; every $$ in the
			// string is removed, not just the outer pair.
			if (val.StartsWith("$$") && val.EndsWith("$$"))
			{
				// strip off $$s and return the associated object from the container
				result = this.BaseGet(val.Replace("$$", ""));
			}

			return result;
		}
		#endregion

		#region PROPERTIES
        protected DeviceDefinition RetrieveDeviceDefinitionResource
		{
			get
			{
				// Reads the definition embedded in the HPToolkit assembly; deserialization errors
				// are logged and rethrown.
				using(Stream stream = Assembly.Load("HPToolkit").GetManifestResourceStream("HPToolkit.DeviceDefinitionResource.xml"))
				{
					// create and get a DeviceDefinition object from the embedded
					// xml resource
					try
					{
						XmlSerializer serializer = new XmlSerializer(typeof(DeviceDefinition));
                        return (DeviceDefinition)serializer.Deserialize(stream);
					}
					catch (Exception ex)
					{
						DebugOutput.WriteLine("---> Device.RetrieveDeviceDefinitionObj:  Error: " +
							ex.Message, (int) DebugModes.PROD_ERROR);
						throw ex;
					}
				}
			}
		}

        protected DeviceDefinition RetrieveDeviceDefinitionObj
		{
			get
			{
				// Opens _devDocumentPath read-only with shared reads, so that path has to be set
				// before this property is read.
				using(FileStream fileStream = new FileStream(_devDocumentPath, FileMode.Open, FileAccess.Read, FileShare.Read))
				{
					// create and get a DeviceDefinition object from a file containing
					// the xml data
					try
					{
						XmlSerializer serializer = new XmlSerializer(typeof(DeviceDefinition));

                        return (DeviceDefinition)serializer.Deserialize(fileStream);
					}
					catch (Exception ex)
					{
						DebugOutput.WriteLine("---> Device.RetrieveDeviceDefinitionObj:  Error: " +
							ex.Message, (int) DebugModes.PROD_ERROR);
						throw ex;
					}
				}
			}
		}

        public DeviceDefinition DeviceDefinition
		{
			get
			{
				return _devDefinition;
			}
		}

        public enum ConnectionOverride
        {
            none,
            networked,
            usb,
            file
        }

        protected string GetConnectionTypeOverride()
        {
            // Reads the value loaded from the constructor lists; NONE stands for an absent entry.
            string type = (string)BaseGet("connectionTypeOverride");
            if (type != null)
            {
                return type;
            }
            return "NONE";
        }
        #endregion
        public bool Contains(string key)
        {
            // Goes through the indexer, so a miss can start the deferred load, and a key stored
            // with a null value reports false.
            return (this[key] != null);
        }
        public object this[string key]
        {
            get
            {
                object ret = BaseGet(key);
                // Only the first miss after construction starts the deferred load; clearing the
                // flag first keeps lookups made while loading from starting it again.
                if (ret == null && _initializingDevice)
                {
                    _initializingDevice = false;

                    if (!_deviceLoaded)
                    { 
                        // Devices built with a model chain reload through the model list; the
                        // PrinterInfo constructor leaves the list null, so the embedded
                        // definition's remaining lists are loaded instead.
                        if ((_modelInheritance != null) && (_modelInheritance.Count > 0))
                        {                                                    
                            // Load the Model List
                            LoadModelList(_devBasePath, false);
                        }
                        else
                        {
                            //Backward-compatibility with k2 when no parents.
                            LoadRestOfList();    
                        }
                        // Retries the lookup after loading; the result stays null if no list
                        // defines the key.
                        ret = BaseGet(key);
                        _deviceLoaded = true;
                    }
                }

                return ret;
            }
        }
	}
}
