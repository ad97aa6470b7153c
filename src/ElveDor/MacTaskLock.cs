using System.Collections.Generic;
using Model;
using Model.ElveDor;

namespace DAL.ElveDor
{
    /// <summary>
    /// 设备任务
    /// </summary>
    public static class MacTaskLock
    {
        /// <summary>
        /// 任务字典
        /// </summary>
        public static Dictionary<string, tb_iocar_dev> taskDev = new Dictionary<string, tb_iocar_dev>();
    }
}
