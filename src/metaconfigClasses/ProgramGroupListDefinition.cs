namespace VeldaTra.metaconfigClasses {
    
    
    /// <summary>
    /// The component's program group list; the export writes it empty.
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1590.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.renbeto.com/schema/metaconfig")]
    public partial class ProgramGroupListDefinition {
    }
}
