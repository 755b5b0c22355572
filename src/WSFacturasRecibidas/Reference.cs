namespace MIROLIX.SGR.Web.WebSite.Areas.SGR.WSFacturasRecibidas {
    using System.Web.Services;
    using System.Xml.Serialization;
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.3761.0")]
    public delegate void ZSD_WS_FACTURAS_RECIBIDASCompletedEventHandler(object sender, ZSD_WS_FACTURAS_RECIBIDASCompletedEventArgs e);
}
