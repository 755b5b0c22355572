using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using MIROLIX.Core.Business;
using MIROLIX.SGR.Web.WebSite.Areas.SGR.Authorize;
using System.Reflection;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Security.Claims;
using System.Threading;
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;
using Moq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SGR.Tests
{
    /// <summary>The site as the tests see it: one database made by the site's own routine, the seeded users and
    /// companies, and controllers joined to a request, a session and a signed-in user.</summary>
    public static class TestSite
    {
        public const string StaffId = "11111111-1111-1111-1111-111111111111";
        public const string StaffName = "staff@sgr.example";
        public const string SupplierUserId = "22222222-2222-2222-2222-222222222222";
        public const string SupplierUserName = "proveedor@sgr.example";
        public const string Dalvozo = "256A7808-7B0B-4B1B-B3AF-718ED3A59C81";
        public const string Quasanix = "7C1D2E3F-4A5B-4C6D-8E9F-0A1B2C3D4E5F";

        static TestSite()
        {
            // Under Mono the first use of System.Web's configuration (a SOAP client, HttpUtility, routes...) puts for good
            // System.Web's configuration system, without the tests' appSettings and connection strings, in place: use it
            // now, then put back a client configuration system, which reads the tests' config file.
            HttpUtility.HtmlEncode("");
            typeof(ConfigurationManager).GetField("configSystem", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null,
                Activator.CreateInstance(typeof(ConfigurationManager).Assembly.GetType("System.Configuration.ClientConfigurationSystem"), true));
            string folder = Path.Combine(Path.GetTempPath(), "sgr-tests-" + Guid.NewGuid().ToString("N"));
            AppDomain.CurrentDomain.SetData("DataDirectory", folder);
            MIROLIX.Core.Data.Database.EnsureCreated();
        }

        /// <summary>Changes a setting for this run: the controllers read settings at each call, and Mono makes
        /// AppSettings anew each time from its loaded configuration, which this changes.</summary>
        public static void SetAppSetting(string key, string value)
        {
            ConfigurationManager.AppSettings.Get(0);
            object system = typeof(ConfigurationManager).GetField("configSystem", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            System.Configuration.Configuration config = (System.Configuration.Configuration)system.GetType()
                .GetField("cfg", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(system);
            config.AppSettings.Settings.Remove(key);
            config.AppSettings.Settings.Add(key, value);
        }

        /// <summary>A controller for a request of the user (staff by default) with the company selected.</summary>
        public static T Controller<T>(string userId = StaffId, string userName = StaffName, string company = Dalvozo,
            NameValueCollection form = null, HttpFileCollectionBase files = null, FakeSession session = null) where T : Controller, new()
        {
            Thread.CurrentThread.CurrentCulture = Thread.CurrentThread.CurrentUICulture = new CultureInfo("es-CL");
            session = session ?? new FakeSession();
            if (company != null) session["empresa_seleccionada"] = company;
            form = form ?? new NameValueCollection();

            Mock<HttpRequestBase> request = new Mock<HttpRequestBase> { DefaultValue = DefaultValue.Mock };
            request.Setup(r => r.Params).Returns(form);
            request.Setup(r => r.Form).Returns(form);
            request.Setup(r => r[It.IsAny<string>()]).Returns((string key) => form[key]);
            request.Setup(r => r.Files).Returns(files ?? new Mock<HttpFileCollectionBase>().Object);

            Mock<HttpContextBase> context = new Mock<HttpContextBase> { DefaultValue = DefaultValue.Mock };
            context.Setup(c => c.Request).Returns(request.Object);
            context.Setup(c => c.Session).Returns(session);
            context.Setup(c => c.Items).Returns(new Dictionary<object, object>());
            List<Claim> claims = new List<Claim>();
            if (userId != null)
            {
                claims.Add(new Claim(ClaimTypes.Name, userName));
                claims.Add(new Claim(ClaimTypes.NameIdentifier, userId));
                foreach (DataRow row in new Users().SelectUserPermissionByUserName(userName).Rows)
                    claims.Add(new Claim(ClaimTypes.Role, row["Rol"].ToString()));
            }
            context.Setup(c => c.User).Returns(new ClaimsPrincipal(new ClaimsIdentity(claims, userId == null ? null : "Forms")));

            T controller = new T();
            controller.ControllerContext = new ControllerContext(new RequestContext(context.Object, new RouteData()), controller);
            // as on the site, the controllers' own [CustomAuthorizeUser] loads the user's permissions first
            new CustomAuthorizeUserAttribute().OnAuthorization(new AuthorizationContext(controller.ControllerContext,
                new Mock<ActionDescriptor> { DefaultValue = DefaultValue.Mock }.Object));
            return controller;
        }
    }

    public class FakeSession : HttpSessionStateBase
    {
        readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public override object this[string name]
        {
            get { object value; return values.TryGetValue(name, out value) ? value : null; }
            set { values[name] = value; }
        }

        public override void Remove(string name) { values.Remove(name); }
    }
}
