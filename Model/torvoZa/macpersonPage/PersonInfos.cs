namespace Model.torvoZa.macpersonPage
{
    /// <summary>One person of a person/findByPage reply.</summary>
    public class PersonInfos
    {
        public string id { get; set; }
        public string idcardNum { get; set; }
        public string iDNumber { get; set; }
    }
}
