/*
 * Gives the shared spelling for task interface names. taskInfoBase.interfaceName is a plain
 * string, so a mistyped name elsewhere would not be caught by the compiler.
 */
namespace Model.torvoZa
{
    /// <summary>Terminal interface names used as a task's interfaceName.</summary>
    public static class TaskEnum
    {
        public const string personcreate = "person/create";
        public const string createPasstime = "person/createPasstime";
        public const string permissionsCreate = "person/permissionsCreate";
        public const string facecreate = "face/create";
        /// <summary>
        /// setTime, restartDevice and newFindRecords have no path prefix, unlike the other names.
        /// </summary>
        public const string setTime = "setTime";
        public const string restartDevice = "restartDevice";
        public const string devicereset = "device/reset";
        public const string persondelete = "person/delete";
        public const string opendoor = "device/openDoorControl";
        public const string information = "device/information";
        public const string personfindByPage = "person/findByPage";
        public const string newFindRecords = "newFindRecords";
    }
}
