/*
 * Holds one lane's ID, name, parking lot and direction.
 */
namespace Model.ElveDor.get_lane
{
    /// <summary>Lane push.</summary>
    public class Data
    {
        public string laneId { get; set; }
        public string laneName { get; set; }
        public string parkingId { get; set; }
        public int direction { get; set; }
    }
}
