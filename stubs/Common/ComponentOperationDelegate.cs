// Stand-in for the maker's Common library: runs an operation on a worker thread and reports how it
// ended through events raised on that thread.
using System;
using System.Threading;

namespace Common
{
    public class OperationErrorEventArgs : EventArgs
    {
        public OperationErrorEventArgs(Exception err)
        {
            Err = err;
        }

        public Exception Err { get; }
    }

    public class ComponentOperationDelegate
    {
        private readonly Action<ComponentOperationDelegate> operation;
        private readonly ManualResetEvent done = new ManualResetEvent(false);

        public ComponentOperationDelegate(Action<ComponentOperationDelegate> operation)
        {
            this.operation = operation;
        }

        public event EventHandler Cancelling;
        public event EventHandler Completed;
        /// <summary>Raised last, however the operation ended.</summary>
        public event EventHandler Stopped;
        /// <summary>The operation threw.</summary>
        public event EventHandler<OperationErrorEventArgs> Failed;
        /// <summary>An event handler of this operation threw.</summary>
        public event EventHandler<OperationErrorEventArgs> InternalError;

        public bool IsCancelled { get; private set; }

        public void StartAsync()
        {
            new Thread(Run) { IsBackground = true, Name = "Component operation" }.Start();
        }

        private void Run()
        {
            try
            {
                try
                {
                    operation(this);
                }
                catch (Exception ex)
                {
                    Failed?.Invoke(this, new OperationErrorEventArgs(ex));
                    return;
                }
                Completed?.Invoke(this, EventArgs.Empty);
            }
            catch (Exception ex)
            {
                InternalError?.Invoke(this, new OperationErrorEventArgs(ex));
            }
            finally
            {
                done.Set();
                Stopped?.Invoke(this, EventArgs.Empty);
            }
        }

        public void Cancel()
        {
            IsCancelled = true;
            Cancelling?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>True when the operation ended within the time.</summary>
        public bool WaitForCompletion(int milliseconds)
        {
            return done.WaitOne(milliseconds);
        }
    }
}

namespace Common.Project
{
    public enum ProductionViewMode
    {
        JustGridAndForm,
        JustGrid,
        JustForm,
        GridView,
    }
}
