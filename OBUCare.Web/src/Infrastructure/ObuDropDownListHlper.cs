/*
 * Builds lists of SelectListItem options for MVC drop-downs. The options come from dictionary
 * tables, suppliers, specs, agents, operators and part types, plus a few fixed code sets. Each
 * public method follows the same path: load the rows (mostly through the shared configMgr), wrap
 * the row-to-option mapping in a local bindAction, and run it before or after the caller's extra
 * items according to appendToEnd. It then marks the first option whose Value equals the requested
 * value as selected. Extra items go through bindAddionalItems, where a pair's Key becomes the
 * option Value and its Value becomes the shown Text. The helper owns configMgr and releases it in
 * Dispose, so an instance belongs in a using block and its querying methods must not run after
 * disposal.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using OBUCare.Core.Models;
using OBUCare.Core.DataAccess; 
using OBUCare.Core.BL;
using OBUCare.Core.Common;
using System.Web.Mvc;
using OBUCare.Core.Models.Extends;
namespace OBUCare.Web.Infrastructure
{
        /// <summary>
        /// Each list method starts from a new List, so one instance can build several drop-downs in
        /// turn; only configMgr carries over between calls.
        /// </summary>
        public class ObuDropDownListHlper : IDisposable
        {
            /// <summary>
            /// Created with the helper and shared by every method that queries through it. Dispose
            /// is the only place it is released, so the helper owns it and callers must not dispose
            /// it themselves.
            /// </summary>
            ConfigMgr configMgr = new ConfigMgr();

            /// <summary>
            /// Works like GetDataSource but adds an agent filter. When AgentNo is non-empty, only
            /// dictionary entries whose title contains "营业厅" are kept; the extra items are never
            /// filtered. Example: with AgentNo "A01", titles "X营业厅" and "Y" give only the "X营业厅"
            /// option, plus any extras.
            /// </summary>
            public IList<SelectListItem> GetDataSourcePart(string tblName, string AgentNo, Boolean isbindCode, object value, bool appendToEnd, params KeyValuePair<string, string>[] addionalItems)
            {
                List<SelectListItem> List = new List<SelectListItem>();
                IEnumerable<DICT_TYPE_VALUE> dbSource = null;
                if (!Utility.IsNullOrEmpty(tblName))
                    dbSource = configMgr.GetTypeValues(tblName).OrderBy(m => m.DICT_INDEX);
                // Keeping the mapping in an Action lets the same code run either before or after
                // the additional items, depending on appendToEnd.
                Action bindAction = () =>
                {
                    //指定代理人时只取营业厅类数据
                    dbSource.Each(i =>
                    {
                        // isbindCode picks the key stored in Value: DICT_CODE when true, the row
                        // ID as text when false. The value argument must use the same form, or
                        // nothing will be selected.
                        string valuesource = isbindCode ? i.DICT_CODE : i.ID.ToText();
                        SelectListItem li = new SelectListItem() { Value = valuesource, Text = i.DICT_TITLE };

                        // Only the emptiness of AgentNo matters here; its actual content is never
                        // compared with any entry.
                        if (!Utility.IsNullOrEmpty(AgentNo))
                        {

                            // string.Contains is an ordinal, case-sensitive substring test, so the
                            // marker may appear anywhere in the title. Entries that fail it are
                            // dropped and not added anywhere else.
                            if (i.DICT_TITLE.Contains("营业厅"))
                            {
                                List.Add(li);
                            }
                        }
                        else
                        {
                            List.Add(li);
                        }
                    });

                };
                // With appendToEnd true, the database rows come first and the extras follow. With
                // false, the extras come first, which puts a placeholder such as ("", "All") at
                // the top of the list.
                if (appendToEnd)
                {
                    bindAction();
                    bindAddionalItems(List, addionalItems);
                }
                else
                {
                    bindAddionalItems(List, addionalItems);
                    bindAction();
                }
                // Selection is skipped for a null value. Otherwise each option's Value is compared
                // with value.ToText() by string equality, and only the first match is marked.
                // Extra items are searched as well, so a value equal to a placeholder key selects
                // the placeholder. When nothing matches, no option is selected.
                if (value != null)
                {
                    SelectListItem li = List.FirstOrDefault(v => v.Value.Equals(value.ToText()));
                    if (li != null)
                    {
                        li.Selected = true;
                    }
                }
                return List;
            }
            /// <summary>
            /// Unfiltered dictionary list: every row of table tblName, ordered by DICT_INDEX, keyed
            /// by DICT_CODE or ID according to isbindCode, and merged with the extras in the order
            /// that appendToEnd picks.
            /// </summary>
            public IList<SelectListItem> GetDataSource(string tblName, Boolean isbindCode, object value, bool appendToEnd, params KeyValuePair<string, string>[] addionalItems)
            {
                List<SelectListItem> List = new List<SelectListItem>();
                IEnumerable<DICT_TYPE_VALUE> dbSource = null;
                if (!Utility.IsNullOrEmpty(tblName))
                    dbSource = configMgr.GetTypeValues(tblName).OrderBy(m => m.DICT_INDEX);
                Action bindAction = () =>
                {

                    // Every row becomes an option; unlike GetDataSourcePart, no title filter
                    // applies.
                    dbSource.Each(i =>
                    {
                        string valuesource = isbindCode ? i.DICT_CODE : i.ID.ToText();
                        SelectListItem li = new SelectListItem() { Value = valuesource, Text = i.DICT_TITLE };
                        List.Add(li);
                    });
                };
                if (appendToEnd)
                {
                    bindAction();
                    bindAddionalItems(List, addionalItems);
                }
                else
                {
                    bindAddionalItems(List, addionalItems);
                    bindAction();
                }
                // The same first-match selection as in the other methods: with two rows sharing a
                // DICT_CODE and isbindCode true, only the earlier one in DICT_INDEX order is
                // marked.
                if (value != null)
                {
                    SelectListItem li = List.FirstOrDefault(v => v.Value.Equals(value.ToText()));
                    if (li != null)
                    {
                        li.Selected = true;
                    }
                }
                return List;
            }

            /// <summary>
            /// Appends the caller's pairs in the order given. The Key becomes the submitted Value
            /// and the pair's Value becomes the shown Text. An empty params array adds nothing.
            /// </summary>
            private void bindAddionalItems(IList<SelectListItem> List, params KeyValuePair<string, string>[] addionalItems)
            {
                addionalItems.Each(a =>
                {
                    SelectListItem li = new SelectListItem() { Value = a.Key, Text = a.Value };
                    List.Add(li);
                });
            }

            /// <summary>
            /// 供应商下拉列表
            /// </summary>
            /// <param name="value"></param>
            /// <param name="appendToEnd"></param>
            /// <param name="addionalItems"></param>
            /// <returns></returns>
            public IList<SelectListItem> GetSuppliers(object value, bool appendToEnd, params KeyValuePair<string, string>[] addionalItems)
            {
                List<SelectListItem> List = new List<SelectListItem>();
                // Suppliers are keyed by ID.ToString() and shown by SHORTNAME, so the value to
                // select must be the supplier ID in text form.
                IEnumerable<SUPPLIER> dbItems = configMgr.GetSuppliers();
                Action bindAction = () =>
                {
                    dbItems.Each(i =>
                    {
                        // Text is SHORTNAME only; suppliers that share a short name appear as
                        // look-alike options but keep distinct ID values.
                        SelectListItem li = new SelectListItem() { Value = i.ID.ToString(), Text = i.SHORTNAME };
                        List.Add(li);
                    });
                };
                if (appendToEnd)
                {
                    bindAction();
                    bindAddionalItems(List, addionalItems);
                }
                else
                {
                    bindAddionalItems(List, addionalItems);
                    bindAction();
                }
                if (value != null)
                {
                    SelectListItem li = List.FirstOrDefault(v => v.Value.Equals(value.ToText()));
                    if (li != null)
                    {
                        li.Selected = true;
                    }
                }
                return List;
            }
            /// <summary>
            /// Specs come from a fresh ISSUE_RPTContext for the given supplier rather than from
            /// configMgr; that context is disposed as soon as the specs are read.
            /// </summary>
            public IList<SelectListItem> GetSpecs(object value, bool appendToEnd,int supplierID, params KeyValuePair<string, string>[] addionalItems)
            {
                List<SelectListItem> List = new List<SelectListItem>();
                // The catch passes any failure from opening the context, reading specs or building
                // options on to the caller; the method adds no recovery of its own.
                try
                {
                    IEnumerable<SPECS> dbItems;
                    // Specs are read for the given supplierID through ISSUE_RPTContext, not
                    // through configMgr, so this method does not depend on the helper's own data
                    // access.
                    using (var rptDB = new ISSUE_RPTContext()) dbItems = rptDB.GetSpecs(supplierID);
                    
                    Action bindAction = () =>
                    {
                        dbItems.Each(i =>
                        {
                            // Options are keyed by spec ID and shown by SPEC_NAME, the same key
                            // form the GetPartsSpecs overloads use.
                            SelectListItem li = new SelectListItem() { Value = i.ID.ToString(), Text = i.SPEC_NAME };
                            List.Add(li);
                        });
                    };
                    if (appendToEnd)
                    {
                        bindAction();
                        bindAddionalItems(List, addionalItems);
                    }
                    else
                    {
                        bindAddionalItems(List, addionalItems);
                        bindAction();
                    }
                    if (value != null)
                    {
                        SelectListItem li = List.FirstOrDefault(v => v.Value.Equals(value.ToText()));
                        if (li != null)
                        {
                            li.Selected = true;
                        }
                    }
                    return List;
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }


            /// <summary>
            /// Unlike GetSuppliers, both Value and Text are SHORTNAME, so the submitted value is a
            /// short name rather than an ID. Two suppliers with the same short name give two
            /// identical options, and only the first can be marked selected.
            /// </summary>
            public IList<SelectListItem> GetSuppliersShortName(object value, bool appendToEnd, params KeyValuePair<string, string>[] addionalItems)
            {
                List<SelectListItem> List = new List<SelectListItem>();
                IEnumerable<SUPPLIER> dbItems = configMgr.GetSuppliers();
                Action bindAction = () =>
                {
                    dbItems.Each(i =>
                    {
                        SelectListItem li = new SelectListItem() { Value = i.SHORTNAME, Text = i.SHORTNAME };
                        List.Add(li);
                    });
                };
                if (appendToEnd)
                {
                    bindAction();
                    bindAddionalItems(List, addionalItems);
                }
                else
                {
                    bindAddionalItems(List, addionalItems);
                    bindAction();
                }
                if (value != null)
                {
                    SelectListItem li = List.FirstOrDefault(v => v.Value.Equals(value.ToText()));
                    if (li != null)
                    {
                        li.Selected = true;
                    }
                }
                return List;
            }
            /// <summary>
            /// 获取代办人
            /// </summary>
            /// <param name="value"></param>
            /// <param name="appendToEnd"></param>
            /// <param name="agentType"></param>
            /// <param name="agentNo"></param>
            /// <param name="addionalItems"></param>
            /// <returns></returns>
            public IList<SelectListItem> GetAgents(object value, bool appendToEnd, string agentType, string agentNo, params KeyValuePair<string, string>[] addionalItems)
            {
                List<SelectListItem> List = new List<SelectListItem>();
                IList<AgentInfo> dbItems = null;
                // A null or empty agentType, or the literal "全部", returns every agent for agentNo.
                // Any other value keeps only agents whose Type equals it exactly. Example:
                // agentType "B" keeps agents with Type "B" and drops "b" or "B ".
                if (agentType.IsNullOrEmpty() || agentType.Equals("全部"))
                    dbItems = configMgr.GetAgents(agentNo);
                else
                    dbItems = configMgr.GetAgents(agentNo).Where(c => c.Type == agentType).ToList();
                Action bindAction = () =>
                {
                    dbItems.Each(i =>
                    {
                        // Agents are keyed by AgentNo and shown by AgentName.
                        SelectListItem li = new SelectListItem() { Value = i.AgentNo, Text = i.AgentName };
                        List.Add(li);
                    });
                };
                if (appendToEnd)
                {
                    bindAction();
                    bindAddionalItems(List, addionalItems);
                }
                else
                {
                    bindAddionalItems(List, addionalItems);
                    bindAction();
                }
                if (value != null)
                {
                    SelectListItem li = List.FirstOrDefault(v => v.Value.Equals(value.ToText()));
                    if (li != null)
                    {
                        li.Selected = true;
                    }
                }
                return List;
            }
            public IList<SelectListItem> GetAgentTypes(object value, bool appendToEnd,string agentNo, params KeyValuePair<string, string>[] addionalItems)
            {
                List<SelectListItem> List = new List<SelectListItem>();
                // The types already arrive as Value/Text pairs for the given agentNo, so they are
                // copied into options unchanged.
                IList<ValueText> dbItems = configMgr.GetAgentTypes(agentNo);
                Action bindAction = () =>
                {
                    dbItems.Each(i =>
                    {
                        SelectListItem li = new SelectListItem() { Value = i.Value, Text = i.Text };
                        List.Add(li);
                    });
                };
                if (appendToEnd)
                {
                    bindAction();
                    bindAddionalItems(List, addionalItems);
                }
                else
                {
                    bindAddionalItems(List, addionalItems);
                    bindAction();
                }
                if (value != null)
                {
                    SelectListItem li = List.FirstOrDefault(v => v.Value.Equals(value.ToText()));
                    if (li != null)
                    {
                        li.Selected = true;
                    }
                }
                return List;
            }

            public IList<SelectListItem> GetOperators(object value, bool appendToEnd, params KeyValuePair<string, string>[] addionalItems)
            {
                List<SelectListItem> List = new List<SelectListItem>();
                // Returns all operators from GetOPERATORS, keyed by OPERATOR_NO; no user-based
                // restriction applies, unlike GetOPERATORSByAgentNo.
                IEnumerable<OPERATOR> dbItems = configMgr.GetOPERATORS();
                Action bindAction = () =>
                {
                    dbItems.Each(i =>
                    {
                        SelectListItem li = new SelectListItem() { Value = i.OPERATOR_NO, Text = i.OPERATOR_NAME };
                        List.Add(li);
                    });
                };
                if (appendToEnd)
                {
                    bindAction();
                    bindAddionalItems(List, addionalItems);
                }
                else
                {
                    bindAddionalItems(List, addionalItems);
                    bindAction();
                }
                if (value != null)
                {
                    SelectListItem li = List.FirstOrDefault(v => v.Value.Equals(value.ToText()));
                    if (li != null)
                    {
                        li.Selected = true;
                    }
                }
                return List;
            }

            /// <summary>
            /// No-supplier overload: lists all parts specs, keyed by ID text and shown by
            /// SPEC_NAME.
            /// </summary>
            public IList<SelectListItem> GetPartsSpecs(object value, bool appendToEnd, params KeyValuePair<string, string>[] addionalItems)
            {
                List<SelectListItem> List = new List<SelectListItem>();
                IEnumerable<PARTS_SPECS> dbItems = configMgr.GetPartsSpecs();
                Action bindAction = () =>
                {
                    dbItems.Each(i =>
                    {
                        SelectListItem li = new SelectListItem() { Value = i.ID.ToText(), Text = i.SPEC_NAME };
                        List.Add(li);
                    });
                };
                if (appendToEnd)
                {
                    bindAction();
                    bindAddionalItems(List, addionalItems);
                }
                else
                {
                    bindAddionalItems(List, addionalItems);
                    bindAction();
                }
                if (value != null)
                {
                    SelectListItem li = List.FirstOrDefault(v => v.Value.Equals(value.ToText()));
                    if (li != null)
                    {
                        li.Selected = true;
                    }
                }
                return List;
            }
            public IList<SelectListItem> GetPartsSpecs(object value,  int supplierID, bool appendToEnd, params KeyValuePair<string, string>[] addionalItems)
            {
                List<SelectListItem> List = new List<SelectListItem>();
                IEnumerable<PARTS_SPECS> dbItems = null;
                // Only a positive supplierID narrows the query; 0 or a negative ID falls back to
                // every spec. Example: supplierID 7 calls GetPartsSpecs(7), while supplierID 0
                // calls GetPartsSpecs() and lists all specs.
                if (Utility.ToText(supplierID) != "" && Utility.ToText(supplierID) != "0" && supplierID > 0)
                {
                    dbItems = configMgr.GetPartsSpecs(supplierID);
                }
                else
                {
                    dbItems = configMgr.GetPartsSpecs();
                }
                Action bindAction = () =>
                {
                    dbItems.Each(i =>
                    {
                        SelectListItem li = new SelectListItem() { Value = i.ID.ToText(), Text = i.SPEC_NAME };
                        List.Add(li);
                    });
                };
                if (appendToEnd)
                {
                    bindAction();
                    bindAddionalItems(List, addionalItems);
                }
                else
                {
                    bindAddionalItems(List, addionalItems);
                    bindAction();
                }
                if (value != null)
                {
                    SelectListItem li = List.FirstOrDefault(v => v.Value.Equals(value.ToText()));
                    if (li != null)
                    {
                        li.Selected = true;
                    }
                }
                return List;
            }
            /// <summary>
            /// partsType is used only together with a positive supplierID. Otherwise it is ignored,
            /// and all specs are listed regardless of part type.
            /// </summary>
            public IList<SelectListItem> GetPartsSpecs(object value,  int supplierID, int partsType, bool appendToEnd, params KeyValuePair<string, string>[] addionalItems)
            {
                List<SelectListItem> List = new List<SelectListItem>();
                IEnumerable<PARTS_SPECS> dbItems = null;
                if (Utility.ToText(supplierID) != "" && Utility.ToText(supplierID) != "0" && supplierID > 0)
                {
                    // Both filters reach configMgr together. Example: supplierID 7 with partsType
                    // 2 calls GetPartsSpecs(7, 2).
                    dbItems = configMgr.GetPartsSpecs(supplierID, partsType);
                }
                else
                {
                    dbItems = configMgr.GetPartsSpecs();
                }
                Action bindAction = () =>
                {
                    dbItems.Each(i =>
                    {
                        SelectListItem li = new SelectListItem() { Value = i.ID.ToText(), Text = i.SPEC_NAME };
                        List.Add(li);
                    });
                };
                if (appendToEnd)
                {
                    bindAction();
                    bindAddionalItems(List, addionalItems);
                }
                else
                {
                    bindAddionalItems(List, addionalItems);
                    bindAction();
                }
                if (value != null)
                {
                    SelectListItem li = List.FirstOrDefault(v => v.Value.Equals(value.ToText()));
                    if (li != null)
                    {
                        li.Selected = true;
                    }
                }
                return List;
            }
            /// <summary>
            /// Fixed two-option status list that makes no database call. The options are Available
            /// ("正常") then Canceled ("已作废"), merged with the extras in the order that appendToEnd
            /// picks.
            /// </summary>
            public IList<SelectListItem> GetPartsSpecStatus(object value, bool appendToEnd, params KeyValuePair<string, string>[] addionalItems)
            {
                List<SelectListItem> List = new List<SelectListItem>();
                Action bindAction = () =>
                {
                    SelectListItem li;
                    //正常
                    li = new SelectListItem() { Value = (Utility.ToInt(DictTypeStatus.Available)).ToText(), Text = "正常" };
                    List.Add(li);
                    //已作废
                    li = new SelectListItem() { Value = (Utility.ToInt(DictTypeStatus.Canceled)).ToText(), Text = "已作废" };
                    List.Add(li);
                };
                if (appendToEnd)
                {
                    bindAction();
                    bindAddionalItems(List, addionalItems);
                }
                else
                {
                    bindAddionalItems(List, addionalItems);
                    bindAction();
                }
                if (value != null)
                {
                    SelectListItem li = List.FirstOrDefault(v => v.Value.Equals(value.ToText()));
                    if (li != null)
                    {
                        li.Selected = true;
                    }
                }
                return List;
            }
            /// <summary>
            /// 配件类型
            /// </summary>
            /// <param name="value"></param>
            /// <param name="appendToEnd"></param>
            /// <param name="addionalItems"></param>
            /// <returns></returns>
            public IList<SelectListItem> GetPartTypes(object value, bool appendToEnd, params KeyValuePair<string, string>[] addionalItems)
            {
                List<SelectListItem> List = new List<SelectListItem>();
                IEnumerable<PARTS_TYPE> dbItems = configMgr.GetPartsType();
                // Only part types whose STATUS equals the Available status are shown.
                int status = Utility.ToInt(DictTypeStatus.Available).Value;
                // Where is deferred: the filter runs when bindAction enumerates it. It keeps rows
                // that are allowed for issue (ALLOWED_ISSUE == true) and whose STATUS equals the
                // Available code.
                IEnumerable<PARTS_TYPE> items = dbItems.Where(item => item.ALLOWED_ISSUE == true && item.STATUS == status);
                Action bindAction = () =>
                {
                    items.Each(i =>
                    {
                        // A part type named exactly "其它" (ordinal equality) is skipped even when
                        // it passes the filter above; a caller that wants it must pass it as an
                        // extra item.
                        if ("其它".Equals(i.PARTS_NAME) == false)
                        {
                            SelectListItem li = new SelectListItem() { Value = i.ID.ToText(), Text = i.PARTS_NAME };
                            List.Add(li);
                        }
                    });
                };
                if (appendToEnd)
                {
                    bindAction();
                    bindAddionalItems(List, addionalItems);
                }
                else
                {
                    bindAddionalItems(List, addionalItems);
                    bindAction();
                }
                if (value != null)
                {
                    SelectListItem li = List.FirstOrDefault(v => v.Value.Equals(value.ToText()));
                    if (li != null)
                    {
                        li.Selected = true;
                    }
                }
                return List;
            }
            //根据登录的经手人用户名返回
            public IList<SelectListItem> GetOPERATORSByAgentNo(object menuNames, object value,string AgentNo, bool appendToEnd, params KeyValuePair<string, string>[] addionalItems)
            {

                List<SelectListItem> List = new List<SelectListItem>();
                // The query always receives an empty string, whatever AgentNo the caller passed.
                IEnumerable<OPERATOR> dbItems = configMgr.GetOPERATORSByAgentNo("");
                Action bindAction = () =>
                {
                    dbItems.Each(i =>
                    {
                        SelectListItem li = new SelectListItem() { Value = i.OPERATOR_NO, Text = i.OPERATOR_NAME };
                        List.Add(li);
                    });
                };
                if (appendToEnd)
                {
                    bindAction();
                    bindAddionalItems(List, addionalItems);
                }
                else
                {
                    bindAddionalItems(List, addionalItems);
                    bindAction();
                }

               
                // The current user is read after the full list is built; the "6" and default
                // branches use this user's own number and name for the option they keep.
                OPERATOR opr = UIUtility.GetCurrentUser();
                //. 检索条件"经手人"显示权限：
                //  A. 超级管理员：可选择全部经手人帐号；
                //  B. 管理员或内部员工：可选择全部营业厅帐号及本人；
                //  C. 营业厅帐号：只能选择本人

                string op= UIUtility.getOperatorByModule(opr, Convert.ToInt32(menuNames));
                // "0" and "3" keep the full list built above, extras included. "6" and every other
                // code clear the list, extras included, and leave one option for the current user.
                // Example: a code of "9" makes the list hold only the user's own operator.
                switch (op)
                {
                    case "0" :
                        //不做处理
                        break;
                    case "3":
                        //不做处理
                        break;
                    case "6":
                        //列表中只保留该经手人
                        SelectListItem sli = new SelectListItem() { Value = opr.OPERATOR_NO, Text = opr.OPERATOR_NAME };
                        List.Clear();
                        List.Insert(0, sli);
                        break;
                    default:
                        SelectListItem secure = new SelectListItem() { Value = opr.OPERATOR_NO, Text = opr.OPERATOR_NAME };
                        List.Clear();
                        List.Insert(0, secure);
                        break;

                }
                


                // The Count() > 1 guard skips selection whenever only one option remains. This
                // means the single current-user option is never marked selected, even when value
                // equals that user's number.
                if (value != null && List.Count()>1)
                {
                    SelectListItem li = List.FirstOrDefault(v => v.Value.Equals(value.ToText()));
                    if (li != null)
                    {
                        li.Selected = true;
                    }
                }
                
                return List;
            }

            /// <summary>
            /// Fixed list of the four transfer kinds in this order: Transfer, Switch, Return,
            /// Correct. Each Value comes from the Parts_Transfer_Kind member through Utility.ToInt
            /// and ToText.
            /// </summary>
            public IList<SelectListItem> GetPartsTransferKinds(object value, bool appendToEnd, params KeyValuePair<string, string>[] addionalItems)
            {
                List<SelectListItem> List = new List<SelectListItem>();
                Action bindAction = () =>
                {
                    SelectListItem li;
                    //划拨
                    li = new SelectListItem() { Value = (Utility.ToInt(Parts_Transfer_Kind.Transfer)).ToText(), Text = "划拨" };
                    List.Add(li);
                    //调库
                    li = new SelectListItem() { Value = (Utility.ToInt(Parts_Transfer_Kind.Switch)).ToText(), Text = "调库" };
                    List.Add(li);
                    //退库
                    li = new SelectListItem() { Value = (Utility.ToInt(Parts_Transfer_Kind.Return)).ToText(), Text = "退库" };
                    List.Add(li);
                    //冲正
                    li = new SelectListItem() { Value = (Utility.ToInt(Parts_Transfer_Kind.Correct)).ToText(), Text = "冲正" };
                    List.Add(li);
                };
                if (appendToEnd)
                {
                    bindAction();
                    bindAddionalItems(List, addionalItems);
                }
                else
                {
                    bindAddionalItems(List, addionalItems);
                    bindAction();
                }
                if (value != null)
                {
                    SelectListItem li = List.FirstOrDefault(v => v.Value.Equals(value.ToText()));
                    if (li != null)
                    {
                        li.Selected = true;
                    }
                }
                return List;
            }
            /// <summary>
            /// Fixed list of three in-stock states. Unlike the transfer and status lists, the keys
            /// are literal strings rather than enum values.
            /// </summary>
            public IList<SelectListItem> GetInStockBy(object value, bool appendToEnd, params KeyValuePair<string, string>[] addionalItems)
            {
                List<SelectListItem> List = new List<SelectListItem>();
                Action bindAction = () =>
                {
                    SelectListItem li;
                    //正常入库
                    li = new SelectListItem() { Value = "1", Text = "正常入库" };
                    List.Add(li);
                    //入库被冲正
                    li = new SelectListItem() { Value = "2", Text = "入库被冲正" };
                    List.Add(li);
                    //入库冲正
                    li = new SelectListItem() { Value = "3", Text = "入库冲正" };
                    List.Add(li);
                };
                if (appendToEnd)
                {
                    bindAction();
                    bindAddionalItems(List, addionalItems);
                }
                else
                {
                    bindAddionalItems(List, addionalItems);
                    bindAction();
                }
                if (value != null)
                {
                    SelectListItem li = List.FirstOrDefault(v => v.Value.Equals(value.ToText()));
                    if (li != null)
                    {
                        li.Selected = true;
                    }
                }
                return List;
            }

            #region IDisposable 成员

            /// <summary>
            /// Releases configMgr. After this call, any method that queries through configMgr must
            /// not be used; the fixed lists and GetSpecs do not touch it.
            /// </summary>
            public void Dispose()
            {
                configMgr.Dispose();
            }

            #endregion
        }
    }
