namespace VeldaTra.TicClass {
    
    
    /// <summary>
    /// Root of a .tic file: one E element.
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1590.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public partial class TIC {
        
        private E eField;
        
        public E E {
            get {
                return this.eField;
            }
            set {
                this.eField = value;
            }
        }
    }
    
    /// <summary>
    /// Element: attribute n, then its attribute list AL and its element list EL, in that order
    /// (the importer reads AL as first and EL as last child).
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1590.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="")]
    public partial class E {
        
        private A[] alField;
        
        private E[] elField;
        
        private string nField;
        
        [System.Xml.Serialization.XmlArrayItemAttribute(IsNullable=false)]
        public A[] AL {
            get {
                return this.alField;
            }
            set {
                this.alField = value;
            }
        }
        
        [System.Xml.Serialization.XmlArrayItemAttribute(IsNullable=false)]
        public E[] EL {
            get {
                return this.elField;
            }
            set {
                this.elField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string n {
            get {
                return this.nField;
            }
            set {
                this.nField = value;
            }
        }
    }
    
    /// <summary>
    /// Attribute: name n and its value as a V child element.
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1590.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="")]
    public partial class A {
        
        private object itemField;
        
        private string nField;
        
        [System.Xml.Serialization.XmlElementAttribute("V", typeof(V))]
        public object Item {
            get {
                return this.itemField;
            }
            set {
                this.itemField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string n {
            get {
                return this.nField;
            }
            set {
                this.nField = value;
            }
        }
    }
    
    /// <summary>
    /// Value: the text of the element.
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1590.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="")]
    public partial class V {
        
        private string valueField;
        
        [System.Xml.Serialization.XmlTextAttribute()]
        public string Value {
            get {
                return this.valueField;
            }
            set {
                this.valueField = value;
            }
        }
    }
}
