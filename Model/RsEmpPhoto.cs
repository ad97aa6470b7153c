/*
 * Holds an employee's photos, each as raw bytes and as a URL string, plus a QR code string, keyed
 * by EmpID.
 */
namespace Model
{
    /// <summary>RsEmpPhoto: an employee's registration photo.</summary>
    public class RsEmpPhoto
    {
        public int EmpID { get; set; }
        public byte[] ByteData { get; set; }
        public string ImageUrl { get; set; }
        public byte[] ByteZJ { get; set; }
        public string ImageZJUrl { get; set; }
        public string QRCode { get; set; }
    }
}
