using System.Web.Mvc;

namespace MIROLIX.SGR.Web.WebSite.Controllers
{
    /// <summary>Home: the user's companies (UserCompanies) and the selected one; the view links to the area.</summary>
    public class HomeController : Core.Web.Base.Controller
    {
        public ActionResult Index()
        {
            return View(UserCompanies);
        }
    }
}
