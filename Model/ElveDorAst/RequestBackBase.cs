namespace Model.ElveDorAst
{
    /// <summary>AI parking platform reply (state 1 = ok, 0 = fail).</summary>
    public class RequestBackBase
    {
        public int state { get; set; }
        public string errmsg { get; set; }
    }
}
