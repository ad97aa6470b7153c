namespace Model.ElveDor
{
    /// <summary>Camera pass-through record (tb_iocar_history) with the columns the cameras add.</summary>
    public class tb_iocar_history : Model.tb_iocar_history
    {
        public string car_color { get; set; }
        public string vehicle_type { get; set; }
        public int is_whitelist { get; set; }
        public string plate_color { get; set; }
    }
}
