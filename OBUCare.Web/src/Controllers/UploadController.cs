using System.IO;
using System.Web;
using System.Web.Mvc;
using OBUCare.Core.Common;
using OBUCare.Web.Infrastructure;

namespace OBUCare.Web.Controllers
{
    /// <summary>
    /// Uploaded files are kept in ~/TemporaryFolder under the name handed back to the page.
    /// </summary>
    public class UploadController : Controller
    {
        /// <summary>Stores the posted file under a new name (same extension) and answers that name.</summary>
        [HttpPost]
        public ActionResult Save(HttpPostedFileBase file)
        {
            var name = Utility.GetNewRandomFileName(file.FileName);
            file.SaveAs(GetFilePathInTempFolder(name));
            return Content(name);
        }

        public static string GetFilePathInTempFolder(string fileName)
        {
            return Path.Combine(UIUtility.GetTempFolderPath(), Path.GetFileName(fileName));
        }
    }
}
