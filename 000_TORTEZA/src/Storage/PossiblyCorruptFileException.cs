using System;

namespace TORTEZA.Storage
{
    /// <summary>
    /// The image is not of the format its reader expects, or holds no partition table.
    /// </summary>
    public class PossiblyCorruptFileException : Exception
    {
        public PossiblyCorruptFileException(String message, Int32 errorCode) : base(message)
        {
            ErrorCode = errorCode;
        }

        public Int32 ErrorCode { get; }
    }
}
