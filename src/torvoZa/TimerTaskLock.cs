/*
 * Declares process-wide static dictionaries, keyed by string, that timer-driven tasks share. Two
 * are flag maps for work in progress; the others map a key to a task or to lists of registration
 * steps, person pages or attendance pages. They start empty and are filled and read elsewhere.
 */
using System.Collections.Generic;

namespace DAL.torvoZa
{
    /// <summary>
    /// 多线程定时任务  避免重复运行
    /// </summary>
   public static  class TimerTaskLock
    {
        /// <summary>
       /// 地机库任务锁定
       /// </summary>
       public static Dictionary<string, bool> dbLock = new Dictionary<string, bool>();

       /// <summary>
       /// 地机库任务锁定
       /// </summary>
       public static Dictionary<string, bool> dbLockFK = new Dictionary<string, bool>();
    }

   /// <summary>
   /// 下载从服务器获取任务
   /// </summary>
   public static  class MacTaskLock
    {
       /// <summary>
       /// Holds one task per key. A second Add with an existing key throws, so callers must check
       /// first or use the indexer.
       /// </summary>
       public static Dictionary<string, Model.torvoZa.MacTask> taskList = new Dictionary<string, Model.torvoZa.MacTask>();
    }
   /// <summary>
   /// 登记任务列表
   /// </summary>
   public static  class PersonRegistLock
    {
       public static Dictionary<string, List<Model.torvoZa.personRegist.personRegistStep>> taskList = new Dictionary<string, List<Model.torvoZa.personRegist.personRegistStep>>();
    }

    /// <summary>
    /// 下载人员任务列表
    /// </summary>
  public  static class MacPersonLock
    {
      /// <summary>
      /// Each key holds a list of pages rather than a single item.
      /// </summary>
      public static Dictionary<string, List<Model.torvoZa.macperson.macpersonPage>> taskList = new Dictionary<string, List<Model.torvoZa.macperson.macpersonPage>>();
    }
    /// <summary>
    /// 考勤记录任务列表
    /// </summary>
  public  static class AttendanceLock
    {
      public static Dictionary<string, List<Model.torvoZa.attendance.attendancePage>> taskList = new Dictionary<string, List<Model.torvoZa.attendance.attendancePage>>();
    }
}
