/*
 * Reads and writes billing rows in SQL Server through DbHelperSQL, with each table and stored
 * procedure name prefixed by the database chosen in the constructor. The lookup methods sum
 * amounts, count type 6 records and test for duplicates by terminal stream number or out_trade_id
 * in cyBill1Days or cyBill. GetSum returns seven totals for the current day in a fixed order.
 * AddCyBill_Mac inserts a terminal row once per out_trade_id, and the P_ methods pass a card
 * transaction to a stored procedure and return its @Result output.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using DBUtility;//Please add references
using Model.WelleTra;
namespace DAL.WelleTra
{
    /// <summary>
    /// 数据访问类:cyBill
    /// </summary>
    public partial class cyBill
    {
        /// <summary>
        /// Prefix written in front of every table or procedure name; left empty, names resolve in
        /// the connection's current database.
        /// </summary>
        string ThisDBName = "";
        public cyBill(string _ThisDBName)
        {
            ThisDBName = _ThisDBName;
            if (!string.IsNullOrEmpty(ThisDBName))
            {
                // A name such as X becomes "[X].dbo.", so a query on cyBill reads [X].dbo.cyBill;
                // the brackets let the name contain spaces or reserved words.
                ThisDBName = string.Format("[{0}].dbo.", ThisDBName);
            }
        }
        /// <summary>
        /// 计算用钱
        /// </summary>
        /// <param name="empid"></param>
        /// <param name="cc"></param>
        /// <param name="bcjcRq"></param>
        /// <returns></returns>
        public decimal GenYK(int empid, string cc, string bcjcRq)
        {
            // Sums je over this employee's rows for the given cc and bcjcRq dated within the last
            // 31 days, where GETDATE()-31 subtracts days; BETWEEN is inclusive, so types 11 and 12
            // are both counted.
            var sql = string.Format(@"SELECT SUM(je) AS je FROM {0}cyBill1Days 
 WHERE empid=@empid AND rq>=GETDATE()-31 
 AND  type BETWEEN 11 and 12 AND cc=@cc AND  bcjcRq=@bcjcRq ", ThisDBName);
            SqlParameter[] parameters ={
			new SqlParameter("@empid", SqlDbType.Int){ Value = empid},
            new SqlParameter("@cc",SqlDbType.VarChar,20){ Value=cc},
             new SqlParameter("@bcjcRq",SqlDbType.VarChar,10){ Value=bcjcRq}};
            object a = DbHelperSQL.GetSingle(sql, parameters);
            // A null result from GetSingle is reported as 0; any other value, including a negative
            // sum, goes through Convert.ToDecimal.
            if (a == null) return 0;
            else return Convert.ToDecimal(a);
        }


        /// <summary>
        ///  是否已补餐
        /// </summary>
        public bool HasBC(int empid, string cc, string bcjcRq)
        {
            // The cc argument is matched against the ccid column and bcjcRq against bcrq, and only
            // rows with bbjl=1 count.
            var sql = string.Format(@"SELECT count(1)  FROM {0}cybcjl WHERE empid=@empid AND bbjl=1 AND ccid=@ccid AND  bcrq=@bcrq ", ThisDBName);
            SqlParameter[] parameters ={
			                                   new SqlParameter("@empid", SqlDbType.Int){ Value = empid},
                                               new SqlParameter("@ccid", SqlDbType.VarChar,20){ Value = cc},
                                               new SqlParameter("@bcrq", SqlDbType.VarChar,10){ Value =bcjcRq}
	                                       };
            return DbHelperSQL.Exists(sql, parameters);
        }
        /// <summary>
        ///  是否已经记录
        /// </summary>
        /// <param name="empid"></param>
        /// <param name="cc"></param>
        /// <param name="bcjcRq"></param>
        /// <returns></returns>
        public int HasFeeRecordInt(int empid, string cc, string bcjcRq)
        {
            // Same filter as HasFeeRecord, but returns the number of matching type 6 rows, so a
            // caller can tell one record from several; a null scalar gives 0.
            var sql = string.Format(@"SELECT count(*)  FROM {0}cyBill1Days WHERE empid=@empid AND type=6 AND cc=@cc AND  bcjcRq=@bcjcRq ", ThisDBName);
            SqlParameter[] parameters ={
			                                   new SqlParameter("@empid", SqlDbType.Int){ Value = empid},
                                               new SqlParameter("@cc", SqlDbType.VarChar,20){ Value = cc},
                                               new SqlParameter("@bcjcRq", SqlDbType.VarChar,10){ Value =bcjcRq}
	                                       };
            object a = DbHelperSQL.GetSingle(sql, parameters);
            if (a == null) return 0;
            else return Convert.ToInt32(a);
        }
        /// <summary>
        ///  是否已经记录
        /// </summary>
        public bool HasFeeRecord(int empid, string cc, string bcjcRq)
        {
            var sql = string.Format(@"SELECT count(1)  FROM {0}cyBill1Days WHERE empid=@empid AND type=6 AND cc=@cc AND  bcjcRq=@bcjcRq ", ThisDBName);
            SqlParameter[] parameters ={
			                                   new SqlParameter("@empid", SqlDbType.Int){ Value = empid},
                                               new SqlParameter("@cc", SqlDbType.VarChar,20){ Value = cc},
                                               new SqlParameter("@bcjcRq", SqlDbType.VarChar,10){ Value =bcjcRq}
	                                       };
            return DbHelperSQL.Exists(sql, parameters);
        }
        /// <summary>
        /// 是否有相同记录  通过jh,流水
        /// </summary>
        public bool HasSameRec(int empid, string bcjcRq, int jh, int macStream)
        {
            // Matches on employee, terminal number jh and stream number only; because of
            // macStream>0, a stream of 0 or less never finds a match and this method returns false
            // for it.
            var sql = string.Format(@"SELECT count(1)  FROM {0}cyBill1Days WHERE empid=@empid and jh=@jh and macStream=@macStream and macStream>0  ", ThisDBName);
            SqlParameter[] parameters ={
			                                   new SqlParameter("@empid", SqlDbType.Int){ Value = empid},
                                               new SqlParameter("@jh", SqlDbType.Int){ Value = jh},
                                               new SqlParameter("@macStream", SqlDbType.Int){ Value = macStream}
	                                       };
            return DbHelperSQL.Exists(sql, parameters);
        }
        /// <summary>
        /// 是否有相同记录  通过流水
        /// </summary>
        public bool HasSameRec(int empid, DateTime rq, int macStream)
        {
            // Keyed on the transaction time rq instead of jh, so rq must equal the stored value
            // exactly; streams of 0 or less again never match.
            var sql = string.Format(@"SELECT count(1)  FROM {0}cyBill1Days WHERE empid=@empid and rq=@rq and  macStream=@macStream and macStream>0  ", ThisDBName);
            SqlParameter[] parameters ={
			                                   new SqlParameter("@empid", SqlDbType.Int){ Value = empid},
                                               new SqlParameter("@rq", SqlDbType.DateTime){ Value = rq},
                                               new SqlParameter("@macStream", SqlDbType.Int){ Value = macStream}
	                                       };
            return DbHelperSQL.Exists(sql, parameters);
        }

        /// <summary>
        /// 是否有相同记录  通过订单号
        /// </summary>
        public bool HasSameRec(int empid, string out_trade_id)
        {
            // The ISNULL test keeps rows whose out_trade_id is NULL or blank from ever counting as
            // a match.
            var sql = string.Format(@"SELECT count(1)  FROM {0}cyBill1Days WHERE empid=@empid and out_trade_id=@out_trade_id and ISNULL( out_trade_id,'')<>''  ", ThisDBName);
            SqlParameter[] parameters ={
			                                   new SqlParameter("@empid", SqlDbType.Int){ Value = empid},
                                               new SqlParameter("@out_trade_id", SqlDbType.VarChar,50){ Value = out_trade_id}
	                                       };
            return DbHelperSQL.Exists(sql, parameters);
        }
        /// <summary>
        /// 是否有相同记录  通过订单号  OUT 2 DAYS 
        /// </summary>
        public bool HasSameRecOut2Days(int empid, string out_trade_id)
        {
            // Same order-id test as HasSameRec(int, string), run against cyBill instead of
            // cyBill1Days.
            var sql = string.Format(@"SELECT count(1)  FROM {0}cyBill WHERE empid=@empid and out_trade_id=@out_trade_id and ISNULL( out_trade_id,'')<>''  ", ThisDBName);
            SqlParameter[] parameters ={
			                                   new SqlParameter("@empid", SqlDbType.Int){ Value = empid},
                                               new SqlParameter("@out_trade_id", SqlDbType.VarChar,50){ Value = out_trade_id}
	                                       };
            return DbHelperSQL.Exists(sql, parameters);
        }



        public DataTable GetSum(string sn)
        {
            DataTable dt = new DataTable();
            try
            {
                // The day runs from midnight today, inclusive, to midnight tomorrow, exclusive,
                // taken from this process's local clock rather than the database's GETDATE().
                DateTime bTime = DateTime.Today;
                DateTime eTime = DateTime.Today.AddDays(1);
                // Seven SELECTs each yield one row, since an aggregate without GROUP BY always
                // returns one, labelled by DataType and numbered 1 to 7 in orders for the final
                // sort. Only row 1 is limited to the device whose cyDEVICE.bak equals sn. Rows 1
                // and 2 count type 6 bills that join a cyDEVICE row on jh, row 3 counts types 2
                // and 8, and row 4 counts type 3 with its sum negated. Rows 5 to 7 count types 12,
                // 7 and 1. UNION drops duplicate rows, but the distinct labels keep all seven.
                var sql = string.Format(@"select * from (
SELECT ISNULL(SUM(je),0) AS je,COUNT(*) AS n,'设备汇总' AS DataType,1 as orders FROM {0}cyBill a
INNER JOIN {0}cyDEVICE b ON a.jh=b.JH 
WHERE a.type=6 AND a.rq>='{2}' AND a.rq<'{3}' AND b. bak=@sn
union
SELECT ISNULL(SUM(je),0) AS je,COUNT(*) AS n ,'今日汇总' AS DataType,2 as orders FROM {0}cyBill a
INNER JOIN {0}cyDEVICE b ON a.jh=b.JH 
WHERE a.type=6 AND a.rq>='{2}' AND a.rq<'{3}'
union
SELECT ISNULL(SUM(je),0) AS je,COUNT(*) AS n ,'今日充值' AS DataType,3 as orders FROM {0}cyBill a
WHERE a.type IN(2,8) AND a.rq>='{2}' AND a.rq<'{3}'
union
SELECT ISNULL(SUM(je),0)*-1 AS je,COUNT(*) AS n ,'今日账户退款' AS DataType,4 as orders FROM {0}cyBill a
WHERE a.type =3 AND a.rq>='{2}' AND a.rq<'{3}'
union
SELECT ISNULL(SUM(je),0) AS je,COUNT(*) AS n ,'消餐退款' AS DataType,5 as orders FROM {0}cyBill a
WHERE a.type=12 AND a.rq>='{2}' AND a.rq<'{3}'
union
SELECT ISNULL(SUM(je),0) AS je,COUNT(*) AS n ,'扣错退款' AS DataType,6 as orders FROM {0}cyBill a
WHERE a.type=7 AND a.rq>='{2}' AND a.rq<'{3}'
union
SELECT ISNULL(SUM(je),0) AS je,COUNT(*) AS n ,'今日发卡' AS DataType,7 as orders FROM {0}cyBill a
WHERE a.type=1 AND a.rq>='{2}' AND a.rq<'{3}' )t order by orders
", ThisDBName, sn, bTime.ToString("yyyy-MM-dd"), eTime.ToString("yyyy-MM-dd"));
                // sn is bound as @sn with null replaced by an empty string, while the two dates go
                // into the text as yyyy-MM-dd literals.
                SqlParameter[] parameters = {
                    new SqlParameter("@sn", SqlDbType.VarChar){ Value = sn ?? string.Empty}};
                dt = DbHelperSQL.Query(sql, parameters).Tables[0];

                return dt;
            }
            catch (Exception)
            {
                // The original exception is rethrown unchanged, so failures reach the caller as
                // DbHelperSQL raised them.
                throw ;
            }
        }






        /// <summary>
        /// 增加一条记录 用在存储过程
        /// </summary>
        /// <param name="type">类型，指收费类型</param>
        /// <param name="payFee">付予金额</param>
        /// <param name="MacID">所在设备，特指充值终端设备</param>
        /// <param name="macStream">终端设备给出的流水</param>
        public void AddCyBill_Mac(string cardName, decimal ye, int payFee, string MacID, int type, int macStream, DateTime jyrq, bool online, string out_trade_id)
        {
            // Any exception from building or running the batch is caught and discarded, so the
            // method returns normally whether or not a row was written.
            try
            {
                // The insert runs only when no cyBill_Mac row already has this out_trade_id, so
                // repeating a call for the same order leaves one row; EXISTS ignores the selected
                // constant.
                string sql = string.Format(@"
                if not exists(select 8 from {0}[cyBill_Mac] where out_trade_id=@out_trade_id)
                begin
                INSERT INTO {0}[cyBill_Mac]
                                ([type], jyrq,ye, payFee, MacID, CardName, macStream, aadtime,online,out_trade_id)
                                VALUES
                                (@type, @jyrq,@ye, @payFee, @MacID, @CardName, @macStream, @aadtime,@online,@out_trade_id)
                end ", ThisDBName);
                // aadtime records the local time of this call, separate from the terminal's
                // transaction time jyrq.
                SqlParameter[] parameters ={	                                    
                   new SqlParameter("@type", SqlDbType.VarChar,50){ Value =type},
                    new SqlParameter("@jyrq", SqlDbType.DateTime){ Value =jyrq},
                    new SqlParameter("@ye", SqlDbType.Decimal){ Value =ye},
                    new SqlParameter("@payFee", SqlDbType.Int){ Value = payFee},
		            new SqlParameter("@MacID", SqlDbType.VarChar,50){ Value = MacID},
                    new SqlParameter("@CardName", SqlDbType.VarChar,50){ Value = cardName},
                    new SqlParameter("@macStream", SqlDbType.Int){ Value = macStream},
                    new SqlParameter("@aadtime", SqlDbType.DateTime){ Value = DateTime.Now},
                    new SqlParameter("@online", SqlDbType.Bit){ Value = online},
                    new SqlParameter("@out_trade_id", SqlDbType.VarChar,50){ Value = out_trade_id}};
                DbHelperSQL.ExecuteSql(sql, parameters);
            }
            catch (Exception)
            { }
            finally
            {
            }
        }
        public int P_CyBillSm(string cardName, decimal Fee, string MacID, int type, int payType, int macStream, DateTime jyrq, string bak, string out_trade_id, int czyID = 0)
        {
            try
            {
                // @Result must stay at index 8 in this array because it is read back by position
                // after the call; adding or reordering parameters means updating that index.
                SqlParameter[] parameters = {
					new SqlParameter("@CardName", SqlDbType.VarChar,50){ Value = cardName},
                    new SqlParameter("@Fee", SqlDbType.Decimal){ Value = Fee},
                    new SqlParameter("@MacID", SqlDbType.VarChar,50){ Value = MacID},
                    new SqlParameter("@czyID", SqlDbType.Int){ Value = czyID},
					new SqlParameter("@type", SqlDbType.Int){ Value = type},
                    new SqlParameter("@jyrq", SqlDbType.DateTime){ Value = jyrq},
                    new SqlParameter("@PayType", SqlDbType.Int){ Value =payType},
                    new SqlParameter("@macStream", SqlDbType.Int){ Value = macStream},
                    new SqlParameter("@Result", SqlDbType.Int){ Direction = ParameterDirection.Output},
                    new SqlParameter("@bak", SqlDbType.VarChar,50){ Value = bak},
                    new SqlParameter("@out_trade_id", SqlDbType.VarChar,50){ Value = out_trade_id}};
                DbHelperSQL.RunProcedure(string.Format("{0}P_CyBillSm", ThisDBName), parameters);
                // The output lands in the same parameter object after RunProcedure; a NULL @Result
                // turns into an empty string, so int.Parse throws and the catch returns 8.
                return int.Parse(parameters[8].Value.ToString());
            }
            catch (Exception)
            {
                // Any failure, whether in the call or in parsing @Result, returns 8 instead of
                // throwing.
                return 8;
            }
        }

        public int P_CyBillSm_Valid(string cardName, decimal Fee, string MacID, int type, int payType, int macStream, DateTime jyrq, int czyID = 0)
        {
            SqlParameter[] parameters = {
					new SqlParameter("@CardName", SqlDbType.VarChar,50){ Value = cardName},
                    new SqlParameter("@Fee", SqlDbType.Decimal){ Value = Fee},
                    new SqlParameter("@MacID", SqlDbType.VarChar,50){ Value = MacID},
                      new SqlParameter("@czyID", SqlDbType.Int){ Value = czyID},
					new SqlParameter("@type", SqlDbType.Int){ Value = type},
                    new SqlParameter("@jyrq", SqlDbType.DateTime){ Value = jyrq},
                    new SqlParameter("@PayType", SqlDbType.Int){ Value =payType},
                    new SqlParameter("@macStream", SqlDbType.Int){ Value = macStream},
                    new SqlParameter("@Result", SqlDbType.Int){ Direction = ParameterDirection.Output}
                    };
            DbHelperSQL.RunProcedure(string.Format("{0}P_CyBillSm_Valid", ThisDBName), parameters);
            return int.Parse(parameters[8].Value.ToString());
        }

        /// <summary>
        /// 增加一条记录 用在存储过程
        /// </summary>
        /// <param name="type">类型，指收费类型</param>
        /// <param name="Fee">付予金额</param>
        /// <param name="MacID">所在设备，特指充值终端设备</param>
        /// <param name="macStream">终端设备给出的流水</param>
        public int P_CyBill(string cardName, decimal Fee, string MacID, int type, int macStream, DateTime jyrq, int czyID, string bak)
        {
            // Unlike P_CyBillSm, this takes no pay type or order id, and czyID must be supplied.
            try
            {
                // Here @Result sits at index 7, unlike the other two procedure calls, and the
                // read-back below depends on that position.
                SqlParameter[] parameters = {
					new SqlParameter("@CardName", SqlDbType.VarChar,50){ Value = cardName},
                    new SqlParameter("@Fee", SqlDbType.Decimal){ Value = Fee},
                    new SqlParameter("@MacID", SqlDbType.VarChar,50){ Value = MacID},
                    new SqlParameter("@czyID", SqlDbType.Int){ Value = czyID},
					new SqlParameter("@type", SqlDbType.Int){ Value = type},
                    new SqlParameter("@jyrq", SqlDbType.DateTime){ Value = jyrq},
                    new SqlParameter("@macStream", SqlDbType.Int){ Value = macStream},
                    new SqlParameter("@Result", SqlDbType.Int){Value=100, Direction = ParameterDirection.Output},
                    new SqlParameter("@bak", SqlDbType.VarChar){ Value = bak}
                    };
                DbHelperSQL.RunProcedure(string.Format("{0}P_CyBill", ThisDBName), parameters);
                // A NULL or non-numeric @Result makes int.Parse throw, which the catch reports as
                // 8.
                return int.Parse(parameters[7].Value.ToString());
            }
            catch (Exception)
            {
                return 8;
            }
        }
    }
}
