/*
 * Carries a numeric status and an error description as one result.
 */
using System.Web;

namespace MIROLIX.SGR.Web.WebSite.Areas.SGR.Comun
{
    public class oJsonResult
    {
        public int StatusResult { get; set; }
        public string ErrorDescription { get; set; }
    }
}
