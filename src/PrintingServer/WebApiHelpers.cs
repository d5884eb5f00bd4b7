/*
 * Wraps a value in a task that is already complete, by setting the result on a
 * TaskCompletionSource before returning its task.
 */
using System.Threading.Tasks;


namespace CardProduction.PrintingServer
{
    public class WebApiHelpers
    {
        public static Task<T> When<T>(T t)
        {
            var taskCompletion = new TaskCompletionSource<T>();
            taskCompletion.SetResult(t);
            return taskCompletion.Task;
        }
    }
}
