// Stand-in for the maker's web framework: the base of every controller of the area.
using System.Collections.Generic;
using MIROLIX.Core.Entities;
using MIROLIX.Core.Entities.Base;
using MIROLIX.Flux;
using Microsoft.AspNet.Identity;

namespace MIROLIX.Core.Web.Base
{
    public class Controller : System.Web.Mvc.Controller
    {
        public Result Result { get; set; } = new Result();
        public bool TransactionScopeEnabled { get; set; }
        public Log Log { get; } = new Log();
        public string className { get { return GetType().Name; } }

        /// <summary>The signed-in user's companies, read once per session into Session["UserCompany"].</summary>
        public List<CoreCompany> UserCompanies
        {
            get
            {
                if (Session["UserCompany"] == null && User != null && User.Identity.IsAuthenticated)
                    Session["UserCompany"] = new Business.Company().SelectByUser(User.Identity.GetUserId());
                return (List<CoreCompany>)Session["UserCompany"];
            }
        }
    }
}
