/*
 * Authenticates operators and looks up operator, function and agent records through one data
 * context. Login fetches the operator by id and password, then stamps the result with the client
 * IP and the agent found for that IP. When no agent matches the IP, fixed agent values are used
 * instead. The other methods pass their arguments straight to the context. Each instance creates
 * its own context and Dispose releases it.
 */
using System;
using System.Collections.Generic;
using OBUCare.Core.Models;

namespace OBUCare.Core.BL
{
    public class UserMgr : IDisposable
    {
        /// <summary>
        /// Created with the manager and shared by every method; Dispose is the only place it is
        /// released.
        /// </summary>
        OBUCare.Core.DataAccess.ISSUE_RPTContext db = new OBUCare.Core.DataAccess.ISSUE_RPTContext();

        public OBUCare.Core.Models.OPERATOR Login(string uid, string pwd, string clientIP)
        {
            OBUCare.Core.Models.OPERATOR user = db.GetOPERATOR(uid, pwd);
            // A null lookup result skips all stamping and is returned to the caller as null.
            if (user != null)
            {
                user.CLIENT_IP = clientIP;

                AgentInfo agentInfo = db.GetAgent(clientIP);
                if (agentInfo != null)
                {
                    user.PosID = agentInfo.ID;
                    user.AgentNo = agentInfo.AgentNo;
                    user.AgentName = agentInfo.AgentName;
                }
                else
                {
                    // With no agent for this IP, the operator gets a fixed position, agent number
                    // and name rather than leaving these unset.
                    user.PosID = 25;
                    user.AgentNo = "110800010016";
                    user.AgentName = "草桥中心";
                }
            }
            return user;
        }

        public string CheckObuNo(string obu_no)
        {
            return db.GetOBUNO(obu_no);
        }

        public IEnumerable<OPERATOR> GetAllOperators()
        {
            return db.GetOPERATORS();
        }

        public OPERATOR GetOPERATOR(string operNo)
        {
            return db.GetOPERATOR(operNo);
        }

        public IEnumerable<Operator_FunctionInfo> GetOperatorFunctions(string operatorNo)
        {
            return db.GetOperatorFunctions(operatorNo);
        }

        public AgentInfo GetAgentInfo(string agentNo)
        {
            return db.GetAgentByNo(agentNo);
        }

        public AgentInfo GetAgentInfo(long PosID)
        {
            return db.GetAgentByPosID(PosID);
        }

        public void Dispose()
        {
            db.Dispose();
        }
    }
}
