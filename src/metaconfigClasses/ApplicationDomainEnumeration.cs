namespace VeldaTra.metaconfigClasses {
    
    

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1590.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.renbeto.com/schema/metaconfig")]
    public enum ApplicationDomainEnumeration {
        
        CPLUSPLUS,
        
        IEC61131_3,
        
        MATLAB,
    }
}
