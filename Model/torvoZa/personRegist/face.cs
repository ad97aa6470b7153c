/*
 * Face registration task holding person and face ids, the image as both a url and a base64 string,
 * and isEasyWay.
 */
namespace Model.torvoZa.personRegist
{
    /// <summary>face/create task.</summary>
    public class face : taskInfoBase
    {
        public string personId { get; set; }
        public string faceId { get; set; }
        public string url { get; set; }
        public string base64 { get; set; }
        public bool isEasyWay { get; set; }
    }
}
