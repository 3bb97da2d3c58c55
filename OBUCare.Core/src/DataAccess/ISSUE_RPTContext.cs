using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.SqlClient;
using System.Linq;
using OBUCare.Core.BL;
using OBUCare.Core.Common;
using OBUCare.Core.Models;

namespace OBUCare.Core.DataAccess
{
    /// <summary>
    /// Read-only access to the card-issuing system's tables (operators, outlets, menus, issued
    /// tags). It maps no entity: every method runs its own SQL and returns a materialised result.
    /// </summary>
    public class ISSUE_RPTContext : DbContext
    {
        /// <summary>
        /// Agents and issuers under one shape, the way the report SQL unions them.
        /// </summary>
        private const string AgentsSql = "SELECT AGENT_NO,AGENT_NAME,AGENT_TYPE_NO FROM ISSUER_AGENTS UNION ALL SELECT ISSUER_NO,ISSUER_NAME,'' AGENT_TYPE_NO FROM ISSUERS";
        private const string AgentInfoSql = "SELECT ISNULL(P.ID,0) ID,A.AGENT_NO AgentNo,A.AGENT_NAME AgentName,A.AGENT_TYPE_NO AS Type,P.CLIENT_IP ClientIP FROM (" + AgentsSql + ") AS A ";

        static ISSUE_RPTContext()
        {
            // Like OBU_CAREContext: the tables exist already and are never created or checked.
            Database.SetInitializer<ISSUE_RPTContext>(null);
        }

        public ISSUE_RPTContext()
            : base("Name=ISSUE_RPTContext")
        {
        }

        private static SqlParameter Param(string name, object value)
        {
            return new SqlParameter(name, value ?? DBNull.Value);
        }

        #region 操作员
        public OPERATOR GetOPERATOR(string uid, string pwd)
        {
            return Database.SqlQuery<OPERATOR>("SELECT OPERATOR_NO,OPERATOR_NAME FROM OPERATORS WHERE OPERATOR_NO=@OPERATORNO AND OPERATOR_PASSWORD=@PASSWORD",
                Param("@OPERATORNO", uid), Param("@PASSWORD", pwd)).FirstOrDefault();
        }

        public OPERATOR GetOPERATOR(string operNo)
        {
            return Database.SqlQuery<OPERATOR>("SELECT OPERATOR_NO,OPERATOR_NAME FROM OPERATORS WHERE OPERATOR_NO=@OPERATORNO",
                Param("@OPERATORNO", operNo)).FirstOrDefault();
        }

        public IEnumerable<OPERATOR> GetOPERATORS()
        {
            return Database.SqlQuery<OPERATOR>("SELECT OPERATOR_NO,OPERATOR_NAME FROM OPERATORS ORDER BY OPERATOR_NO").ToList();
        }

        /// <summary>
        /// An empty agent number gives all operators.
        /// </summary>
        public IEnumerable<OPERATOR> GetOPERATORSByAgentNo(string agentNo)
        {
            if (Utility.IsNullOrEmpty(agentNo)) return GetOPERATORS();
            return Database.SqlQuery<OPERATOR>("SELECT OPERATOR_NO,OPERATOR_NAME FROM OPERATORS WHERE AGENT_NO=@AGENTNO ORDER BY OPERATOR_NO",
                Param("@AGENTNO", agentNo)).ToList();
        }

        /// <summary>
        /// Modules the operator's roles grant, with each module's URL.
        /// </summary>
        public IEnumerable<Operator_FunctionInfo> GetOperatorFunctions(string operatorNo)
        {
            string sql = "SELECT DISTINCT A.OPERATOR_NO,C.MODULE_NAME,C.PARENT_ID,C.MODULE_INDEX,C.MODULE_LEVEL,C.MODULE_RIGHT,C.MODULE_URI,C.URI_MESSAGE,C.ID"
                + " FROM S_OPERATOR_ROLE AS A JOIN S_ROLE_MODULE AS B ON A.ROLE_ID=B.ROLE_ID JOIN S_MODULE_FUNCTION AS C ON B.MODULE_ID=C.ID"
                + " WHERE A.OPERATOR_NO=@OPERATORNO";
            return Database.SqlQuery<Operator_FunctionInfo>(sql, Param("@OPERATORNO", operatorNo)).ToList();
        }
        #endregion

        #region 营业厅
        /// <summary>
        /// The outlet whose terminal has this address; null when none does.
        /// </summary>
        public AgentInfo GetAgent(string clientIP)
        {
            return Database.SqlQuery<AgentInfo>(AgentInfoSql + "JOIN TABLE_POSINFO AS P ON A.AGENT_NO=P.AGENT_NO WHERE P.CLIENT_IP=@CLIENTIP ORDER BY P.ID",
                Param("@CLIENTIP", clientIP)).FirstOrDefault();
        }

        public AgentInfo GetAgentByPosID(long posID)
        {
            return Database.SqlQuery<AgentInfo>(AgentInfoSql + "JOIN TABLE_POSINFO AS P ON A.AGENT_NO=P.AGENT_NO WHERE P.ID=@POSID",
                Param("@POSID", posID)).FirstOrDefault();
        }

        /// <summary>
        /// An agent or issuer by number, with its first terminal if it has one; null when unknown.
        /// </summary>
        public AgentInfo GetAgentByNo(string agentNo)
        {
            return Database.SqlQuery<AgentInfo>(AgentInfoSql + "LEFT JOIN TABLE_POSINFO AS P ON A.AGENT_NO=P.AGENT_NO WHERE A.AGENT_NO=@AGENTNO ORDER BY P.ID",
                Param("@AGENTNO", agentNo)).FirstOrDefault();
        }

        /// <summary>
        /// The repair centre, which also holds the parts stock.
        /// </summary>
        public AgentInfo GetCenterAgentNo()
        {
            return GetAgentByNo(ConfigMgr.RepairGroupNo);
        }

        /// <summary>
        /// An empty agent number gives all agents.
        /// </summary>
        public IList<AgentInfo> GetAgents(string agentNo)
        {
            string sql = "SELECT AGENT_NO AgentNo,AGENT_NAME AgentName,AGENT_TYPE_NO AS Type FROM ISSUER_AGENTS";
            if (Utility.IsNullOrEmpty(agentNo))
                return Database.SqlQuery<AgentInfo>(sql + " ORDER BY AGENT_NO").ToList();
            return Database.SqlQuery<AgentInfo>(sql + " WHERE AGENT_NO=@AGENTNO", Param("@AGENTNO", agentNo)).ToList();
        }

        /// <summary>
        /// An empty agent number gives all agent types, otherwise the type of that agent.
        /// </summary>
        public IList<ValueText> GetAgentTypes(string agentNo)
        {
            string sql = "SELECT AGENT_TYPE_NO AS Value,AGENT_TYPE_NAME AS Text FROM AGENT_TYPES";
            if (Utility.IsNullOrEmpty(agentNo))
                return Database.SqlQuery<ValueText>(sql + " ORDER BY AGENT_TYPE_NO").ToList();
            return Database.SqlQuery<ValueText>(sql + " WHERE AGENT_TYPE_NO IN (SELECT AGENT_TYPE_NO FROM ISSUER_AGENTS WHERE AGENT_NO=@AGENTNO)",
                Param("@AGENTNO", agentNo)).ToList();
        }
        #endregion

        #region 标签
        public string GetOBUNO(string obuNo)
        {
            return Database.SqlQuery<string>("SELECT OBU_NO FROM OBU_ISSUE WHERE OBU_NO=@OBUNO", Param("@OBUNO", obuNo)).FirstOrDefault();
        }

        /// <summary>
        /// Registration date of a tag issued new; null for a tag that replaced another one (its
        /// date is found by walking back with getRegisteBy).
        /// </summary>
        public DateTime? GetRegisteDateByObuNo(string obuNo)
        {
            return Database.SqlQuery<DateTime?>("SELECT REGISTE_DATE FROM OBU_ISSUE WHERE OBU_NO=@OBUNO AND (LAST_OBU_NO IS NULL OR LAST_OBU_NO='') ORDER BY REGISTE_DATE DESC",
                Param("@OBUNO", obuNo)).FirstOrDefault();
        }

        /// <summary>
        /// The customer's issue record of a tag, with the tag it replaced; null when none.
        /// </summary>
        public View_OBU_INFO_BY getRegisteBy(string obuNo, string userNo)
        {
            return Database.SqlQuery<View_OBU_INFO_BY>("SELECT OBU_NO,LAST_OBU_NO,USER_NO,REGISTE_DATE FROM OBU_ISSUE WHERE OBU_NO=@OBUNO AND USER_NO=@USERNO ORDER BY REGISTE_DATE DESC",
                Param("@OBUNO", obuNo), Param("@USERNO", userNo)).FirstOrDefault();
        }

        /// <summary>
        /// When the tag was made from an older one by a trade-in that was not cancelled; null otherwise.
        /// </summary>
        public DateTime? GetDateForOldOfOld(string obuNo)
        {
            string sql = "SELECT L.RECORD_TIME FROM INTERMEDIATE_TRANSFORMATIONS AS T JOIN OPERATION_LOGS AS L ON T.PRIMARY_OPLOG_ID=L.ID"
                + " WHERE T.TARGET_NO=@OBUNO AND T.TRANSFORMATION_STATUS<>-1 AND L.RESULT=1 ORDER BY L.RECORD_TIME DESC";
            return Database.SqlQuery<DateTime?>(sql, Param("@OBUNO", obuNo)).FirstOrDefault();
        }

        /// <summary>
        /// Tag models (SPECS) of a supplier.
        /// </summary>
        public IEnumerable<SPECS> GetSpecs(int supplierID)
        {
            return Database.SqlQuery<SPECS>("SELECT ID,SPEC_NAME FROM SPECS WHERE SUPPLIER_ID=@SUPPLIERID ORDER BY ID",
                Param("@SUPPLIERID", supplierID)).ToList();
        }
        #endregion
    }
}
