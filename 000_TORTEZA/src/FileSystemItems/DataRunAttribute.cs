using System;
using System.Threading;

namespace TORTEZA.FileSystemItems
{
    /// <summary>
    /// One extent of a file: ClusterLength bytes at the disk offset VCNOffset. Each instance takes the next Index.
    /// </summary>
    public class DataRunAttribute
    {
        private static Int64 _lastIndex = 0;

        /// <summary>
        /// Stored as a 64-bit integer, which is how the scan database hands it back.
        /// </summary>
        public enum Operation : long
        {
            None
        }

        public DataRunAttribute()
        {
            Index = Interlocked.Increment(ref _lastIndex);
        }

        public Int64 Index { get; set; }
        public Int64 LogicalVCNOffsetInCluster { get; set; }
        public Int64 VCNOffset { get; set; }
        public Int64 LogicalClusterLength { get; set; }
        public Int64 ClusterLength { get; set; }
        public Int64 PreviousIndex { get; set; }
        public Int64 NextIndex { get; set; }
        public Operation OffsetRealtiveToPreviousOperation { get; set; }
    }
}
