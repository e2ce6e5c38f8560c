// Stand-in for the WinRT async types of Windows.Foundation (IAsyncAction, IAsyncOperation<T>).
// Each one is a Task underneath: AsTask() hands it out and GetAwaiter() lets callers await it.
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace Windows.Foundation
{
    public interface IAsyncAction
    {
        Task AsTask();

        TaskAwaiter GetAwaiter();
    }

    public interface IAsyncOperation<TResult>
    {
        Task<TResult> AsTask();

        TaskAwaiter<TResult> GetAwaiter();
    }

    internal sealed class TaskAsyncAction : IAsyncAction
    {
        private readonly Task task;

        public TaskAsyncAction(Task task)
        {
            this.task = task;
        }

        public Task AsTask()
        {
            return task;
        }

        public TaskAwaiter GetAwaiter()
        {
            return task.GetAwaiter();
        }
    }

    internal sealed class TaskAsyncOperation<TResult> : IAsyncOperation<TResult>
    {
        private readonly Task<TResult> task;

        public TaskAsyncOperation(Task<TResult> task)
        {
            this.task = task;
        }

        public Task<TResult> AsTask()
        {
            return task;
        }

        public TaskAwaiter<TResult> GetAwaiter()
        {
            return task.GetAwaiter();
        }
    }
}
