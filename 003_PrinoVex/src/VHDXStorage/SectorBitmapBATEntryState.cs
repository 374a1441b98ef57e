namespace PrinoVex.VHDXStorage
{
    /// <summary>
    /// Enumeration holding the state of sector bitmap block
    /// </summary>
    public enum SectorBitmapBATEntryState
    {
        SB_BLOCK_NOT_PRESENT = 0,
        SB_BLOCK_PRESENT = 6,
    }
}
