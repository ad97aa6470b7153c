/*
 * Looks up visitor (FKInfo) records and device area names for the HL site. GetFkInfo runs against
 * the ConnectionString_HL database through Query, while GetAreaNameParent and GetFkInfo_BS use
 * DBUtility.DbHelperSQL and its connection. GetAreaNameParent yields the parent area name that
 * GetFkInfo_BS expects as macAreaNameParent, where it is matched against FKCQ. Results come back
 * through ref parameters, with status codes "3" and "4" marking the special outcomes of
 * GetFkInfo_BS.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Configuration;
using System.Linq;



namespace DAL.HL
{
    public class FKJKM
    {
        /// <summary>
        /// Empty when ConnectionString_HL is missing from configuration, in which case opening a
        /// connection in Query fails.
        /// </summary>
        public static string connectionString = System.Configuration.ConfigurationManager.ConnectionStrings["ConnectionString_HL"] == null ? "" : System.Configuration.ConfigurationManager.ConnectionStrings["ConnectionString_HL"].ConnectionString;
        public static DataSet Query(string SQLString)
        {
            using (SqlConnection connection = new SqlConnection(connectionString))
            {
                DataSet ds = new DataSet();
                try
                {
                    connection.Open();
                    SqlDataAdapter command = new SqlDataAdapter(SQLString, connection);
                    // The command timeout reuses the connection timeout value from the connection
                    // string.
                    command.SelectCommand.CommandTimeout = connection.ConnectionTimeout;
                    command.Fill(ds, "ds");
                }
                catch (System.Data.SqlClient.SqlException ex)
                {
                    // Only the message survives; the SqlException type and stack trace are not
                    // kept in the new exception.
                    throw new Exception(ex.Message);
                }
                return ds;
            }
        }

        private static string SafeSql(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Returns the first visitor record whose validity window contains the current minute; with
        /// no match or any exception, EmpID stays 0 and Name stays empty.
        /// </summary>
        public static void GetFkInfo(string sfz, ref int EmpID, ref string Name)
        {
            EmpID = 0;
            Name = "";
            try
            {
                string strSql = string.Format("select EmpID, FKYXkssj,FKYXjssj,SFZHM,Name from dbo.FKInfo where SFZHM='{0}' and FKYXkssj<='{1}' and '{1}'<=FKYXjssj", SafeSql(sfz), DateTime.Now.ToString("yyyy-MM-dd HH:mm"));
                DataTable dt = Query(strSql).Tables[0];
                if (dt.Rows.Count > 0)
                {
                    EmpID = int.Parse(dt.Rows[0]["EmpID"].ToString());
                    Name = dt.Rows[0]["Name"].ToString();
                }
            }
            catch (Exception ex)
            {

            }
        }
        /// <summary>
        /// Returns the name of the parent of the device's area, found by dropping the last two
        /// characters of its AreaNum: "0102" leads to parent "01". Areas with codes shorter than
        /// four characters, or no match, give an empty string.
        /// </summary>
        public static string GetAreaNameParent(string machine_sn)
        {
            string result = "";
            string str = string.Format(@"
       select a.ID,b.AreaNum,b.AreaName,d.AreaNum as AreaNumParent,d.AreaName as AreaNameParent from machines a
inner join MachinesArea b on a.Area=cast( b.ID as varchar(20))
inner join MachinesArea d on d.AreaNum=substring(b.AreaNum,1,len(b.AreaNum)-2)
where  len(b.AreaNum)>=4 and b.deleted=0 and a.machine_sn='{0}'", SafeSql(machine_sn));
            DataTable _myRange = DBUtility.DbHelperSQL.Query(str).Tables[0];
            if (_myRange.Rows.Count > 0)
            {
                result = _myRange.Rows[0]["AreaNameParent"].ToString();
            }
            return result;
        }
        /// <summary>
        /// Only EmpID and Name are reset; the other ref values keep the caller's values unless a
        /// record is found. All exceptions are swallowed, leaving whatever was already assigned.
        /// </summary>
        public static void GetFkInfo_BS(DateTime CheckTime, string carname, string sfz,string macAreaNameParent, ref int EmpID, ref string Name,ref string Kaoqinhao, ref string cardnumber, ref string enable, ref bool isOk,ref string FKCQ,ref string status)
        {
            EmpID = 0;
            Name = "";
            try
            {
                string strSql = string.Format(@"select EmpID,Kaoqinhao, FKYXkssj,FKYXjssj,SFZHM,Name,enable,cardnumber,isOk,FKCQ,isSuiCong,status 
                from dbo.FKInfo where SFZHM='{0}' and FKYXkssj<='{1}' and '{1}'<=FKYXjssj AND status =1 AND FKCQ='{2}' 
                order by EmpID desc",  SafeSql(sfz), CheckTime.ToString("yyyy-MM-dd HH:mm"), SafeSql(macAreaNameParent));
                DataTable dt = DBUtility.DbHelperSQL.Query(strSql).Tables[0];
                // With several active records, those with enable -1 are dropped; if that leaves
                // none, control falls to the name-based check below.
                if (dt.Rows.Count >1)
                {
                    //已经离区多次,获取有卡片数量
                    strSql = string.Format(@"select EmpID,Kaoqinhao, FKYXkssj,FKYXjssj,SFZHM,Name,enable,cardnumber,isOk,FKCQ,isSuiCong,status 
                from dbo.FKInfo where SFZHM='{0}' and FKYXkssj<='{1}' and '{1}'<=FKYXjssj AND status =1 AND FKCQ='{2}'  AND  enable !=-1 
                order by EmpID desc", SafeSql(sfz), CheckTime.ToString("yyyy-MM-dd HH:mm"), SafeSql(macAreaNameParent));
                    dt = DBUtility.DbHelperSQL.Query(strSql).Tables[0];
                }
                if (dt.Rows.Count > 0)
                {
                    EmpID = int.Parse(dt.Rows[0]["EmpID"].ToString());
                    Name = dt.Rows[0]["Name"].ToString();
                    Kaoqinhao = dt.Rows[0]["Kaoqinhao"].ToString();
                    cardnumber = dt.Rows[0]["cardnumber"].ToString();
                    enable = dt.Rows[0]["enable"].ToString();
                    status = dt.Rows[0]["status"].ToString();
                    FKCQ= dt.Rows[0]["FKCQ"].ToString();
                    isOk = bool.Parse(dt.Rows[0]["isOk"].ToString());
                    int isSuiCong = int.Parse(dt.Rows[0]["isSuiCong"].ToString());
                    // A positive isSuiCong is the EmpID of another record, whose card fields,
                    // checked without the status filter, replace this record's; status "3" means
                    // that record was not found in the window.
                    if (isSuiCong>0)
                    {
                        string strSql2 = string.Format(@"select EmpID,Kaoqinhao, FKYXkssj,FKYXjssj,SFZHM,Name,enable,cardnumber,isOk,FKCQ,isSuiCong,status from dbo.FKInfo where EmpID='{0}' 
                        and FKYXkssj<='{1}' and '{1}'<=FKYXjssj AND FKCQ='{2}'   order by EmpID desc ", isSuiCong, CheckTime.ToString("yyyy-MM-dd HH:mm"), SafeSql(macAreaNameParent));
                        DataTable dt2 = DBUtility.DbHelperSQL.Query(strSql2).Tables[0];                  
                        if (dt2.Rows.Count>0)
                        {
                            cardnumber = dt2.Rows[0]["cardnumber"].ToString();
                            enable = dt2.Rows[0]["enable"].ToString();
                            FKCQ = dt2.Rows[0]["FKCQ"].ToString();
                            isOk = bool.Parse(dt2.Rows[0]["isOk"].ToString());
                            status = dt2.Rows[0]["status"].ToString();                                               
                        }else
                        {
                           
                            status = "3";
                        }
                       
                    }
                }
                else
                {
                    //身份重点监管异常包装人员
                    strSql = string.Format(@"select EmpID,Kaoqinhao, FKYXkssj,FKYXjssj,SFZHM,Name,enable,cardnumber,isOk,FKCQ,isSuiCong,status 
                from dbo.FKInfo where Name='{0}' and SFZHM !='{3}' and FKYXkssj<='{1}' and '{1}'<=FKYXjssj AND status =1 AND FKCQ='{2}' 
                order by EmpID desc", SafeSql(carname), CheckTime.ToString("yyyy-MM-dd HH:mm"), SafeSql(macAreaNameParent), SafeSql(sfz));
                    dt = DBUtility.DbHelperSQL.Query(strSql).Tables[0];
                    if(dt.Rows.Count>0)
                    {
                        status = "4";
                        DBUtility.LogManage.WriteLog11("身份证登记有误 SQL", strSql);
                    }
                }

            }
            catch (Exception ex)
            {

            }
        }
    }
}
