/*
 * Holds a parking lot, a token, a plate and a remark for adding or removing a whitelisted plate.
 */
namespace Model.ElveDor
{
    /// <summary>Mitenix whitelist add/delete request.</summary>
    public class whiteCar
    {
        public string parkingId { get; set; }
        public string token { get; set; }
        public string plateNumber { get; set; }
        public string remark { get; set; }
    }
}
