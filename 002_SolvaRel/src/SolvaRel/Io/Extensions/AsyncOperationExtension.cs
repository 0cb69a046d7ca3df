/*
 * Makes a Unity AsyncOperation awaitable: the awaiter completes when the completed event fires,
 * and the handler unsubscribes itself so it runs only once.
 */
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using UnityEngine;

namespace SolvaRel.Io.Extensions
{
	public static class AsyncOperationExtension
	{
		public static TaskAwaiter GetAwaiter(this AsyncOperation asyncOp)
		{
			var tcs = new TaskCompletionSource<object>();
			asyncOp.completed += OnComplete;
			return ((Task)tcs.Task).GetAwaiter();

			void OnComplete(AsyncOperation operation)
			{
				asyncOp.completed -= OnComplete;
				tcs.SetResult(null);
			}
		}
	}
}
