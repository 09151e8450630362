/*
 * Intercepts proxied calls and caches their results in DbCache, keyed by target type name, method
 * name and arguments, depending on attributes on the method. InvalidateCacheEntryAttribute makes
 * it delete entries for its type before anything else. CacheableAttribute enables a lookup, and a
 * hit returns the deserialized value without calling the target. On a miss the target runs and its
 * result is saved with the attribute's expiration; for Task<T> results the save happens after the
 * task completes.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Castle.DynamicProxy;
using Newtonsoft.Json;

namespace Infrastructure.Core.Database.Cache
{    
    public class DbCacheInterceptor : IInterceptor
    {
        public void Intercept(IInvocation invocation)
        {
            if (HasInvalidateCacheEntryAttribute(invocation))
            {
                InvalidateCacheEntry(invocation);
            }

            bool isCacheable = HasCacheableAttribute(invocation);
            if (isCacheable)
            {
                var cachedEntry = GetCacheFor(invocation);
                if (cachedEntry != CachedEntry.NullEntry) // even though Value could be null here that can still be a cached answer
                {
                    invocation.ReturnValue = cachedEntry.Value;
                    return;
                }
            }

            // Reached on a miss or for methods without CacheableAttribute, so the real target runs
            // here.
            invocation.Proceed();
            
            if (IsAsyncMethod(invocation))
            {
                // Casting to dynamic picks ExecuteTask<T> for Task<T> and the plain overload for
                // Task at run time. The returned task is not awaited, so the save happens when the
                // target's task completes.
                ExecuteTask((dynamic)invocation.ReturnValue, invocation, isCacheable);
            }
            else if (isCacheable)
            {
                CacheResults(invocation);
            }
        }

        private async static Task ExecuteTask<T>(Task<T> task, IInvocation invocation, bool isCacheable)
        {
            // ConfigureAwait(false) lets the continuation that saves the result run without the
            // caller's synchronization context.
            T response = await task.ConfigureAwait(false);
            if (isCacheable)
            {
                var expiration = GetCacheExpiration(invocation);
                DbCache.SaveValueFor(invocation.TargetType.Name, invocation.Method.Name, invocation.Arguments, response, expiration);
            }
        }

        /// <summary>
        /// Picked for a plain Task, which has no result to store.
        /// </summary>
        private static Task ExecuteTask(Task task, IInvocation invocation, bool isCacheable)
        {
            return task;
        }

        private static CachedEntry GetCacheFor(IInvocation invocation)
        {
            var redisValue = DbCache.GetValueFor(invocation.TargetType.Name, invocation.Method.Name, invocation.Arguments);
            // An absent entry becomes NullEntry, the only value Intercept treats as a miss.
            if (redisValue.IsNull)
            {
                return CachedEntry.NullEntry;
            }

            if (IsAsyncMethod(invocation))
            {
                // Stored JSON holds the task's result, so for Task<int> it is read as int and
                // rewrapped in a completed Task<int>.
                Type innerReturnType = invocation.Method.ReturnType.GetGenericArguments()[0];
                var result = JsonConvert.DeserializeObject(redisValue, innerReturnType);

                var wrappedResult = WrapInTask(result, innerReturnType);
                return new CachedEntry(wrappedResult);
            }
                
            return new CachedEntry(JsonConvert.DeserializeObject(redisValue, invocation.Method.ReturnType));
        }

        private static object WrapInTask(object content, Type methodReturnType)
        {
            // FromResult is generic, so reflection closes it over the inner type before invoking
            // it statically.
            MethodInfo method = typeof(Task).GetMethod("FromResult");
            MethodInfo generic = method.MakeGenericMethod(methodReturnType);

            return generic.Invoke(null, new[] { content });
        }

        private static void CacheResults(IInvocation invocation)
        {
            var methodResult = invocation.ReturnValue;
            var expiration = GetCacheExpiration(invocation);
            DbCache.SaveValueFor(invocation.TargetType.Name, invocation.Method.Name, invocation.Arguments, methodResult, expiration);
        }

        private static bool IsAsyncMethod(IInvocation invocation)
        {
            // Matches Task itself and types whose direct base is Task, such as Task<T>.
            return invocation.Method.ReturnType == typeof(Task) ||
                   (invocation.Method.ReturnType.BaseType == typeof(Task));
        }

        private static void InvalidateCacheEntry(IInvocation invocation)
        {                        
            // Only called after HasInvalidateCacheEntryAttribute found the attribute, so First()
            // has an element.
            var attribute = (InvalidateCacheEntryAttribute)invocation.Method.GetCustomAttributes(typeof(InvalidateCacheEntryAttribute), false).First();
            var typeToInvalidate = attribute.TypeToInvalidate;
            DbCache.DeleteEntriesFor(typeToInvalidate);
        }

        private static bool HasCacheableAttribute(IInvocation invocation)
        {
            return invocation.Method.GetCustomAttributes(typeof(CacheableAttribute), false).Any();
        }

        private static int GetCacheExpiration(IInvocation invocation)
        {            
            // Only reached for methods that carry CacheableAttribute, so First() has an element.
            var attribute = (CacheableAttribute)invocation.Method.GetCustomAttributes(typeof(CacheableAttribute), false).First();
            return attribute.ExpirationInSeconds;
        }

        private static bool HasInvalidateCacheEntryAttribute(IInvocation invocation)
        {            
            return invocation.Method.GetCustomAttributes(typeof(InvalidateCacheEntryAttribute), false).Any();
        }        
    }
}
