using DBUtility;//Please add references
namespace DAL
{
    /// <summary>
    /// Declares no members, so the DBUtility using has no effect here.
    /// </summary>
    public class EmpInfo
    {
    }
}
