/*
 * XmlSerializer classes of a device definition file (<model>/<model>.xml under a products folder, or the
 * embedded DeviceDefinitionResource.xml), as Device reads them. Its layout:
 *
 * <DeviceDefinition>
 *   <ConstructorList> <ValueList>...</ValueList> <ObjectList>...</ObjectList> </ConstructorList>
 *   <XmlObjectManagerList> <XmlObjectManager name="LedmXmlObjectManager"> ValueList, ObjectList </XmlObjectManager> </XmlObjectManagerList>
 *   <ObjectList> <Object name="key" assembly="assembly name"> <ClassName>type</ClassName>
 *       <ParameterList> <Value dataType="integer">3</Value> <Reference>container key</Reference> </ParameterList> </Object> </ObjectList>
 * </DeviceDefinition>
 *
 * A value is <Value name="key" dataType="string|boolean|double|integer|short|byte">text</Value>.
 */
namespace Com.HP.App.HPToolkit.HPDevice
{
    #region [ DeviceDefinition CLASS DEFINITIONS ]
    /// <remarks/>
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public class DeviceDefinition {
        /// <remarks/>
        public DeviceDefinitionConstructorList ConstructorList;

        /// <remarks/>
        [System.Xml.Serialization.XmlArrayItemAttribute("XmlObjectManager", IsNullable=false)]
        public DeviceDefinitionXmlObjectManager[] XmlObjectManagerList;

        /// <remarks/>
        [System.Xml.Serialization.XmlArrayItemAttribute("Object", IsNullable=false)]
        public ObjectListTypeObject[] ObjectList;
    }

    /// <remarks/>
    public class DeviceDefinitionConstructorList {
        /// <remarks/>
        [System.Xml.Serialization.XmlArrayItemAttribute("Value", IsNullable=false)]
        public ValueType[] ValueList;

        /// <remarks/>
        [System.Xml.Serialization.XmlArrayItemAttribute("Object", IsNullable=false)]
        public ObjectListTypeObject[] ObjectList;
    }

    /// <remarks/>
    public class DeviceDefinitionXmlObjectManager : DeviceDefinitionConstructorList {
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string name;
    }

    /// <remarks/>
    public class DeviceDefinitionConnection : DeviceDefinitionConstructorList {
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string name;
    }

    /// <remarks/>
    public class ValueType {
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string name;

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string dataType;

        /// <remarks/>
        [System.Xml.Serialization.XmlTextAttribute()]
        public string Value;
    }

    /// <remarks/>
    public class ObjectListTypeObject {
        /// <remarks/>
        public string ClassName;

        /// <remarks/>
        [System.Xml.Serialization.XmlArrayItemAttribute("Value", typeof(ValueType), IsNullable=false)]
        [System.Xml.Serialization.XmlArrayItemAttribute("Reference", typeof(string), IsNullable=false)]
        public object[] ParameterList;

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string name;

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string assembly;
    }
    #endregion
}
