/*
 * Holds what is known about one partition's MFT: the partition it belongs to, the offset where the
 * MFT starts and its total size. Each property reads and writes its private field directly with no
 * checks, so callers must set all three and keep them consistent. The accessors are marked not to
 * be inlined, and the backing fields are hidden from the debugger, which lists only the
 * properties.
 */
using TORTEZA.FileSystemItems;
using PrinoVex.IO;
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace PrinoVex.VHDXStorage.Core.NTFSStructure
{
    public class NTFSMetaData
    {
        /// <summary>
        /// Partition to which the MFT belongs
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        PartitionInfo _partitionInfoInstance;

        /// <summary>
        /// Offset at which the MFT begins
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        Int64 _startMFTOffset;

        /// <summary>
        /// Total size of MFT
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        Int64 _sizeOfMFT;

        public PartitionInfo PartitionInfoInstance
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _partitionInfoInstance; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { _partitionInfoInstance = value; }
        }

        public Int64 StartMFTOffset
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _startMFTOffset; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { _startMFTOffset = value; }
        }

        public Int64 SizeOfMFT
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _sizeOfMFT; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { _sizeOfMFT = value; }
        }
    }
}
