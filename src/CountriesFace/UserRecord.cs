/*
 * Writes device-related records to SQL Server through DbHelperSQL.ExecuteSql and returns its
 * result. One Add logs a command record in UserRecord. The other Add inserts a ProjectUser row, or
 * updates the one with the same UserID and CompanyCode.
 */
using System;
using System.Linq;
using System.Data.SqlClient;
using DBUtility;//Please add references
namespace DAL.CountriesFace
{
	public class UserRecord
	{
        /// <summary>
        /// 增加一条数据
        /// </summary>
        public int Add(Model.CountriesFace.UserRecord model)
        {
            // Nulls become "" so the columns get empty text, except CmdType, which is stored as
            // SQL NULL through DBNull.Value.
            string strSql = "INSERT INTO UserRecord (CmdType,JsonText,DeviceNumber,AddTime,TaskID,Account) VALUES(@CmdType,@JsonText,@DeviceNumber,@AddTime,@TaskID,@Account)";
            SqlParameter[] parameters = {
                new SqlParameter("@CmdType", (object)model.CmdType ?? DBNull.Value),
                new SqlParameter("@JsonText", (object)model.JsonText ?? ""),
                new SqlParameter("@DeviceNumber", (object)model.DeviceNumber ?? ""),
                new SqlParameter("@AddTime", (object)model.AddTime ?? ""),
                new SqlParameter("@TaskID", (object)model.TaskID ?? ""),
                new SqlParameter("@Account", (object)model.Account ?? "")
            };
            return DbHelperSQL.ExecuteSql(strSql, parameters);
        }


        /// <summary>
        /// 增加一条数据
        /// </summary>
        public int Add(int CompanyCode, string AddTime, string Name, string Ic, string IdCard, string UserID, int UserType, string PhotoPath, string Account, string DeviceNumber)
        {
            #region
            // The statement inserts when no row has this UserID in this CompanyCode and updates
            // that row otherwise. The update changes UpdateTime and leaves AddTime as first
            // stored. Only {0} (CompanyCode) and {6} (UserType) appear in the template; the other
            // values reach the statement as parameters.
            string strSql = string.Format(@"
if not exists(select * from ProjectUser where UserID=@UserID and CompanyCode='{0}')  begin
INSERT INTO [ProjectUser] ( 
[CompanyCode] ,
[AddTime] ,
[Name] ,
[Ic] ,
[IdCard] ,
[UserID] ,
[UserType],
PhotoPath,
Account,
DeviceNumber
) VALUES ({0},@AddTime,@Name,@Ic,@IdCard,@UserID,{6},@PhotoPath,@Account,@DeviceNumber) 
end 
else

begin

update ProjectUser set CompanyCode='{0}',Name=@Name,Ic=@Ic,IdCard=@IdCard,UserID=@UserID,UserType={6},UpdateTime=GETDATE(),PhotoPath=@PhotoPath,Account=@Account,DeviceNumber=@DeviceNumber
where UserID=@UserID and CompanyCode={0}
end
"
, CompanyCode, AddTime, Name, Ic, IdCard, UserID, UserType, PhotoPath, Account, DeviceNumber
);
            #endregion

            // Null strings are sent as "", so the insert and the update store empty text rather
            // than SQL NULL.
            SqlParameter[] parameters = {
                new SqlParameter("@AddTime", AddTime ?? ""),
                new SqlParameter("@Name", Name ?? ""),
                new SqlParameter("@Ic", Ic ?? ""),
                new SqlParameter("@IdCard", IdCard ?? ""),
                new SqlParameter("@UserID", UserID ?? ""),
                new SqlParameter("@PhotoPath", PhotoPath ?? ""),
                new SqlParameter("@Account", Account ?? ""),
                new SqlParameter("@DeviceNumber", DeviceNumber ?? "")
            };
            return DbHelperSQL.ExecuteSql(strSql, parameters);
        }
	}
}
