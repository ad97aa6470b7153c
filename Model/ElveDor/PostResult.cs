namespace Model.ElveDor
{
    /// <summary>Mitenix cloud reply (code 0 = ok).</summary>
    public class PostResult
    {
        public int code { get; set; }
        public string msg { get; set; }
    }
}
