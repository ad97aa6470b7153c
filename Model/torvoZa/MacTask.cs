using System;
namespace Model.torvoZa
{
    /// <summary>Re-send throttle entry for one sn_comid (created now).</summary>
    public class MacTask
    {
        public MacTask(int num)
        {
            this.num = num;
            createTime = DateTime.Now;
        }
        public int num { get; set; }
        public DateTime createTime { get; set; }
    }
}
