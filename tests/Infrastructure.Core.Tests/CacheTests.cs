/*
 * Checks that results of methods marked Cacheable on the object from DbCache.CreateCacheFor are
 * returned again until their lifetime passes or an InvalidateCacheEntry method runs.
 * PartsRepository stamps each real call with a rising count, so a repeated count in a result shows
 * the body was skipped and a new count shows it ran.
 */
using System.Threading;
using System.Threading.Tasks;
using Infrastructure.Core.Database.Cache;
using Xunit;

namespace Infrastructure.Core.Tests
{
    public class CacheTests
    {
        public class PartsRepository
        {
            /// <summary>
            /// Counts real executions; "1#1" followed by "1#1" means the second call never reached
            /// the body.
            /// </summary>
            public int Calls;

            public PartsRepository(int start)
            {
                Calls = start;
            }

            [Cacheable(60)]
            public virtual string Find(int id)
            {
                return id + "#" + ++Calls;
            }

            /// <summary>
            /// A one-second lifetime, which the test outlasts with a 1.5 second sleep to see the
            /// body run again.
            /// </summary>
            [Cacheable(1)]
            public virtual string FindBriefly(int id)
            {
                return id + "#" + ++Calls;
            }

            [Cacheable(60)]
            public virtual async Task<string> FindAsync(int id)
            {
                await Task.Yield();
                return id + "#" + ++Calls;
            }

            [Cacheable(60)]
            public virtual string FindNamed(string name)
            {
                return name + "#" + ++Calls;
            }

            /// <summary>
            /// Both save bodies are empty; the test relies only on the attribute to drop
            /// PartsRepository's cached entries.
            /// </summary>
            [InvalidateCacheEntry(typeof(PartsRepository))]
            public virtual void Save()
            {
            }

            [InvalidateCacheEntry(typeof(PartsRepository))]
            public virtual async Task SaveAsync()
            {
                await Task.Yield();
            }
        }

        [Fact]
        public async Task CacheableResultsAreServedFromRedisUntilExpiredOrInvalidated()
        {
            Assert.True(DbCache.IsActive);
            // The argument 0 starts Calls at zero, so the first real call yields count 1.
            var repository = DbCache.CreateCacheFor<PartsRepository>(0);
            // Saving first drops entries left by earlier runs; otherwise Find(1) could return an
            // older string and the counts would not start at 1.
            repository.Save();

            Assert.Equal("1#1", repository.Find(1));
            Assert.Equal("1#1", repository.Find(1));
            Assert.Equal("2#2", repository.Find(2));
            // The stored value is looked up by class name, method name and arguments, and its
            // ToString is the string in quotes.
            Assert.Equal("\"1#1\"", DbCache.GetValueFor("PartsRepository", "Find", new object[] { 1 }).ToString());
            Assert.Null(DbCache.GetValueFor<string>("PartsRepository", "Find", new object[] { 99 }));

            Assert.Equal("3#3", await repository.FindAsync(3));
            Thread.Sleep(300);
            Assert.Equal("3#3", await repository.FindAsync(3));

            Assert.Equal("4#4", repository.FindBriefly(4));
            Assert.Equal("4#4", repository.FindBriefly(4));
            Thread.Sleep(1500);
            // Past the one second lifetime the body runs again and Calls goes from 4 to 5.
            Assert.Equal("4#5", repository.FindBriefly(4));

            await repository.SaveAsync();
            // SaveAsync dropped the Find(1) entry, so the body runs and gives count 6 instead of
            // returning "1#1".
            Assert.Equal("1#6", repository.Find(1));
            // A null argument is cached too: "" + "#" + 7 gives "#7", and the repeat returns it
            // without reaching count 8.
            Assert.Equal("#7", repository.FindNamed(null));
            Assert.Equal("#7", repository.FindNamed(null));
        }
    }
}
