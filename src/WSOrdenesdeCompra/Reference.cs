namespace MIROLIX.SGR.Web.WebSite.Areas.SGR.WSOrdenesdeCompra {
    using System.Web.Services;
    using System.Xml.Serialization;
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.3761.0")]
    public delegate void ZMM_WS_VER_ORDENES_COMPRACompletedEventHandler(object sender, ZMM_WS_VER_ORDENES_COMPRACompletedEventArgs e);
}
