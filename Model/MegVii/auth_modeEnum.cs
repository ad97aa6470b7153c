namespace Model.MegVii
{
    /// <summary>Person auth_mode on the MegVii terminal.</summary>
    public enum auth_modeEnum
    {
        人脸 = 1,
        人脸_AND_卡号 = 2,
        人脸_OR_卡号 = 3,
        IC卡号 = 6
    }
}
