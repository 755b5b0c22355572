/*
 * Returns a file as a download. The file's folder and name come from two app settings, which are
 * joined with a backslash, and the file is read whole into memory. On any failure the exception
 * and the current user's id go to Log.WriteLog, and the action returns null instead of a file.
 */
using MIROLIX.Flux;
using System;
using System.Configuration;
using System.IO;
using System.Web;
using System.Web.Mvc;
using System.Security.Principal;
using Microsoft.AspNet.Identity;

namespace MIROLIX.SGR.Web.WebSite.Areas.SGR.Controller
{
    public class ManualController : MIROLIX.Core.Web.Base.Controller
    {
        public FileContentResult GetUserManual()
        {
            try
            {
                // A missing setting makes ToString throw here, so the catch below handles it.
                string userManualPath = ConfigurationManager.AppSettings["UserManualPath"].ToString();
                string userManualName = ConfigurationManager.AppSettings["UserManualName"].ToString();
                var path = $"{userManualPath}\\{userManualName}";

                byte[] fileBytes = System.IO.File.ReadAllBytes(path);

                // The generic binary type and the file name ask the browser to save the file
                // rather than display it.
                return File(fileBytes, System.Net.Mime.MediaTypeNames.Application.Octet, userManualName);
            }
            catch (Exception ex)
            {
                Log.WriteLog(EventType.Error, className, ex, User.Identity.GetUserId());
                return null;
            }
        }

    }
}
