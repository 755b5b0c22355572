namespace MIROLIX.SGR.Web.WebSite.Areas.SGR.WSOrdenesdeCompra {
    using System.Web.Services;
    using System.Xml.Serialization;
    using System.Xml.Schema;


    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.3761.0")]
    public delegate void ZMM_WS_VER_ORDENES_COMPRACompletedEventHandler(object sender, ZMM_WS_VER_ORDENES_COMPRACompletedEventArgs e);

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.3761.0")]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [WebServiceBindingAttribute(Name="zmm_ws_voc", Namespace="urn:sap-com:document:sap:rfc:functions")]
    public partial class zmm_ws_voc : System.Web.Services.Protocols.SoapHttpClientProtocol {

        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("urn:sap-com:document:sap:rfc:functions:zmm_ws_voc:ZMM_WS_VER_ORDENES_COMPRARequest", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Bare)]
        [return: XmlElementAttribute("ZMM_WS_VER_ORDENES_COMPRAResponse", Namespace="urn:sap-com:document:sap:rfc:functions")]
        public ZMM_WS_VER_ORDENES_COMPRAResponse ZMM_WS_VER_ORDENES_COMPRA([XmlElementAttribute("ZMM_WS_VER_ORDENES_COMPRA", Namespace="urn:sap-com:document:sap:rfc:functions")] ZMM_WS_VER_ORDENES_COMPRA ZMM_WS_VER_ORDENES_COMPRA1) {
            object[] results = this.Invoke("ZMM_WS_VER_ORDENES_COMPRA", new object[] {
                        ZMM_WS_VER_ORDENES_COMPRA1});
            return ((ZMM_WS_VER_ORDENES_COMPRAResponse)(results[0]));
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.3761.0")]
    [XmlTypeAttribute(AnonymousType=true, Namespace="urn:sap-com:document:sap:rfc:functions")]
    public partial class ZMM_WS_VER_ORDENES_COMPRA {

        /// <remarks/>
        [XmlArrayAttribute(Form=XmlSchemaForm.Unqualified)]
        [XmlArrayItemAttribute("item", Form=XmlSchemaForm.Unqualified, IsNullable=false)]
        public ZMM_T_OUT_OC[] E_TABLA { get; set; }

        /// <remarks/>
        [XmlElementAttribute(Form=XmlSchemaForm.Unqualified)]
        public string I_FECHAD { get; set; }

        /// <remarks/>
        [XmlElementAttribute(Form=XmlSchemaForm.Unqualified)]
        public string I_FECHAH { get; set; }

        /// <remarks/>
        [XmlElementAttribute(Form=XmlSchemaForm.Unqualified)]
        public string I_NUMOC { get; set; }

        /// <remarks/>
        [XmlElementAttribute(Form=XmlSchemaForm.Unqualified)]
        public string I_ORGCOMP { get; set; }

        /// <remarks/>
        [XmlElementAttribute(Form=XmlSchemaForm.Unqualified)]
        public string I_RUTPROV { get; set; }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.3761.0")]
    [XmlTypeAttribute(AnonymousType=true, Namespace="urn:sap-com:document:sap:rfc:functions")]
    public partial class ZMM_WS_VER_ORDENES_COMPRAResponse {

        /// <remarks/>
        [XmlArrayAttribute(Form=XmlSchemaForm.Unqualified)]
        [XmlArrayItemAttribute("item", Form=XmlSchemaForm.Unqualified, IsNullable=false)]
        public ZMM_T_OUT_OC[] E_TABLA { get; set; }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.3761.0")]
    [XmlTypeAttribute(Namespace="urn:sap-com:document:sap:rfc:functions")]
    public partial class ZMM_T_OUT_OC {

        /// <remarks/>
        [XmlElementAttribute(Form=XmlSchemaForm.Unqualified)]
        public string NUMOC { get; set; }

        /// <remarks/>
        [XmlElementAttribute(Form=XmlSchemaForm.Unqualified)]
        public string POSOC { get; set; }

        /// <remarks/>
        [XmlElementAttribute(Form=XmlSchemaForm.Unqualified)]
        public string TIPOC { get; set; }

        /// <remarks/>
        [XmlElementAttribute(Form=XmlSchemaForm.Unqualified)]
        public string RUTPROV { get; set; }

        /// <remarks/>
        [XmlElementAttribute(Form=XmlSchemaForm.Unqualified)]
        public string NOMPROV { get; set; }

        /// <remarks/>
        [XmlElementAttribute(Form=XmlSchemaForm.Unqualified)]
        public string FECHAOC { get; set; }

        /// <remarks/>
        [XmlElementAttribute(Form=XmlSchemaForm.Unqualified)]
        public string FECHAEN { get; set; }

        /// <remarks/>
        [XmlElementAttribute(Form=XmlSchemaForm.Unqualified)]
        public string TXTMAT { get; set; }

        /// <remarks/>
        [XmlElementAttribute(Form=XmlSchemaForm.Unqualified)]
        public decimal CANTI { get; set; }

        /// <remarks/>
        [XmlElementAttribute(Form=XmlSchemaForm.Unqualified)]
        public string UNID { get; set; }

        /// <remarks/>
        [XmlElementAttribute(Form=XmlSchemaForm.Unqualified)]
        public decimal PRECNT { get; set; }

        /// <remarks/>
        [XmlElementAttribute(Form=XmlSchemaForm.Unqualified)]
        public string MONEDA { get; set; }

        /// <remarks/>
        [XmlElementAttribute(Form=XmlSchemaForm.Unqualified)]
        public decimal MONTOC { get; set; }

        /// <remarks/>
        [XmlElementAttribute(Form=XmlSchemaForm.Unqualified)]
        public string SALDOC { get; set; }

        /// <remarks/>
        [XmlElementAttribute(Form=XmlSchemaForm.Unqualified)]
        public string AFEXE { get; set; }

        /// <remarks/>
        [XmlElementAttribute(Form=XmlSchemaForm.Unqualified)]
        public string LUGENTR { get; set; }

        /// <remarks/>
        [XmlElementAttribute(Form=XmlSchemaForm.Unqualified)]
        public string ESTOC { get; set; }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.3761.0")]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class ZMM_WS_VER_ORDENES_COMPRACompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {

        private object[] results;

        internal ZMM_WS_VER_ORDENES_COMPRACompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) :
                base(exception, cancelled, userState) {
            this.results = results;
        }

        /// <remarks/>
        public ZMM_WS_VER_ORDENES_COMPRAResponse Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((ZMM_WS_VER_ORDENES_COMPRAResponse)(this.results[0]));
            }
        }
    }
}
