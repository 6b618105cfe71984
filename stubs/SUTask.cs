// Stand-in for the outside utilities library's task helper: runs a task without awaiting it at the call site.
using System;
using System.Threading.Tasks;

namespace Siemens.SAF.Utilities
{
    public static class SUTask
    {
        /// <summary>
        /// Awaits the task and hands any exception it throws to the handler instead of losing it.
        /// </summary>
        public static async void FireAndForgetSafeAsync(Task task, Action<Exception> handler)
        {
            try
            {
                await task.ConfigureAwait(true);
            }
            catch (Exception ex)
            {
                handler?.Invoke(ex);
            }
        }
    }
}
