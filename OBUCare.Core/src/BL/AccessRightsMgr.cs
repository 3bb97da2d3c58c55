using System.Collections.Generic;
using System.Linq;
using OBUCare.Core.Models;

namespace OBUCare.Core.BL
{
    /// <summary>
    /// The pages an operator may open, read once at login and kept in the session.
    /// </summary>
    public class AccessRightsMgr
    {
        private readonly IList<Operator_FunctionInfo> functions;

        public AccessRightsMgr(OPERATOR u)
        {
            using (UserMgr userMgr = new UserMgr())
            {
                functions = userMgr.GetOperatorFunctions(u.OPERATOR_NO).ToList();
            }
        }

        public bool CheckAccessRight(string url)
        {
            return functions.Any(f => f.MODULE_URI == url);
        }

        /// <summary>
        /// The first page of the operator's menu (level-1 modules by their parent's and their own
        /// index); "" when the operator has none.
        /// </summary>
        public string GetDefaultPage()
        {
            var pages = from p in functions
                        join m in functions on p.PARENT_ID equals (int?)m.ID
                        where p.MODULE_LEVEL == 1 && m.MODULE_LEVEL == 0
                        orderby m.MODULE_INDEX, p.MODULE_INDEX
                        select p.MODULE_URI;
            return pages.FirstOrDefault() ?? "";
        }
    }
}
