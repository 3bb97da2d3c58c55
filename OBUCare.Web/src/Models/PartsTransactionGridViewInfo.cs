/*
 * Carries three string settings and one flag as plain auto-properties with no checks, so unset
 * strings stay null and the flag false.
 */
namespace OBUCare.Web.Models {
    public class PartsTransactionGridViewInfo {
        public string Controler {
            get;
            set;
        }
        public string Action {
            get;
            set;
        }
        public string DefaultSql {
            get;
            set;
        }
        public bool IsShowAction {
            get;
            set;
        }
    }
}
