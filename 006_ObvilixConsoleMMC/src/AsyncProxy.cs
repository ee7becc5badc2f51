/*
 * Holds state for an asynchronous request. AsyncRequestData<T> keeps the caller's callback, state
 * object and eventual result. AsyncRequestResult<T> pairs that data with an underlying
 * IAsyncResult, reporting wait handle and completion from the underlying result.
 */
using System;

namespace Obvilix.Console.MMC
{
	public abstract class AsyncRequestData
	{
		public abstract IAsyncResult AsyncResult { get; set; }
	}

	public class AsyncRequestData<T> : AsyncRequestData 
	{
		public override IAsyncResult AsyncResult { get; set; }
		public T Result { get; set; }
		public object AsyncState { get; private set; }
		public AsyncCallback Callback { get; private set; }

		public AsyncRequestData(AsyncCallback callback, object state)
		{
			Callback = callback;
			AsyncState = state;
		}
	}

	public class AsyncRequestResult<T> : IAsyncResult
	{
		public AsyncRequestData<T> Data { get; private set; }
		public IAsyncResult AsyncResult { get; private set; }

		public AsyncRequestResult(IAsyncResult result, AsyncRequestData<T> data)
		{
			AsyncResult = result;
			Data = data;
		}

		/// <summary>
		/// Returns the caller's state from Data rather than the underlying result's state.
		/// </summary>
		public object AsyncState { get { return Data.AsyncState; } }
		public System.Threading.WaitHandle AsyncWaitHandle { get { return AsyncResult.AsyncWaitHandle; } }
		public bool CompletedSynchronously { get { return AsyncResult.CompletedSynchronously; } }
		public bool IsCompleted { get { return AsyncResult.IsCompleted; } }
	}
}
