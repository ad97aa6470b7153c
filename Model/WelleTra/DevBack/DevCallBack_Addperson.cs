using System.Collections.Generic;

namespace Model.WelleTra.DevBack
{
    /// <summary>Terminal reply to addperson/delperson with a result per person.</summary>
    public class DevCallBack_Addperson : DevCallBack
    {
        public List<Whitelist> whitelist { get; set; }
    }
}
