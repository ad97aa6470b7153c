/*
 * Defines the request bodies for adding and deleting a named group of fixed cars at a parking lot.
 * An add request carries lane and charge IDs, a validity period and a list of cars. A delete
 * request names only the lot, the token and the group.
 */
using System.Collections.Generic;

namespace Model.ElveDor.fixedCar
{
    /// <summary>Mitenix fixed-car group add request.</summary>
    public class Root_Add
    {
        public string parkingId { get; set; }
        public string token { get; set; }
        public string laneIds { get; set; }
        public string chargeTypeId { get; set; }
        public string remark { get; set; }
        public string groupName { get; set; }
        /// <summary>
        /// The start and end times are plain strings, so their format is whatever the caller
        /// writes.
        /// </summary>
        public string startTime { get; set; }
        public string endTime { get; set; }
        /// <summary>
        /// A null list serializes as JSON null, not as an empty array.
        /// </summary>
        public List<CarsItem> cars { get; set; }
    }

    /// <summary>
    /// One car in the group, with its plate, owner details and car type.
    /// </summary>
    public class CarsItem
    {
        public string plateNumber { get; set; }
        public string ownerPhone { get; set; }
        public string ownerName { get; set; }
        public string ownerAddress { get; set; }
        public string carType { get; set; }
    }

    /// <summary>Mitenix fixed-car group delete request.</summary>
    public class Root_Delete
    {
        /// <summary>
        /// Deletion identifies the group by name only, so it must match the groupName used when
        /// adding.
        /// </summary>
        public string parkingId { get; set; }
        public string token { get; set; }
        public string groupName { get; set; }
    }
}
