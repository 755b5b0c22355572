/*
 * Downloads the user manual through the manual controller and compares it with the file on disk.
 * It then points UserManualName at a missing file and expects null. The finally block restores the
 * setting, because a changed setting holds for the rest of the run.
 */
using System.IO;
using System.Web.Mvc;
using MIROLIX.SGR.Web.WebSite.Areas.SGR.Controller;
using Xunit;
using static SGR.Tests.TestSite;

namespace SGR.Tests
{
    public class ManualTests
    {
        [Fact]
        public void GetUserManual_downloads_the_configured_file_and_nothing_when_it_is_missing()
        {
            FileContentResult manual = Controller<ManualController>().GetUserManual();
            Assert.Equal("ManualUsuarioSGR.pdf", manual.FileDownloadName);
            Assert.Equal("application/octet-stream", manual.ContentType);
            Assert.Equal(File.ReadAllBytes("Manual/ManualUsuarioSGR.pdf"), manual.FileContents);
            try
            {
                SetAppSetting("UserManualName", "NoExiste.pdf");
                Assert.Null(Controller<ManualController>().GetUserManual());
            }
            finally
            {
                SetAppSetting("UserManualName", "ManualUsuarioSGR.pdf");
            }
        }
    }
}
