using System.Collections.Generic;
using System.Linq;

namespace GameUtil
{
    public static class DictionaryExtensions
    {
        /// <summary>
        /// Copies the outer and the inner dictionaries, so changing the copy leaves the source as it is.
        /// </summary>
        public static Dictionary<TKey, Dictionary<TInnerKey, TValue>> DeepCopy<TKey, TInnerKey, TValue>(this Dictionary<TKey, Dictionary<TInnerKey, TValue>> source)
        {
            return source.ToDictionary(x => x.Key, x => new Dictionary<TInnerKey, TValue>(x.Value));
        }
    }
}
