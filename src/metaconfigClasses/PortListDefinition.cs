namespace VeldaTra.metaconfigClasses {
    
    
    /// <summary>
    /// The component's ports, one Port element each.
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1590.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.renbeto.com/schema/metaconfig")]
    public partial class PortListDefinition {
        
        private PortDefinition[] portField;
        
        [System.Xml.Serialization.XmlElementAttribute("Port")]
        public PortDefinition[] Port {
            get {
                return this.portField;
            }
            set {
                this.portField = value;
            }
        }
    }
}
