// Small working replacement of the frame application's utility library (PWUtil5): the
// Begin/End pattern that the add-in's calls use.
namespace PWUtil5
{
    using System;
    using System.ComponentModel;
    using System.Threading;

    public class AsyncResult<T> : IAsyncResult
    {
        private readonly AsyncCallback m_Callback;
        private readonly ManualResetEvent m_Done = new ManualResetEvent(false);
        private T m_Result;
        private Exception m_Exception;
        private bool m_Completed;
        private bool m_Synchronously;

        public AsyncResult(AsyncCallback callback, object state)
        {
            this.m_Callback = callback;
            this.AsyncState = state;
        }

        public object AsyncState { get; private set; }
        public WaitHandle AsyncWaitHandle { get { return this.m_Done; } }
        public bool CompletedSynchronously { get { return this.m_Synchronously; } }
        public bool IsCompleted { get { return this.m_Completed; } }

        public void SetAsCompleted(T result, bool completedSynchronously)
        {
            this.m_Result = result;
            this.Complete(completedSynchronously);
        }

        public void SetAsCompleted(Exception exception, bool completedSynchronously)
        {
            this.m_Exception = exception;
            this.Complete(completedSynchronously);
        }

        private void Complete(bool completedSynchronously)
        {
            this.m_Synchronously = completedSynchronously;
            this.m_Completed = true;
            this.m_Done.Set();
            if (this.m_Callback != null)
            {
                this.m_Callback(this);
            }
        }

        public T EndInvoke()
        {
            this.m_Done.WaitOne();
            if (this.m_Exception != null)
            {
                throw this.m_Exception;
            }
            return this.m_Result;
        }
    }

    public class ActionParameter
    {
        public ActionParameter(IAsyncResult asyncResult, string id)
        {
            this.AsyncResult = asyncResult;
        }

        public IAsyncResult AsyncResult { get; private set; }
    }

    public class ActionParameterResult1<T> : ActionParameter
    {
        public ActionParameterResult1(IAsyncResult asyncResult, string id, T result1) : base(asyncResult, id)
        {
            this.Result1 = result1;
        }

        public T Result1 { get; private set; }
    }

    public class ActionParameterResult2<T1, T2> : ActionParameterResult1<T1>
    {
        public ActionParameterResult2(IAsyncResult asyncResult, string id, T1 result1, T2 result2) : base(asyncResult, id, result1)
        {
        }
    }

    public static class AsyncResultFactory
    {
        public static IAsyncResult StartAction(ActionParameter parameter, WaitCallback action)
        {
            ThreadPool.QueueUserWorkItem(action, parameter);
            return parameter.AsyncResult;
        }

        // Already on the GUI thread the action runs at once, so a caller there may wait for it.
        public static IAsyncResult StartAction(ActionParameter parameter, WaitCallback action, ISynchronizeInvoke invoker)
        {
            if (invoker == null)
            {
                return StartAction(parameter, action);
            }
            if (invoker.InvokeRequired)
            {
                invoker.BeginInvoke(action, new object[] { parameter });
            }
            else
            {
                action(parameter);
            }
            return parameter.AsyncResult;
        }

        public static T EndAction<T>(IAsyncResult asyncResult)
        {
            return ((AsyncResult<T>) asyncResult).EndInvoke();
        }

        public static bool EndActionBool(IAsyncResult asyncResult)
        {
            return EndAction<bool>(asyncResult);
        }

        public static string EndActionString(IAsyncResult asyncResult)
        {
            return EndAction<string>(asyncResult);
        }
    }
}
