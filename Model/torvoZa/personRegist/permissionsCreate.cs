namespace Model.torvoZa.personRegist
{
    /// <summary>person/permissionsCreate task (validity end time).</summary>
    public class permissionsCreate : taskInfoBase
    {
        public string personId { get; set; }
        public string time { get; set; }
    }
}
