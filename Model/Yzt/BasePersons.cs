namespace Model.Yzt
{
    /// <summary>Person record sent to the Yzt terminal (pushPerson) and cached for loadPersonInfo.</summary>
    public class BasePersons
    {
        public string PersonID { get; set; }
        public int PersonType { get; set; }
        public string PersonName { get; set; }
        public string IDCardNo { get; set; }
        public string ICCardID { get; set; }
        public string Password { get; set; }
        public int Authority { get; set; }
        public string PersonPicture { get; set; }
    }
}
