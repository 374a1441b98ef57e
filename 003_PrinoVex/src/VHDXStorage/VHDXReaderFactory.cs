/*
 * Builds the VHDX reader for the storage factory contract: CreateInstance constructs a VHDXReader
 * from the given parameters. Both catch blocks rethrow unchanged, so a
 * PossiblyCorruptFileException or any other constructor failure reaches the caller with its
 * original stack.
 */
using TORTEZA.FileSystemItems;
using TORTEZA.Storage;
using log4net;
using PrinoVex.IO;
using PrinoVex.VHDXEngine.Core;
using PrinoVex.VHDXStorage.Core;
using PrinoVex.VHDXStorage.Core.NTFSStructure;
using System;
using System.Runtime.CompilerServices;

namespace PrinoVex.VHDXStorage
{
    public class VHDXReaderFactory : IStorageFactory
    {
        /// <summary>
        /// Creates the unique instance of the VHDX reader
        /// </summary>
        /// <param name="p_objStorageParams"></param>
        /// <returns></returns>
        #region IStorageFactory Members

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override IStorageReader CreateInstance(StorageParams p_objStorageParams)
        {
            try
            {
                return new VHDXReader(p_objStorageParams);
            }
            catch (PossiblyCorruptFileException)
            {
                throw;
            }
            catch (Exception)
            {
                throw;
            }
        }
        #endregion
    }
}
