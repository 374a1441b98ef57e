using System;
using System.Collections.Generic;
using TORTEZA.FileSystemItems;
using TORTEZA.Storage;

namespace PrinoVex.IO
{
    /// <summary>
    /// Hands out the content of the file being read, piece by piece, from its data runs.
    /// </summary>
    public class SysFileIOMonitor
    {
        /// <summary>
        /// Largest piece returned by one call.
        /// </summary>
        public const int MaxPieceSize = 1024 * 1024;

        private static SysFileIOMonitor _instance;

        public SysFile CurrentSysFile { get; set; }

        /// <summary>
        /// The storage reader that turns disk offsets into image offsets.
        /// </summary>
        public IStorageReader StorageReaderInstance { get; set; }

        public static SysFileIOMonitor Instance()
        {
            if (_instance == null)
                _instance = new SysFileIOMonitor();
            return _instance;
        }

        public void Reset()
        {
            CurrentSysFile = null;
        }

        /// <summary>
        /// Gives the next piece of the file's content; numberOfClustersRead counts the bytes already given.
        /// After the last piece it gives false, and the count starts again from the beginning.
        /// </summary>
        public bool GetDataBufferFromNonResidentData(SysReader sysReader, SysFile sysFile, out byte[] dataBuffer, ref long numberOfClustersRead)
        {
            dataBuffer = null;
            List<DataRunAttribute> dataRuns = sysFile.VMReaderStream as List<DataRunAttribute>;
            List<byte> piece = new List<byte>();
            long runStart = 0;

            if (dataRuns != null)
            {
                foreach (DataRunAttribute dataRun in dataRuns)
                {
                    long position = numberOfClustersRead + piece.Count;
                    if (piece.Count == MaxPieceSize)
                        break;
                    if (position < runStart + dataRun.ClusterLength)
                    {
                        int size = (int)Math.Min(runStart + dataRun.ClusterLength - position, MaxPieceSize - piece.Count);
                        byte[] runBuffer;
                        if (!StorageReaderInstance.GetDataBufferFromDiskOffset(dataRun.VCNOffset + position - runStart, out runBuffer, size) || runBuffer == null)
                            break;
                        piece.AddRange(runBuffer);
                    }
                    runStart += dataRun.ClusterLength;
                }
            }

            if (piece.Count == 0)
            {
                numberOfClustersRead = 0;
                return false;
            }

            numberOfClustersRead += piece.Count;
            dataBuffer = piece.ToArray();
            return true;
        }
    }
}
