/*
 * Wraps a cached value so that a stored null differs from a miss, which is signalled by the shared
 * NullEntry instance.
 */
namespace Infrastructure.Core.Database.Cache
{    
    public class CachedEntry
    {
        public object Value { get; private set; }

        public static readonly CachedEntry NullEntry = new CachedEntry(null);

        public CachedEntry(object value)
        {
            Value = value;
        }
    }
}
