// Stand-in for the sign-in service (not rebuilt here): a login page that takes a seeded user's name, no password,
// a forms cookie holding the user's id and roles, and a module that makes each request's user a ClaimsPrincipal with
// the Name, NameIdentifier and Role claims (what User.Identity.Name, GetUserId() and IsInRole read). Registered in web/Web.config.
using System;
using System.Data;
using System.Linq;
using System.Security.Claims;
using System.Security.Principal;
using System.Web;
using System.Web.Mvc;
using System.Web.Security;

namespace MIROLIX.Stubs.SignIn
{
    [AllowAnonymous]
    public class AccountController : System.Web.Mvc.Controller
    {
        public ActionResult Login(string ReturnUrl)
        {
            // A signed-in user sent here lacks a role or a company: the home page shows why.
            return Request.IsAuthenticated ? Redirect("~/") : Page(ReturnUrl, "");
        }

        ActionResult Page(string ReturnUrl, string error)
        {
            Func<string, string> e = HttpUtility.HtmlEncode;
            return Content("<!DOCTYPE html><html><head><meta charset=\"utf-8\"><title>Ingreso</title></head><body>" +
                "<h1>Ingreso (servicio simulado)</h1><p>" + e(error) + "</p><form method=\"post\" action=\"" + Url.Action("Login") + "\">" +
                "<input type=\"hidden\" name=\"ReturnUrl\" value=\"" + e(ReturnUrl) + "\">Usuario: <input name=\"UserName\" autofocus> " +
                "<button>Ingresar</button></form><p>Usuarios: staff@sgr.example, proveedor@sgr.example</p></body></html>", "text/html");
        }

        [HttpPost]
        public ActionResult Login(string UserName, string ReturnUrl)
        {
            DataTable user = Core.Data.Database.Select("SELECT ID, UserName FROM Users WHERE UserName = @p0", (UserName ?? "").Trim());
            if (user.Rows.Count == 0) return Page(ReturnUrl, "Usuario desconocido.");
            Session.Clear();
            FormsAuthentication.Initialize(); // Mono's Timeout is zero until then
            string name = user.Rows[0]["UserName"].ToString();
            // The ticket holds the user's id and role names (of every company): "id|role,role".
            string roles = string.Join(",", new Core.Business.Users().SelectUserPermissionByUserName(name).Select().Select(r => r["Rol"]).Distinct());
            FormsAuthenticationTicket ticket = new FormsAuthenticationTicket(1, name, DateTime.Now,
                DateTime.Now.Add(FormsAuthentication.Timeout), false, user.Rows[0]["ID"] + "|" + roles);
            Response.Cookies.Add(new HttpCookie(FormsAuthentication.FormsCookieName, FormsAuthentication.Encrypt(ticket)) { HttpOnly = true });
            return Redirect(Url.IsLocalUrl(ReturnUrl) ? ReturnUrl : "~/");
        }

        public ActionResult LogOff()
        {
            FormsAuthentication.SignOut();
            Session.Abandon();
            return Redirect("~/");
        }
    }

    /// <summary>Turns the forms identity into a ClaimsPrincipal: Name, NameIdentifier (the user's id) and Role claims.</summary>
    public class ClaimsModule : IHttpModule
    {
        public void Init(HttpApplication application)
        {
            application.PostAuthenticateRequest += (sender, args) =>
            {
                HttpContext context = ((HttpApplication)sender).Context;
                // Through IIdentity: Mono's FormsIdentity is not the ClaimsIdentity that net48 code is compiled against.
                IIdentity identity = context.User == null ? null : context.User.Identity;
                if (!(identity is FormsIdentity) || !identity.IsAuthenticated) return;
                string[] data = ((FormsIdentity)identity).Ticket.UserData.Split('|');
                context.User = new ClaimsPrincipal(new ClaimsIdentity(new[] { new Claim(ClaimTypes.Name, identity.Name),
                    new Claim(ClaimTypes.NameIdentifier, data[0]) }.Concat(data.Last().Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
                    .Select(role => new Claim(ClaimTypes.Role, role))), "Forms"));
            };
        }

        public void Dispose() { }
    }
}
