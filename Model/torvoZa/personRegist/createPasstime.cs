/*
 * Task that sets a person's pass time. It nests personId and passtime strings inside passtimeInfo.
 */
namespace Model.torvoZa.personRegist
{
    /// <summary>person/createPasstime task.</summary>
    public class createPasstime : taskInfoBase
    {
        public passtimeInfo passtime { get; set; }
    }

    public class passtimeInfo
    {
        public string personId { get; set; }
        public string passtime { get; set; }
    }
}
