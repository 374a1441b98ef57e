namespace TORTEZA.Storage
{
    /// <summary>
    /// Makes the storage reader of one image format.
    /// </summary>
    public abstract class IStorageFactory
    {
        public abstract IStorageReader CreateInstance(StorageParams p_objStorageParams);
    }
}
