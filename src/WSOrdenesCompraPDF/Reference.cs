namespace MIROLIX.SGR.Web.WebSite.Areas.SGR.WSOrdenesCompraPDF {
    using System.Web.Services;
    using System.Xml.Serialization;
    using System.Xml.Schema;


    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.3761.0")]
    public delegate void ZMM_WS_PDF_OCCompletedEventHandler(object sender, ZMM_WS_PDF_OCCompletedEventArgs e);

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.3761.0")]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [WebServiceBindingAttribute(Name="ZWS_PDF_OC", Namespace="urn:sap-com:document:sap:rfc:functions")]
    public partial class ZWS_PDF_OC : System.Web.Services.Protocols.SoapHttpClientProtocol {

        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("urn:sap-com:document:sap:rfc:functions:ZWS_PDF_OC:ZMM_WS_PDF_OCRequest", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Bare)]
        [return: XmlElementAttribute("ZMM_WS_PDF_OCResponse", Namespace="urn:sap-com:document:sap:rfc:functions")]
        public ZMM_WS_PDF_OCResponse ZMM_WS_PDF_OC([XmlElementAttribute("ZMM_WS_PDF_OC", Namespace="urn:sap-com:document:sap:rfc:functions")] ZMM_WS_PDF_OC ZMM_WS_PDF_OC1) {
            object[] results = this.Invoke("ZMM_WS_PDF_OC", new object[] {
                        ZMM_WS_PDF_OC1});
            return ((ZMM_WS_PDF_OCResponse)(results[0]));
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.3761.0")]
    [XmlTypeAttribute(AnonymousType=true, Namespace="urn:sap-com:document:sap:rfc:functions")]
    public partial class ZMM_WS_PDF_OC {

        /// <remarks/>
        [XmlElementAttribute(Form=XmlSchemaForm.Unqualified)]
        public string I_EBELN { get; set; }

        /// <remarks/>
        [XmlElementAttribute(Form=XmlSchemaForm.Unqualified)]
        public string I_LIFNR { get; set; }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.3761.0")]
    [XmlTypeAttribute(AnonymousType=true, Namespace="urn:sap-com:document:sap:rfc:functions")]
    public partial class ZMM_WS_PDF_OCResponse {

        /// <remarks/>
        [XmlElementAttribute(Form=XmlSchemaForm.Unqualified)]
        public string E_RESULTADO { get; set; }

        /// <remarks/>
        [XmlElementAttribute(Form=XmlSchemaForm.Unqualified)]
        public string E_RESULTADO_OBS { get; set; }

        /// <remarks/>
        [XmlElementAttribute(Form=XmlSchemaForm.Unqualified)]
        public string E_XSTRING { get; set; }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.3761.0")]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class ZMM_WS_PDF_OCCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {

        private object[] results;

        internal ZMM_WS_PDF_OCCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) :
                base(exception, cancelled, userState) {
            this.results = results;
        }

        /// <remarks/>
        public ZMM_WS_PDF_OCResponse Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((ZMM_WS_PDF_OCResponse)(this.results[0]));
            }
        }
    }
}
