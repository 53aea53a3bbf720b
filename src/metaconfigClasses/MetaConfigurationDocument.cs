namespace VeldaTra.metaconfigClasses {
    
    
    /// <summary>
    /// Root of a .compmeta file: one Component element.
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1590.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.renbeto.com/schema/metaconfig")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://www.renbeto.com/schema/metaconfig", IsNullable=false)]
    public partial class MetaConfigurationDocument {
        
        private object itemField;
        
        [System.Xml.Serialization.XmlElementAttribute("Component", typeof(ComponentDefinition))]
        public object Item {
            get {
                return this.itemField;
            }
            set {
                this.itemField = value;
            }
        }
    }
}
