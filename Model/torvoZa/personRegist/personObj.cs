/*
 * Person creation task that nests a personInfo. The personInfo holds ids, name, card and ID
 * numbers, a phone, a tag, and six int permission fields: face, ID card, face-and-card, ID,
 * password and finger.
 */
namespace Model.torvoZa.personRegist
{
    /// <summary>person/create task.</summary>
    public class personObj : taskInfoBase
    {
        public personInfo person { get; set; }
    }

    public class personInfo
    {
        public string id { get; set; }
        public string name { get; set; }
        /// <summary>
        /// idcardNum and iDNumber are separate fields. PersonInfos carries the same pair.
        /// </summary>
        public string idcardNum { get; set; }
        public string iDNumber { get; set; }
        public string phone { get; set; }
        /// <summary>
        /// The permission fields are ints, not bools, so any int value is accepted.
        /// </summary>
        public int facePermission { get; set; }
        public int idCardPermission { get; set; }
        public int faceAndCardPermission { get; set; }
        public int iDPermission { get; set; }
        public int passwordPermission { get; set; }
        public int fingerPermission { get; set; }
        public string tag { get; set; }
    }
}
