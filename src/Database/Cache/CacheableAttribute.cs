/*
 * Marks a method whose result DbCacheInterceptor caches, and carries the entry lifetime in
 * seconds, 60 by default.
 */
using System;

namespace Infrastructure.Core.Database.Cache
{    
    public class CacheableAttribute: Attribute
    {
        public int ExpirationInSeconds { get; private set; }

        public CacheableAttribute(int expirationInSeconds = 60)
        {            
            ExpirationInSeconds = expirationInSeconds;
        }
    }
}
