/*
 * Declares an empty sealed class that has no fields or members.
 */
namespace PrinoVex.VHDXStorage.Core.GPT
{
    public sealed class WindowsOperatingSystem
    {
    }
}
