namespace Common
{
    /// <summary>
    /// A value with its key, e.g. an array entry with its index.
    /// </summary>
    public struct KeyValueStruct<TKey, TValue>
    {
        public readonly TKey Index;
        public readonly TValue Model;

        public KeyValueStruct(TKey index, TValue model)
        {
            Index = index;
            Model = model;
        }
    }
}
