/*
 * Names the terminal command numbers.
 */
namespace Model
{
    /// <summary>Terminal command numbers (MachineOperComm.CommandNum).</summary>
    public enum CommandNum
    {
        /// <summary>
        /// The values are explicit and not contiguous, so (int)CommandNum.AEmp is 105.
        /// </summary>
        SYSTIME = 100,
        QTXJL = 101,
        DATDjl = 102,
        AEmp = 105,
        DEMP = 106,
        BDelPerson = 107,
        CSJ = 111,
        Startdev = 114,
        upd = 117,
        SDEV = 119,
        SUSER = 133,
        HQJLBC = 203
    }
}
