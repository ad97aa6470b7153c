/*
 * Base of every terminal task: a taskNo, an interfaceName (a TaskEnum value) and a result flag.
 * The parameterless constructor lets subclasses without their own constructor, such as face and
 * personObj, be created with new.
 */
namespace Model.torvoZa
{
    /// <summary>Common part of every task the terminal pulls.</summary>
    public class taskInfoBase
    {
        public taskInfoBase() { }
        public taskInfoBase(string taskNo, string interfaceName, bool result)
        {
            this.taskNo = taskNo;
            this.interfaceName = interfaceName;
            this.result = result;
        }
        public string taskNo { get; set; }
        public string interfaceName { get; set; }
        public bool result { get; set; }
    }
}
