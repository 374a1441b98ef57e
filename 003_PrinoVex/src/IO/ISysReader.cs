using System;
using System.Linq;

namespace PrinoVex.IO
{
    /// <summary>
    /// Interface providing the conract that each of the VHD readers have to forfill
    /// </summary>
    public interface ISysReader : IDisposable
    {
        /// <summary>
        /// Opens the file
        /// </summary>
        /// <returns></returns>
        bool Open();

        /// <summary>
        /// Reads from the file
        /// </summary>
        /// <param name="dataBuffer">Buffer which will be filled with the data read from the file system</param>
        /// <param name="offset">Offset representing the logical address at which the read request is made</param>
        /// <param name="size">The size that has to be read</param>
        /// <returns></returns>
        bool Read(out byte[] dataBuffer, Int64 offset, int size);

        /// <summary>
        /// Closes the file stream
        /// </summary>
        /// <returns></returns>
        bool Close();

        string GetFileName();

        /// <summary>
        /// The value is a 64-bit byte count, so images larger than 2 GB are supported.
        /// </summary>
        Int64 GetLength();
    }
}
