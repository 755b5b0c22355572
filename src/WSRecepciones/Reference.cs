namespace MIROLIX.SGR.Web.WebSite.Areas.SGR.WSRecepciones {
    using System.Web.Services;
    using System.Xml.Serialization;
    using System.Xml.Schema;


    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.3761.0")]
    public delegate void ZMM_WS_RECEPCION_MAT_SERVCompletedEventHandler(object sender, ZMM_WS_RECEPCION_MAT_SERVCompletedEventArgs e);

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.3761.0")]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [WebServiceBindingAttribute(Name="ZWS_RECEPCION_MAT_SERV", Namespace="urn:sap-com:document:sap:rfc:functions")]
    public partial class ZWS_RECEPCION_MAT_SERV : System.Web.Services.Protocols.SoapHttpClientProtocol {

        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("urn:sap-com:document:sap:rfc:functions:ZWS_RECEPCION_MAT_SERV:ZMM_WS_RECEPCION_MAT_SERVRequest", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Bare)]
        [return: XmlElementAttribute("ZMM_WS_RECEPCION_MAT_SERVResponse", Namespace="urn:sap-com:document:sap:rfc:functions")]
        public ZMM_WS_RECEPCION_MAT_SERVResponse ZMM_WS_RECEPCION_MAT_SERV([XmlElementAttribute("ZMM_WS_RECEPCION_MAT_SERV", Namespace="urn:sap-com:document:sap:rfc:functions")] ZMM_WS_RECEPCION_MAT_SERV ZMM_WS_RECEPCION_MAT_SERV1) {
            object[] results = this.Invoke("ZMM_WS_RECEPCION_MAT_SERV", new object[] {
                        ZMM_WS_RECEPCION_MAT_SERV1});
            return ((ZMM_WS_RECEPCION_MAT_SERVResponse)(results[0]));
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.3761.0")]
    [XmlTypeAttribute(AnonymousType=true, Namespace="urn:sap-com:document:sap:rfc:functions")]
    public partial class ZMM_WS_RECEPCION_MAT_SERV {

        /// <remarks/>
        [XmlElementAttribute(Form=XmlSchemaForm.Unqualified)]
        public string I_AEDAT { get; set; }

        /// <remarks/>
        [XmlElementAttribute(Form=XmlSchemaForm.Unqualified)]
        public string I_BEDAT { get; set; }

        /// <remarks/>
        [XmlElementAttribute(Form=XmlSchemaForm.Unqualified)]
        public string I_EBELN { get; set; }

        /// <remarks/>
        [XmlElementAttribute(Form=XmlSchemaForm.Unqualified)]
        public string I_EKORG { get; set; }

        /// <remarks/>
        [XmlElementAttribute(Form=XmlSchemaForm.Unqualified)]
        public string I_LIFNR { get; set; }

        /// <remarks/>
        [XmlArrayAttribute(Form=XmlSchemaForm.Unqualified)]
        [XmlArrayItemAttribute("item", Form=XmlSchemaForm.Unqualified, IsNullable=false)]
        public ZMM_ES_SALIDA_RECEP_MAT_SERV[] T_SALIDA { get; set; }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.3761.0")]
    [XmlTypeAttribute(AnonymousType=true, Namespace="urn:sap-com:document:sap:rfc:functions")]
    public partial class ZMM_WS_RECEPCION_MAT_SERVResponse {

        /// <remarks/>
        [XmlArrayAttribute(Form=XmlSchemaForm.Unqualified)]
        [XmlArrayItemAttribute("item", Form=XmlSchemaForm.Unqualified, IsNullable=false)]
        public ZMM_ES_SALIDA_RECEP_MAT_SERV[] T_SALIDA { get; set; }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.3761.0")]
    [XmlTypeAttribute(Namespace="urn:sap-com:document:sap:rfc:functions")]
    public partial class ZMM_ES_SALIDA_RECEP_MAT_SERV {

        /// <remarks/>
        [XmlElementAttribute(Form=XmlSchemaForm.Unqualified)]
        public string TIDOC { get; set; }

        /// <remarks/>
        [XmlElementAttribute(Form=XmlSchemaForm.Unqualified)]
        public string NUDOC { get; set; }

        /// <remarks/>
        [XmlElementAttribute(Form=XmlSchemaForm.Unqualified)]
        public string LIFNR { get; set; }

        /// <remarks/>
        [XmlElementAttribute(Form=XmlSchemaForm.Unqualified)]
        public string NAME1 { get; set; }

        /// <remarks/>
        [XmlElementAttribute(Form=XmlSchemaForm.Unqualified)]
        public string LGORT { get; set; }

        /// <remarks/>
        [XmlElementAttribute(Form=XmlSchemaForm.Unqualified)]
        public string KWERT { get; set; }

        /// <remarks/>
        [XmlElementAttribute(Form=XmlSchemaForm.Unqualified)]
        public string EBELN { get; set; }

        /// <remarks/>
        [XmlElementAttribute(Form=XmlSchemaForm.Unqualified)]
        public string CPUDT { get; set; }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.3761.0")]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class ZMM_WS_RECEPCION_MAT_SERVCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {

        private object[] results;

        internal ZMM_WS_RECEPCION_MAT_SERVCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) :
                base(exception, cancelled, userState) {
            this.results = results;
        }

        /// <remarks/>
        public ZMM_WS_RECEPCION_MAT_SERVResponse Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((ZMM_WS_RECEPCION_MAT_SERVResponse)(this.results[0]));
            }
        }
    }
}
