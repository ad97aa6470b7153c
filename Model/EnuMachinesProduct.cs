namespace Model
{
    /// <summary>Terminal product families.</summary>
    public enum EnuMachinesProduct
    {
        Gz
    }
}
