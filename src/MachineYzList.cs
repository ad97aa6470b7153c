/*
 * Inserts rows into the MachineYzList table, in the database named by the LTPCache given to the
 * constructor when its DBName is not empty. Add writes seventeen columns. AddHS writes those same
 * seventeen plus region, szAreaCode, szVersion, the three nucleicAcid fields, vaccineStatus and
 * the two guoKangCode fields, twenty-six in all. Both build a parameterised insert followed by
 * select @@IDENTITY, run it through DbHelperSQL.GetSingle, and return the new ID as an int, or 0
 * when that call returns null.
 */
using System;
using System.Data;
using System.Text;
using System.Data.SqlClient;
using LTP.Common;
using DBUtility;
using Model;
namespace DAL
{
    /// <summary>
    /// 数据访问类:MachineYzList
    /// </summary>
    public class MachineYzList
    {
        /// <summary>
        /// Only DBName is read from this object, and it is read afresh on every insert, so a change
        /// to it after construction takes effect on the next call.
        /// </summary>
        private LTPCache mac = null;
        public MachineYzList(LTPCache _mac) {

            // The reference is stored without a check; a null here only shows up when Add or AddHS
            // first reads mac.DBName.
            mac = _mac;
        }


        #region  BasicMethod
        /// <summary>
        /// 增加一条数据
        /// </summary>
        public int Add(Model.MachineYzList model)
        {
            StringBuilder strSql = new StringBuilder();
            // An empty DBName leaves the table unqualified. "Main" gives "insert into
            // [Main].dbo.MachineYzList(".
            strSql.AppendFormat("insert into {0}MachineYzList(", (mac.DBName == "" ? "" : "[" + mac.DBName + "].dbo."));
            strSql.Append("EmpPhoto,EmpPhotoNow,JKM,CompareResult,AllowOpen,DeptID,MachineID,machine_sn,CheckTime,Name,Shenfenzheng,inout,InSchool,YzType,temperature,IsBlack,EmpID");
            strSql.Append(") values (");
            strSql.Append("@EmpPhoto,@EmpPhotoNow,@JKM,@CompareResult,@AllowOpen,@DeptID,@MachineID,@machine_sn,@CheckTime,@Name,@Shenfenzheng,@inout,@InSchool,@YzType,@temperature,@IsBlack,@EmpID");
            strSql.Append(") ");
            strSql.Append(";select @@IDENTITY");
            // Values are placed by array index, not by name, so each index must match its position
            // in this array rather than in the column list above.
            SqlParameter[] parameters = {
					new SqlParameter("@EmpPhoto", SqlDbType.VarChar,500),
					new SqlParameter("@EmpPhotoNow", SqlDbType.VarChar,500),
					new SqlParameter("@JKM", SqlDbType.Int,4),
					new SqlParameter("@CompareResult", SqlDbType.Int,4),
					new SqlParameter("@AllowOpen", SqlDbType.Bit,1),
					new SqlParameter("@DeptID", SqlDbType.Int,4),
					new SqlParameter("@MachineID", SqlDbType.Int,4),
					new SqlParameter("@machine_sn", SqlDbType.VarChar,50),
					new SqlParameter("@CheckTime", SqlDbType.DateTime),
					new SqlParameter("@Name", SqlDbType.VarChar,100),
					new SqlParameter("@Shenfenzheng", SqlDbType.VarChar,18),
					new SqlParameter("@inout", SqlDbType.Int,4),
					new SqlParameter("@InSchool", SqlDbType.Int,4),
					new SqlParameter("@temperature", SqlDbType.Decimal,6),
					new SqlParameter("@YzType", SqlDbType.Int,4),
					new SqlParameter("@IsBlack", SqlDbType.Bit,1),
					new SqlParameter("@EmpID", SqlDbType.Int,4)};
            parameters[0].Value = model.EmpPhoto;
            parameters[1].Value = model.EmpPhotoNow;
            parameters[2].Value = model.JKM;
            parameters[3].Value = model.CompareResult;
            parameters[4].Value = model.AllowOpen;
            parameters[5].Value = model.DeptID;
            parameters[6].Value = model.MachineID;
            parameters[7].Value = model.machine_sn;
            parameters[8].Value = model.CheckTime;
            parameters[9].Value = model.Name;
            parameters[10].Value = model.Shenfenzheng;
            parameters[11].Value = model.inout;
            parameters[12].Value = model.InSchool;
            // Index 13 is @temperature and index 14 is @YzType, although the column list names
            // YzType first. The SQL text refers to both only by name, so this order holds as long
            // as the assignments follow the array.
            parameters[13].Value = model.temperature;
            parameters[14].Value = model.YzType;
            parameters[15].Value = model.IsBlack;
            parameters[16].Value = model.EmpID;
            // The returned identity is only the new row's ID; no other column is read back.
            object obj = DbHelperSQL.GetSingle(strSql.ToString(), parameters);
            // When GetSingle returns null the result is 0, so callers cannot tell that case from
            // an ID of 0.
            if (obj == null)
            {
                return 0;
            }
            else
            {
                return Convert.ToInt32(obj);
            }
        }
        /// <summary>
        /// 增加一条数据
        /// </summary>
        public int AddHS(Model.MachineYzList model)
        {
            StringBuilder strSql = new StringBuilder();
            // The same prefix rule as Add applies, so both methods always write to the same table
            // for a given mac.
            strSql.AppendFormat("insert into {0}MachineYzList(", (mac.DBName == "" ? "" : "[" + mac.DBName + "].dbo."));
            strSql.Append("DeptID,MachineID,machine_sn,CheckTime,Name,Shenfenzheng,inout,InSchool,EmpPhoto,EmpPhotoNow,JKM,CompareResult,AllowOpen,temperature,YzType,IsBlack,region,szAreaCode,szVersion,nucleicAcidTest,nucleicAcidOrgan,nucleicAcidTime,vaccineStatus,guoKangCodeAddr,guoKangCodeDate,EmpID)");
            strSql.Append(" values (");
            strSql.Append("@DeptID,@MachineID,@machine_sn,@CheckTime,@Name,@Shenfenzheng,@inout,@InSchool,@EmpPhoto,@EmpPhotoNow,@JKM,@CompareResult,@AllowOpen,@temperature,@YzType,@IsBlack,@region,@szAreaCode,@szVersion,@nucleicAcidTest,@nucleicAcidOrgan,@nucleicAcidTime,@vaccineStatus,@guoKangCodeAddr,@guoKangCodeDate,@EmpID)");
            strSql.Append(";select @@IDENTITY");
            // Here the array follows the column list exactly, index 0 @DeptID through index 25
            // @EmpID, and the assignments below use the same indices.
            SqlParameter[] parameters = {
					new SqlParameter("@DeptID", SqlDbType.Int,4),
					new SqlParameter("@MachineID", SqlDbType.Int,4),
					new SqlParameter("@machine_sn", SqlDbType.VarChar,50),
					new SqlParameter("@CheckTime", SqlDbType.DateTime),
					new SqlParameter("@Name", SqlDbType.VarChar,100),
					new SqlParameter("@Shenfenzheng", SqlDbType.VarChar,18),
					new SqlParameter("@inout", SqlDbType.Int,4),
					new SqlParameter("@InSchool", SqlDbType.Int,4),
					new SqlParameter("@EmpPhoto", SqlDbType.VarChar,500),
					new SqlParameter("@EmpPhotoNow", SqlDbType.VarChar,500),
					new SqlParameter("@JKM", SqlDbType.Int,4),
					new SqlParameter("@CompareResult", SqlDbType.Int,4),
					new SqlParameter("@AllowOpen", SqlDbType.Bit,1),
					new SqlParameter("@temperature", SqlDbType.Decimal,5),
					new SqlParameter("@YzType", SqlDbType.Int,4),
					new SqlParameter("@IsBlack", SqlDbType.Bit,1),
					new SqlParameter("@region", SqlDbType.VarChar,20),
					new SqlParameter("@szAreaCode", SqlDbType.VarChar,20),
					new SqlParameter("@szVersion", SqlDbType.VarChar,50),
					new SqlParameter("@nucleicAcidTest", SqlDbType.VarChar,20),
					new SqlParameter("@nucleicAcidOrgan", SqlDbType.VarChar,200),
					new SqlParameter("@nucleicAcidTime", SqlDbType.DateTime),
					new SqlParameter("@vaccineStatus", SqlDbType.VarChar,50),
					new SqlParameter("@guoKangCodeAddr", SqlDbType.VarChar,200),
					new SqlParameter("@guoKangCodeDate", SqlDbType.VarChar,200),
					new SqlParameter("@EmpID", SqlDbType.Int,4)};
            // Adding a column means updating the column list, the value list, this array and these
            // index assignments together; a missed index leaves that parameter without a value.
            parameters[0].Value = model.DeptID;
            parameters[1].Value = model.MachineID;
            parameters[2].Value = model.machine_sn;
            parameters[3].Value = model.CheckTime;
            parameters[4].Value = model.Name;
            parameters[5].Value = model.Shenfenzheng;
            parameters[6].Value = model.inout;
            parameters[7].Value = model.InSchool;
            parameters[8].Value = model.EmpPhoto;
            parameters[9].Value = model.EmpPhotoNow;
            parameters[10].Value = model.JKM;
            parameters[11].Value = model.CompareResult;
            parameters[12].Value = model.AllowOpen;
            parameters[13].Value = model.temperature;
            parameters[14].Value = model.YzType;
            parameters[15].Value = model.IsBlack;
            parameters[16].Value = model.region;
            parameters[17].Value = model.szAreaCode;
            parameters[18].Value = model.szVersion;
            parameters[19].Value = model.nucleicAcidTest;
            parameters[20].Value = model.nucleicAcidOrgan;
            parameters[21].Value = model.nucleicAcidTime;
            parameters[22].Value = model.vaccineStatus;
            // guoKangCodeAddr and guoKangCodeDate are both bound as VarChar text of up to 200,
            // while nucleicAcidTime above is bound as DateTime.
            parameters[23].Value = model.guoKangCodeAddr;
            parameters[24].Value = model.guoKangCodeDate;
            parameters[25].Value = model.EmpID;
            // Insert and identity read run as one batch, and the ID comes back as 0 on a null
            // result, as in Add.
            object obj = DbHelperSQL.GetSingle(strSql.ToString(), parameters);
            if (obj == null)
            {
                return 0;
            }
            else
            {
                return Convert.ToInt32(obj);
            }
        }

        #endregion  BasicMethod
    }
}
