namespace MIROLIX.SGR.Web.WebSite.Areas.SGR.WSRecepciones {
    using System.Web.Services;
    using System.Xml.Serialization;


    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.3761.0")]
    public delegate void ZMM_WS_RECEPCION_MAT_SERVCompletedEventHandler(object sender, ZMM_WS_RECEPCION_MAT_SERVCompletedEventArgs e);
}
