/*
 * Registers the SGR MVC area with one route in which the action defaults to Index and id is
 * optional.
 */
using System.Web.Mvc;

namespace MIROLIX.SGR.Web.WebSite.Areas.SGR
{
    /// <summary>The SGR area: SGR/{controller}/{action}/{id}, views in ~/Areas/SGR/Views.</summary>
    public class SGRAreaRegistration : AreaRegistration
    {
        public override string AreaName { get { return "SGR"; } }

        public override void RegisterArea(AreaRegistrationContext context)
        {
            // Because a namespace is given, controllers are looked up only in that namespace, and
            // a controller with the same name elsewhere is not chosen.
            context.MapRoute("SGR_default", "SGR/{controller}/{action}/{id}", new { action = "Index", id = UrlParameter.Optional },
                new[] { "MIROLIX.SGR.Web.WebSite.Areas.SGR.Controller" });
        }
    }
}
