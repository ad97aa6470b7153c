/*
 * Stores employee photo and card data in RsEmpPhoto and empinfo. It uses the current database when
 * dbName is an empty string and [dbName].dbo otherwise. AddPhoto inserts a photo row only when the
 * employee has none yet. AddCard fills the card number only where it is blank or all zeros. Both
 * return what DbHelperSQL.ExecuteSql returns.
 */
using Model;
using DBUtility;
using System.Data;
using System.Text;
using System.Data.SqlClient;
namespace DAL
{
	public class RsEmpPhoto
    {
        public int AddPhoto(Model.RsEmpPhoto model, string dbName)
        {
            StringBuilder strSql = new StringBuilder();
            if (dbName == "")
            {
                // The IF NOT EXISTS guard means a repeat call for the same EmpID inserts nothing
                // and leaves the stored photo unchanged.
                strSql.Append("IF NOT EXISTS(SELECT 8 FROM RsEmpPhoto WHERE EmpID=@EmpID) ");
                strSql.Append("BEGIN ");
                strSql.Append("INSERT INTO RsEmpPhoto(");
            }
            else
            {
                strSql.AppendFormat("IF NOT EXISTS(SELECT 8 FROM [{0}].dbo.RsEmpPhoto WHERE EmpID=@EmpID) ", dbName);
                strSql.Append("BEGIN ");
                strSql.AppendFormat("INSERT INTO [{0}].dbo.RsEmpPhoto(", dbName);
            }
            strSql.Append("EmpID,ByteData,ImageUrl,ByteZJ,ImageZJUrl,QRCode)");
            strSql.Append(" values (");
            strSql.Append("@EmpID,@ByteData,@ImageUrl,@ByteZJ,@ImageZJUrl,@QRCode)");
            strSql.Append("END ");
            SqlParameter[] parameters = {
					new SqlParameter("@EmpID", SqlDbType.Int,4),
					new SqlParameter("@ByteData", SqlDbType.Image),
					new SqlParameter("@ImageUrl", SqlDbType.VarChar,200),
					new SqlParameter("@ByteZJ", SqlDbType.Image),
					new SqlParameter("@ImageZJUrl", SqlDbType.VarChar,200),
                    new SqlParameter("@QRCode", SqlDbType.NVarChar,200)};
            // Values are set by position, so their order must match the parameter array above.
            parameters[0].Value = model.EmpID;
            parameters[1].Value = model.ByteData;
            parameters[2].Value = model.ImageUrl;
            parameters[3].Value = model.ByteZJ;
            parameters[4].Value = model.ImageZJUrl;
            parameters[5].Value = model.QRCode;

            return DbHelperSQL.ExecuteSql(strSql.ToString(), parameters);
        }

        public int AddCard(int EmpID,string card, string dbName)
        {
            StringBuilder strSql = new StringBuilder();
            if (dbName == "")
            {
                strSql.Append("UPDATE empinfo ");
            }
            else
            {
                strSql.AppendFormat("UPDATE [{0}].dbo.empinfo ", dbName);
            }
            
            // An employee who already has a real card number keeps it, and the statement then
            // changes no rows. Null, '' and '00000000' all count as having no card.
            strSql.Append(" SET cardnumber=@cardnumber WHERE EmpId=@EmpID AND (ISNULL(cardnumber,'') ='' or cardnumber ='00000000') ");
            SqlParameter[] parameters = {
					new SqlParameter("@EmpID", SqlDbType.Int,4),
					new SqlParameter("@cardnumber", SqlDbType.VarChar,200)};
            parameters[0].Value = EmpID;
            parameters[1].Value = card;
            return DbHelperSQL.ExecuteSql(strSql.ToString(), parameters);
        }
    }
}
