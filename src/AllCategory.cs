/*
 * Reads and writes rows of an AllCategory table, optionally in a named database, and keeps
 * per-group lists in a shared cache. The constructor turns the database name into a table prefix
 * that every query string concatenates. Inserts return the new identity through
 * DbHelperSQL.GetSingle, and single lookups and group lists both map rows through ReaderToModel.
 * GetModelList and ReSetMacCache build the same cache key from the prefix and group name, so the
 * reset reaches the entry the list reads.
 */
using System;
using System.Text;
using System.Data.SqlClient;
using System.Data;
using System.Collections.Generic;
using DBUtility;
using LTP.Common;
using Model;

namespace DAL
{
    /// <summary>
    /// AllCategory数据访问类
    /// </summary>
    public partial class AllCategory
    {
        /// <summary>
        /// Prefix placed before the table name in every query; empty or null means the connection's
        /// default database.
        /// </summary>
        string ThisDBName = "";
        public AllCategory(string _ThisDBName)
        {
            ThisDBName = _ThisDBName;
            // A name such as "Main" becomes "[Main].dbo.". A null or empty name is left as is, and
            // concatenating it into the SQL adds nothing, so queries use the bare table name.
            if (!String.IsNullOrEmpty(ThisDBName))
            {
                ThisDBName = string.Format("[{0}].dbo.", ThisDBName);
            }
        }

        /// <summary>
        /// 是否存在该记录
        /// </summary>
        public bool Exists(int CategoryID)
        {
            string strSql = "select count(1) from  " + ThisDBName + "AllCategory where CategoryID=@CategoryID";
            SqlParameter parameter = new SqlParameter("@CategoryID", SqlDbType.Int, 4) { Value = CategoryID };
            return DbHelperSQL.Exists(strSql, parameter);
        }

        /// <summary>
        /// 只有不存在时增加一条数据
        /// </summary>
        public int AddNoHas(Model.AllCategory model)
        {
            // The insert runs only when no undeleted row (Deleted=0) has the same GroupName and
            // CategoryName; a soft-deleted match does not block it. When a match exists the batch
            // skips both the insert and its SELECT, and a null scalar from the helper comes back
            // as 0.
            string strSql = "if not exists(select * from " + ThisDBName + "AllCategory where GroupName=@GroupName AND CategoryName=@CategoryName AND Deleted=0)\r\n                begin\r\n                insert into " + ThisDBName + "AllCategory(CategoryCode,CategoryName,GroupName,Remark,Deleted,Rank, M1, M2, M3, M4) \r\n                values (@CategoryCode,@CategoryName,@GroupName,@Remark,@Deleted,@Rank, @M1, @M2, @M3, @M4);select @@IDENTITY\r\n                end ";
            SqlParameter[] parameters = {
					new SqlParameter("@CategoryCode", SqlDbType.VarChar, 50){ Value = model.CategoryCode },
					new SqlParameter("@CategoryName", SqlDbType.NVarChar,100){ Value = model.CategoryName },
					new SqlParameter("@GroupName", SqlDbType.VarChar,50){ Value = model.GroupName },
					new SqlParameter("@Remark", SqlDbType.NVarChar,200){ Value = model.Remark },
					new SqlParameter("@Deleted", SqlDbType.Bit,1){ Value = model.Deleted },
					new SqlParameter("@Rank", SqlDbType.Int,4){ Value = model.Rank },
					new SqlParameter("@M1", SqlDbType.VarChar,100){ Value = model.M1 },
					new SqlParameter("@M2", SqlDbType.VarChar,100){ Value = model.M2 },
					new SqlParameter("@M3", SqlDbType.VarChar,100){ Value = model.M3 },
					new SqlParameter("@M4", SqlDbType.VarChar,100){ Value = model.M4 }};

            object obj = DbHelperSQL.GetSingle(strSql, parameters);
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
        public int Add(Model.AllCategory model)
        {
            // Unlike AddNoHas, this inserts without any duplicate check. The trailing SELECT
            // returns the new identity, converted to int, or 0 when the scalar is null.
            string strSql = "insert into " + ThisDBName + "AllCategory(CategoryCode,CategoryName,GroupName,Remark,Deleted,Rank, M1, M2, M3, M4) \r\n                values (@CategoryCode,@CategoryName,@GroupName,@Remark,@Deleted,@Rank, @M1, @M2, @M3, @M4);select @@IDENTITY";
            SqlParameter[] parameters = {
					new SqlParameter("@CategoryCode", SqlDbType.VarChar, 50){ Value = model.CategoryCode },
					new SqlParameter("@CategoryName", SqlDbType.NVarChar,100){ Value = model.CategoryName },
					new SqlParameter("@GroupName", SqlDbType.VarChar,50){ Value = model.GroupName },
					new SqlParameter("@Remark", SqlDbType.NVarChar,200){ Value = model.Remark },
					new SqlParameter("@Deleted", SqlDbType.Bit,1){ Value = model.Deleted },
					new SqlParameter("@Rank", SqlDbType.Int,4){ Value = model.Rank },
					new SqlParameter("@M1", SqlDbType.VarChar,100){ Value = model.M1 },
					new SqlParameter("@M2", SqlDbType.VarChar,100){ Value = model.M2 },
					new SqlParameter("@M3", SqlDbType.VarChar,100){ Value = model.M3 },
					new SqlParameter("@M4", SqlDbType.VarChar,100){ Value = model.M4 }};

            object obj = DbHelperSQL.GetSingle(strSql, parameters);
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
        /// 得到一个对象实体
        /// </summary>
        public Model.AllCategory GetModel(int CategoryID)
        {
            // The selected column order is the one ReaderToModel reads by ordinal. Returns null
            // when no row has this CategoryID, after the reader is disposed.
            string strSql = "select top 1 CategoryID,CategoryCode,CategoryName,GroupName,Remark,Deleted,Rank, M1, M2, M3, M4 from " + ThisDBName + "AllCategory where CategoryID=@CategoryID";
            SqlParameter parameter = new SqlParameter("@CategoryID", SqlDbType.Int, 4) { Value = CategoryID };
            using (SqlDataReader reader = DbHelperSQL.ExecuteReader(strSql, parameter))
            {
                if (reader.Read())
                {
                    return ReaderToModel(reader);
                }
            }
            return null;
        }

        /// <summary>
        /// 得到一个对象实体 同时加载该参数所属组（分类）下的列表，可作许多关联（递归）操作的统一入口。
        /// </summary>
        public List<Model.AllCategory> GetModelList(string GroupName)
        {
            // The key combines the table prefix and group, e.g. "[Main].dbo._Color", or "_Color"
            // with no database name, so the same group in different databases is cached
            // separately.
            string key = string.Format("{0}_{1}", ThisDBName, GroupName);
            List<Model.AllCategory> list = new List<Model.AllCategory>();
            object oc = DataCache.GetCache(key);  //获取缓存
            if (oc == null)
            {
                // Only undeleted rows are loaded. The resulting list, empty or not, is cached with
                // an expiry 30 minutes ahead and a zero TimeSpan, so later edits to the table
                // appear here only once the entry expires or is replaced, e.g. by ReSetMacCache.
                string strSql = "select CategoryID,CategoryCode,CategoryName,GroupName,Remark,Deleted,Rank, M1, M2, M3, M4 from " + ThisDBName + "AllCategory where GroupName=@GroupName and Deleted=0";
                SqlParameter parameter = new SqlParameter("@GroupName", SqlDbType.VarChar, 50) { Value = GroupName };
                using (SqlDataReader reader = DbHelperSQL.ExecuteReader(strSql, parameter))
                {
                    while (reader.Read())
                    {
                        list.Add(ReaderToModel(reader));
                    }
                }
                DataCache.SetCache(key, list, DateTime.Now.AddMinutes(30), TimeSpan.Zero);
            }
            else
            {
                list = (List<Model.AllCategory>)oc;  //转化为列表
            }
            return list;
        }
        /// <summary>
        /// 重置缓存
        /// </summary>
        public void ReSetMacCache(string GroupName)
        {
            // Builds the key exactly as GetModelList does, so the two must stay in step. The entry
            // is overwritten with an empty list whose expiry is a minute in the past.
            string key = string.Format("{0}_{1}", ThisDBName, GroupName);
            List<Model.AllCategory> list = new List<Model.AllCategory>();
            DataCache.SetCache(key, list, DateTime.Now.AddMinutes(-1), TimeSpan.Zero);
        }


        /// <summary>
        /// 读取一行记录
        /// </summary>
        private Model.AllCategory ReaderToModel(SqlDataReader reader)
        {
            // Ordinals 0 to 10 follow the column list of GetModel and GetModelList. Columns 1 to 4
            // are read without a null check, so a NULL there throws, while a NULL in M1 to M4
            // becomes an empty string.
            Model.AllCategory model = new Model.AllCategory();
            model.CategoryID = reader.GetInt32(0);
            model.CategoryCode = reader.GetString(1);
            model.CategoryName = reader.GetString(2);
            model.GroupName = reader.GetString(3);
            model.Remark = reader.GetString(4);
            model.Deleted = reader.GetBoolean(5);
            model.Rank = reader.GetInt32(6);
            model.M1 = reader.IsDBNull(7) ? "" : reader.GetString(7);
            model.M2 = reader.IsDBNull(8) ? "" : reader.GetString(8);
            model.M3 = reader.IsDBNull(9) ? "" : reader.GetString(9);
            model.M4 = reader.IsDBNull(10) ? "" : reader.GetString(10);
            return model;
        }
    }
}
