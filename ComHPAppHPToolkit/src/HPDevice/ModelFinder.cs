/*
 * Builds a lookup from printer driver name to model description by reading a DriverList.xml file
 * in each immediate subfolder of a driver root. XmlSerializer deserializes each file into
 * DriverList and DriverListModel objects. Every driver listed under a model becomes a key pointing
 * to that model, and a model with an inherits attribute also records its parent model name in
 * Parents. Loading more folders adds to the same collection, so a later entry replaces an earlier
 * one with the same key.
 */
namespace Com.HP.App.HPToolkit.HPDevice
{
    using System.Collections.Specialized;
    using System;
    using System.Xml.Serialization;
    using System.Xml;
    using System.IO;
    using Com.HP.App.HPTools.HPDebug;

    public class ModelFinder : NameObjectCollectionBase  
    {

        #region [ protected members ]

        protected Type _dynXmlType;
        protected string _xmlFileName;
        /// <summary>
        /// Maps a model name to the name of the model it inherits from; it is filled during loading
        /// and exposed as Parents.
        /// </summary>
        protected NameValueCollection _inheritedModels;
       
        #endregion

        #region [ DriverList Loader methods ]

        public ModelFinder()
        {
            this._inheritedModels = new NameValueCollection();
        }

        /// <summary>
        /// Returns the XML model given a driver name
        /// </summary>
        public DriverListModel this[string key]
        {
            get
            {
               // Returns null for an unknown driver name; with the default
               // NameObjectCollectionBase constructor, key comparison is case-insensitive.
               return (DriverListModel) this.BaseGet(key); 
            }
        }

        /// <summary>
        /// Concatenated directly onto each subfolder path, so the file must sit directly in that
        /// folder under this exact name.
        /// </summary>
        protected readonly string DriverListFile = Path.DirectorySeparatorChar + "DriverList.xml";

        /// <summary>
        /// Loads all the object definitions in a given folder.  Returns the 
        /// number of entries loaded.
        /// </summary>
        /// <param name="basePath">Base path of root driver folder.</param>
        /// <returns>Number of models loaded</returns>
        public int LoadModels(string basePath)
        {
            int entriesLoaded = 0;
            DirectoryInfo baseDir = new DirectoryInfo(basePath);
            // A missing base folder yields zero rather than an exception.
            if (baseDir.Exists)
            {
                
                // Only immediate subfolders are searched; nested folders are skipped.
                string [] subDirs = Directory.GetDirectories(basePath);
                
                foreach(string subDir in subDirs)
                {
                    FileInfo driverListFile = new FileInfo(subDir + DriverListFile);       
                    if (driverListFile.Exists)
                    {
                        DriverList driverList = GetDriverListXmlObject(driverListFile);
                        AddDriverListToMasterList(driverList);
                        // Counts files loaded, not models or drivers: a file listing three models
                        // adds one.
                        ++entriesLoaded;
                    }
                }
            }

            return entriesLoaded;
        }

        /// <summary>
        /// Given a FileInfo object pointing to a drivers DriverList.xml file,
        /// a Xml Serialized version of a DriverList is returned.
        /// </summary> 
        protected DriverList GetDriverListXmlObject(FileInfo driverListFile)
        {
            // The file is opened read-only with read sharing, and the using block closes it
            // whether or not deserialization succeeds.
            using (FileStream fs = new System.IO.FileStream(driverListFile.FullName, FileMode.Open,
                FileAccess.Read, FileShare.Read)) 
            {
                try 
                {
                    XmlSerializer xs = new System.Xml.Serialization.XmlSerializer(typeof(DriverList));
                    return (DriverList) xs.Deserialize(fs);
                }
                catch (Exception ex)
                {
                    // A deserialization failure is logged and rethrown, so one bad file ends
                    // LoadModels and the remaining folders are not read.
                    DebugOutput.WriteLine("ModelFinder.LoadDriverList: exception: {0}",
                        (int) DebugModes.PROD_ERROR, ex.Message);
                    throw ex;
                }
            }
        }
        
        /// <summary>
        /// Given a XmlSerialized DriverList object, the model objects
        /// in the list are loaded into the model finder by key name.
        /// </summary>
        protected void AddDriverListToMasterList(DriverList driverList)
        {
            DriverListModel [] driverListModelArray = driverList.Model ?? new DriverListModel[0];
            foreach(DriverListModel driverListModel in driverListModelArray)
            {
                //check to see if inherited model
                string inheritedModel = driverListModel.inherits;
                if (inheritedModel != null) 
                {
                    // A model seen again replaces its earlier parent name.
                    this._inheritedModels[driverListModel.name] = inheritedModel;
                }

                //put the model in the collection 
                String [] driverArray = driverListModel.Driver ?? new String[0];
                foreach(String driverName in driverArray)
                {
                    // BaseSet adds or replaces, so a driver name listed in several models ends up
                    // mapped to the last one loaded.
                    this.BaseSet(driverName, driverListModel);
                }
            }
        }

        public NameValueCollection Parents
        {
            get
            {
               // Returns the live collection, so changes made by the caller affect this finder.
               return this._inheritedModels;
            }
        }
       
        #endregion
    }

    #region [ DriverList CLASS DEFINITIONS ]
    /// <remarks/>
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public class DriverList {
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Model")]
        public DriverListModel[] Model;
    }

    /// <remarks/>
    public class DriverListModel {
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Driver")]
        public string[] Driver;

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string name;

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string inherits;

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string connectionType;

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string partNumber;
    }
    #endregion
} 
