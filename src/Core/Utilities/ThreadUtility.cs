/*
 * Runs delegates on thread-pool tasks through Task.Factory.StartNew and returns at once. The
 * created Task is never returned, so callers cannot wait on it or see its exceptions. When a
 * callback is given, it runs on the same background task after the action, not on the calling
 * thread.
 */
using System;
using System.Threading.Tasks;

namespace BELRIRA.Core.Utilities
{
	/// <summary>
	/// Helpers that run actions on a background task.
	/// </summary>
	internal static class ThreadUtility
	{
		/// <summary>
		/// The action is performed off the main thread. When complete, the 
		/// provided callback action is called on the same background task. You have 
		/// the opportunity to check the result of your task.
		/// </summary>
		/// <param name="action">A predicate function type, returns true/false
		/// depending on the result.</param>
		/// <param name="callback">The action to perform when the action is done. You
		/// will have opportunity to check the result of our action.</param>
		internal static void DoThreadedAction(Func<bool> action, Action<bool> callback)
		{
			Task.Factory.StartNew(() =>
			{
				// If the action throws, the callback is never called and the exception stays
				// inside the discarded task.
				bool result = action();

				callback(result);
			});
		}

		/// <summary>
		/// The action is performed off the main thread. When complete, the 
		/// provided callback action is called on the same background task. Use this
		/// over the DoThreadedAction method when your action does not return
		/// a boolean result. Use the method with a boolean for when it does.
		/// </summary>
		/// <param name="action">The action to perform on a background thread.</param>
		/// <param name="callback">The action to perform when the action is done.</param>
		internal static void DoThreadedAction(Action action, Action callback)
		{
			// The callback runs only after the action returns normally, so it can rely on the
			// action's side effects.
			Task.Factory.StartNew(() =>
			{
				action();

				callback();
			});
		}

		/// <summary>
		/// The action is performed off the main thread. You have no feedback
		/// of the task. Use this method for things like writing the cache
		/// to disk where you don't need to call anything when complete.
		/// </summary>
		internal static void DoThreadedAction(Action action)
		{
			// Nothing runs after the action, so its completion and its failures both go
			// unreported.
			Task.Factory.StartNew(() =>
			{
				action();
			});
		}
	}
}
