/*
 * Gives mod loading a result that a coroutine can yield on. The operation keeps waiting until
 * MarkAsCompleted is called, and after that IsDone, IsSuccessful, Result and Status describe the
 * outcome. The base and typed classes share one untyped result field, and each Result property
 * casts it to its own view. The Error factories return operations that are already completed as
 * failed, with the error folded into Status.
 */
using System.Collections;
using UnityEngine;

namespace UMod
{
    /// <summary>
    /// Runs a coroutine on behalf of an asynchronous mod operation.
    /// </summary>
    public interface IModAsyncHandler
    {
        Coroutine RunAsync(IEnumerator routine);
    }

    /// <summary>
    /// An operation that completes over several frames. A coroutine can yield it to wait until it is done.
    /// </summary>
    public class ModAsyncOperation : CustomYieldInstruction
    {
        /// <summary>
        /// Shared by both Result views, since the typed subclass also stores values that are not
        /// Unity objects, such as arrays.
        /// </summary>
        protected object result = null;
        private bool isDone = false;
        private bool isSuccessful = false;

        public UnityEngine.Object Result
        {
            // Null when the stored value is not a Unity object, for example an array result read
            // through the base type.
            get { return result as UnityEngine.Object; }
            set { result = value; }
        }

        public float Progress { get; set; }

        public string Status { get; set; } = string.Empty;

        public bool IsDone { get { return isDone; } }

        public bool IsSuccessful { get { return isSuccessful; } }

        /// <summary>
        /// A coroutine that yields this operation resumes once MarkAsCompleted has run.
        /// </summary>
        public override bool keepWaiting { get { return !isDone; } }

        /// <summary>
        /// Calling it again overwrites the outcome, and Progress and Status are left as they were.
        /// </summary>
        public void MarkAsCompleted(bool success = true)
        {
            isSuccessful = success;
            isDone = true;
        }

        public static ModAsyncOperation Error(string status)
        {
            return Error(status, ModLoadError.UnknownError);
        }

        public static ModAsyncOperation Error(string status, ModLoadError error)
        {
            ModAsyncOperation async = new ModAsyncOperation();
            async.Fail(status, error);
            return async;
        }

        protected void Fail(string status, ModLoadError error)
        {
            // For example, status "Load failed" with UnknownError gives "Load failed
            // (UnknownError)".
            Status = string.Format("{0} ({1})", status, error);
            MarkAsCompleted(false);
        }
    }

    /// <summary>
    /// An asynchronous mod operation with a typed result.
    /// </summary>
    public class ModAsyncOperation<T> : ModAsyncOperation
    {
        public new T Result
        {
            // default(T) when nothing of type T has been stored.
            get { return result is T value ? value : default(T); }
            set { result = value; }
        }

        public static new ModAsyncOperation<T> Error(string status)
        {
            return Error(status, ModLoadError.UnknownError);
        }

        public static new ModAsyncOperation<T> Error(string status, ModLoadError error)
        {
            ModAsyncOperation<T> async = new ModAsyncOperation<T>();
            async.Fail(status, error);
            return async;
        }
    }
}
