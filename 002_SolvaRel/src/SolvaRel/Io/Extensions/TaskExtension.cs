/*
 * Bridges Tasks to coroutine-style enumerators and to waits that poll a condition.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.ExceptionServices;
using System.Threading.Tasks;

namespace SolvaRel.Io.Extensions
{
	public static class TaskExtension
	{

		/// <summary>
		/// Yields null on every step until the task finishes, then rethrows the task's
		/// AggregateException with its original stack. A cancelled task is not faulted and ends
		/// quietly.
		/// </summary>
		public static IEnumerator AsIEnumerator(this Task task)
		{
			while (!task.IsCompleted)
			{
				yield return null;
			}

			if (task.IsFaulted)
			{
				ExceptionDispatchInfo.Capture(task.Exception).Throw();
			}
		}


		/// <summary>
		/// Yields default(T) while waiting, so a consumer must take only the last yielded value as
		/// the result.
		/// </summary>
		public static IEnumerator<T> AsIEnumerator<T>(this Task<T> task)
		{
			while (!task.IsCompleted)
			{
				yield return default(T);
			}

			if (task.IsFaulted)
			{
				ExceptionDispatchInfo.Capture(task.Exception).Throw();
			}
			
			yield return task.Result;
		}
		
		/// <summary>
		/// Polls every 10 ms inside Task.Run, so the condition is evaluated on the thread pool
		/// rather than the calling thread.
		/// </summary>
		public static async Task WaitWhile(Func<bool> condition)
		{
			await Task.Run(async () =>
			{
				while (condition())
				{
					await Task.Delay(10);
				}
			});
		}
		
		
		public static async Task WaitUntil(Func<bool> condition)
		{
			await Task.Run(async () =>
			{
				while (!condition())
				{
					await Task.Delay(10);
				}
			});
		}


	}
}
