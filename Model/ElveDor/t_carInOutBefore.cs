/*
 * Mirrors one entry/exit journal row: entry and exit IDs, lanes and times, the plate, three
 * callback URLs with their JSON payloads, and the fees, payment time and order numbers.
 */
using System;

namespace Model.ElveDor
{
    /// <summary>Entry/exit journal row (t_carInOutBefore).</summary>
    public class t_carInOutBefore
    {
        public int ID { get; set; }
        /// <summary>
        /// The long IDs are not nullable, so a row with no exit yet reads 0 here rather than null.
        /// </summary>
        public long inID { get; set; }
        public string inLaneId { get; set; }
        public DateTime? inTime { get; set; }
        public long outID { get; set; }
        public string outLaneId { get; set; }
        /// <summary>
        /// The nullable times stay null when the column is NULL.
        /// </summary>
        public DateTime? outTime { get; set; }
        public string parkingId { get; set; }
        public string plateNumber { get; set; }
        public string token { get; set; }
        public string queryFeeUrl { get; set; }
        public string paySuccessUrl { get; set; }
        public string gateControlUrl { get; set; }
        public string queryFeeJson { get; set; }
        public string paySuccessJson { get; set; }
        public string gateControlJson { get; set; }
        /// <summary>
        /// The fees are decimal, so money amounts keep exact cents with no binary rounding.
        /// </summary>
        public decimal totalFee { get; set; }
        public decimal payFee { get; set; }
        public DateTime? payTime { get; set; }
        public string order_id { get; set; }
        public string outer_order_id { get; set; }
        public DateTime? addtime1 { get; set; }
        public DateTime? addtime2 { get; set; }
    }
}
