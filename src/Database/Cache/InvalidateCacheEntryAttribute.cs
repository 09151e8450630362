/*
 * Marks a method whose call makes DbCacheInterceptor pass the given type to
 * DbCache.DeleteEntriesFor before the method runs.
 */
using System;

namespace Infrastructure.Core.Database.Cache
{    
    public class InvalidateCacheEntryAttribute: Attribute
    {
        public Type TypeToInvalidate { get; private set; }

        public InvalidateCacheEntryAttribute(Type typeToInvalidate)
        {
            TypeToInvalidate = typeToInvalidate;
        }
    }
}
