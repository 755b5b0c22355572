/*
 * Registers the SGR area's routes into an empty RouteCollection, then resolves a mocked request
 * for ~/SGR/OC/Index against them. The test checks that the request lands on area SGR, controller
 * OC and action Index, and that the route is limited to the area's controller namespace.
 */
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;
using MIROLIX.SGR.Web.WebSite.Areas.SGR;
using Moq;
using Xunit;

namespace SGR.Tests
{
    public class AreaRegistrationTests
    {
        [Fact]
        public void Routes_an_SGR_url_to_the_areas_controller()
        {
            RouteCollection routes = new RouteCollection();
            SGRAreaRegistration area = new SGRAreaRegistration();
            area.RegisterArea(new AreaRegistrationContext(area.AreaName, routes));
            // DefaultValue.Mock makes Moq return a mock for any member without a setup, so
            // c.Request is itself a mock and the chained Setup can give it a path.
            Mock<HttpContextBase> context = new Mock<HttpContextBase> { DefaultValue = DefaultValue.Mock };
            context.Setup(c => c.Request.AppRelativeCurrentExecutionFilePath).Returns("~/SGR/OC/Index");

            RouteData data = routes.GetRouteData(context.Object);

            Assert.Equal("SGR", data.DataTokens["area"]);
            Assert.Equal("OC", data.Values["controller"]);
            Assert.Equal("Index", data.Values["action"]);
            Assert.Equal(new[] { "MIROLIX.SGR.Web.WebSite.Areas.SGR.Controller" }, (string[])data.DataTokens["Namespaces"]);
        }
    }
}
