// Namespaces that some files name in a using but that hold nothing the code uses: declared here, empty, so
// that those usings resolve. OBUCare.Core.Utility is declared on the web side only, as in the core it would
// hide the class OBUCare.Core.Common.Utility from the core's own code.
namespace OBUCare.Core.Utility { }
namespace OBU.OBUCare.Web.Models { }
namespace OBUCare.Web.Areas.Sys.Models { }
