namespace VeldaTra.metaconfigClasses {
    
    
    /// <summary>
    /// A component: its type name, then its program group list and its port list.
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1590.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.renbeto.com/schema/metaconfig")]
    public partial class ComponentDefinition {
        
        private object[] itemsField;
        
        private string typeField;
        
        [System.Xml.Serialization.XmlElementAttribute("Programs", typeof(ProgramGroupListDefinition))]
        [System.Xml.Serialization.XmlElementAttribute("Ports", typeof(PortListDefinition))]
        public object[] Items {
            get {
                return this.itemsField;
            }
            set {
                this.itemsField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string type {
            get {
                return this.typeField;
            }
            set {
                this.typeField = value;
            }
        }
    }
}
