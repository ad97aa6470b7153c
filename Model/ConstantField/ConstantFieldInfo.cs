namespace Model.ConstantField
{
    /// <summary>Holder of the Model.ConstantField namespace (imported by the DAL, no member used).</summary>
    public static class ConstantFieldInfo
    {
    }
}
