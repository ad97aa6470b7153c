/*
 * Holds one parking lot's ID, name, total spaces and free spaces.
 */
namespace Model.ElveDor.get_parkingLot
{
    /// <summary>Parking lot push.</summary>
    public class Data
    {
        public string parkingId { get; set; }
        public string parkingName { get; set; }
        public int totalParkingNumber { get; set; }
        public int freeSpaces { get; set; }
    }
}
