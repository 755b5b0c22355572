namespace MIROLIX.SGR.Web.WebSite.Areas.SGR.WSFacturasRecibidas {
    using System.Web.Services;
    using System.Xml.Serialization;
    using System.Xml.Schema;


    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.3761.0")]
    public delegate void ZSD_WS_FACTURAS_RECIBIDASCompletedEventHandler(object sender, ZSD_WS_FACTURAS_RECIBIDASCompletedEventArgs e);

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.3761.0")]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [WebServiceBindingAttribute(Name="ZWS_FACTURAS_RECIBIDAS", Namespace="urn:sap-com:document:sap:rfc:functions")]
    public partial class ZWS_FACTURAS_RECIBIDAS : System.Web.Services.Protocols.SoapHttpClientProtocol {

        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("urn:sap-com:document:sap:rfc:functions:ZWS_FACTURAS_RECIBIDAS:ZSD_WS_FACTURAS_RECIBIDASRequest", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Bare)]
        [return: XmlElementAttribute("ZSD_WS_FACTURAS_RECIBIDASResponse", Namespace="urn:sap-com:document:sap:rfc:functions")]
        public ZSD_WS_FACTURAS_RECIBIDASResponse ZSD_WS_FACTURAS_RECIBIDAS([XmlElementAttribute("ZSD_WS_FACTURAS_RECIBIDAS", Namespace="urn:sap-com:document:sap:rfc:functions")] ZSD_WS_FACTURAS_RECIBIDAS ZSD_WS_FACTURAS_RECIBIDAS1) {
            object[] results = this.Invoke("ZSD_WS_FACTURAS_RECIBIDAS", new object[] {
                        ZSD_WS_FACTURAS_RECIBIDAS1});
            return ((ZSD_WS_FACTURAS_RECIBIDASResponse)(results[0]));
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.3761.0")]
    [XmlTypeAttribute(AnonymousType=true, Namespace="urn:sap-com:document:sap:rfc:functions")]
    public partial class ZSD_WS_FACTURAS_RECIBIDAS {

        /// <remarks/>
        [XmlElementAttribute(Form=XmlSchemaForm.Unqualified)]
        public string I_BUKRS { get; set; }

        /// <remarks/>
        [XmlElementAttribute(Form=XmlSchemaForm.Unqualified)]
        public string I_ESTADO { get; set; }

        /// <remarks/>
        [XmlElementAttribute(Form=XmlSchemaForm.Unqualified)]
        public string I_FPAGO1 { get; set; }

        /// <remarks/>
        [XmlElementAttribute(Form=XmlSchemaForm.Unqualified)]
        public string I_FPAGO2 { get; set; }

        /// <remarks/>
        [XmlElementAttribute(Form=XmlSchemaForm.Unqualified)]
        public string I_FVENC1 { get; set; }

        /// <remarks/>
        [XmlElementAttribute(Form=XmlSchemaForm.Unqualified)]
        public string I_FVENC2 { get; set; }

        /// <remarks/>
        [XmlElementAttribute(Form=XmlSchemaForm.Unqualified)]
        public string I_LIFNR { get; set; }

        /// <remarks/>
        [XmlElementAttribute(Form=XmlSchemaForm.Unqualified)]
        public string I_TPAGO { get; set; }

        /// <remarks/>
        [XmlElementAttribute(Form=XmlSchemaForm.Unqualified)]
        public string I_XBLNR { get; set; }

        /// <remarks/>
        [XmlArrayAttribute(Form=XmlSchemaForm.Unqualified)]
        [XmlArrayItemAttribute("item", Form=XmlSchemaForm.Unqualified, IsNullable=false)]
        public ZSD_ES_SALIDA_FAC_REC[] T_SALIDA { get; set; }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.3761.0")]
    [XmlTypeAttribute(AnonymousType=true, Namespace="urn:sap-com:document:sap:rfc:functions")]
    public partial class ZSD_WS_FACTURAS_RECIBIDASResponse {

        /// <remarks/>
        [XmlArrayAttribute(Form=XmlSchemaForm.Unqualified)]
        [XmlArrayItemAttribute("item", Form=XmlSchemaForm.Unqualified, IsNullable=false)]
        public ZSD_ES_SALIDA_FAC_REC[] T_SALIDA { get; set; }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.3761.0")]
    [XmlTypeAttribute(Namespace="urn:sap-com:document:sap:rfc:functions")]
    public partial class ZSD_ES_SALIDA_FAC_REC {

        /// <remarks/>
        [XmlElementAttribute(Form=XmlSchemaForm.Unqualified)]
        public string BUKRS { get; set; }

        /// <remarks/>
        [XmlElementAttribute(Form=XmlSchemaForm.Unqualified)]
        public string TIDOC { get; set; }

        /// <remarks/>
        [XmlElementAttribute(Form=XmlSchemaForm.Unqualified)]
        public string XBLNR { get; set; }

        /// <remarks/>
        [XmlElementAttribute(Form=XmlSchemaForm.Unqualified)]
        public string LIFNR { get; set; }

        /// <remarks/>
        [XmlElementAttribute(Form=XmlSchemaForm.Unqualified)]
        public string NAME1 { get; set; }

        /// <remarks/>
        [XmlElementAttribute(Form=XmlSchemaForm.Unqualified)]
        public string BLDAT { get; set; }

        /// <remarks/>
        [XmlElementAttribute(Form=XmlSchemaForm.Unqualified)]
        public string FVENC { get; set; }

        /// <remarks/>
        [XmlElementAttribute(Form=XmlSchemaForm.Unqualified)]
        public decimal AFECTO { get; set; }

        /// <remarks/>
        [XmlElementAttribute(Form=XmlSchemaForm.Unqualified)]
        public decimal EXENTO { get; set; }

        /// <remarks/>
        [XmlElementAttribute(Form=XmlSchemaForm.Unqualified)]
        public decimal MONIVA { get; set; }

        /// <remarks/>
        [XmlElementAttribute(Form=XmlSchemaForm.Unqualified)]
        public decimal MONIMP { get; set; }

        /// <remarks/>
        [XmlElementAttribute(Form=XmlSchemaForm.Unqualified)]
        public decimal WRTBR { get; set; }

        /// <remarks/>
        [XmlElementAttribute(Form=XmlSchemaForm.Unqualified)]
        public decimal SALDO { get; set; }

        /// <remarks/>
        [XmlElementAttribute(Form=XmlSchemaForm.Unqualified)]
        public string ESTADO { get; set; }

        /// <remarks/>
        [XmlElementAttribute(Form=XmlSchemaForm.Unqualified)]
        public string FPAGO { get; set; }

        /// <remarks/>
        [XmlElementAttribute(Form=XmlSchemaForm.Unqualified)]
        public string TPAGO { get; set; }

        /// <remarks/>
        [XmlElementAttribute(Form=XmlSchemaForm.Unqualified)]
        public string BELNR { get; set; }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.3761.0")]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class ZSD_WS_FACTURAS_RECIBIDASCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {

        private object[] results;

        internal ZSD_WS_FACTURAS_RECIBIDASCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) :
                base(exception, cancelled, userState) {
            this.results = results;
        }

        /// <remarks/>
        public ZSD_WS_FACTURAS_RECIBIDASResponse Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((ZSD_WS_FACTURAS_RECIBIDASResponse)(this.results[0]));
            }
        }
    }
}
