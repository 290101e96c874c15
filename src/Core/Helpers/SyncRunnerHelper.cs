using System;
using System.Threading;
using System.Threading.Tasks;

namespace Resto.Front.Api.FenviLix.Core.Helpers;

/// <summary>
/// Синхронной выполнение async кода.
/// </summary>
public static class SyncRunnerHelper
{
    /// <summary>
    /// Синхронное выполнение <see cref="Task{T}"/> содержащий результат.
    /// </summary>
    /// <typeparam name="T">Тип возвращаемого значения.</typeparam>
    /// <param name="action">Асинхронный метод</param>
    /// <returns>Результат выполнения.</returns>
    public static T RunSync<T>(Func<Task<T>> action)
    {
        // The caller's context is saved and restored in finally, so it survives even when the task
        // faults.
        var current = SynchronizationContext.Current;

        try
        {
            // With no context, continuations inside the task do not post back to a blocked UI
            // thread, which would deadlock GetResult.
            SynchronizationContext.SetSynchronizationContext(null);

            return action()
                .ConfigureAwait(false)
                .GetAwaiter().GetResult();
        }
        finally
        {
            SynchronizationContext.SetSynchronizationContext(current);
        }
    }

    /// <summary>
    /// Синхронное выполнение, метод возвращающий <see cref="Task"/>.
    /// </summary>
    /// <param name="action">Асинхронный метод.</param>
    public static void RunSync(Func<Task> action)
    {
        var current = SynchronizationContext.Current;

        try
        {
            SynchronizationContext.SetSynchronizationContext(null);

            // Same deadlock avoidance as the generic overload. ConfigureAwait here has no effect
            // on blocking; clearing the context is what matters.
            action().ConfigureAwait(false).GetAwaiter().GetResult();
        }
        finally
        {
            SynchronizationContext.SetSynchronizationContext(current);
        }
    }
}
