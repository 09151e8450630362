/*
 * Contract that runs an action or a value-returning function inside an implementation-defined
 * scope.
 */
using System;

namespace Infrastructure.Core.Database
{
    public interface TransactionScope
    {
        void Execute(Action action);
        T Execute<T>(Func<T> action);
    }
}
