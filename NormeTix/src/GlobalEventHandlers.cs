/*
 * Wraps a pair of subscribe and unsubscribe delegates behind IHandler, so different subscriptions
 * can be added and removed in the same way. The three classes differ only in what they pass:
 * nothing, a stored handler, or the stored handler plus whatever subscribing returned.
 */
using System;

namespace NormeTix
{
	public interface IHandler
	{
		void AddHandler();
		void RemoveHandler();
	}
	public class Handler: IHandler
	{
		public Handler(System.Action handlerSet, System.Action handlerRemove)
		{
			HandlerSet = handlerSet;
			HandlerRemove = handlerRemove;
		}
		public System.Action HandlerSet { get; set; }
		public System.Action HandlerRemove { get; set; }

		public void AddHandler()
		{
			HandlerSet();
		}
		public void RemoveHandler()
		{
			HandlerRemove();
		}
	}
	public class Handler<T> : IHandler
	{
		public Handler(T eventHandler, System.Action<T> handlerSet, System.Action<T> handlerRemove)
		{
			EventHandler = eventHandler;
			HandlerSet = handlerSet;
			HandlerRemove = handlerRemove;
		}
		public T EventHandler { get; set; }
		public System.Action<T> HandlerSet { get; set; }
		public System.Action<T> HandlerRemove { get; set; }
		public void AddHandler()
		{
			HandlerSet(EventHandler);
		}
		public void RemoveHandler()
		{
			HandlerRemove(EventHandler);
		}
	}

	public class Handler<T, U> : IHandler
	{
		public Handler(T eventHandler, Func<T, U> handlerSet, System.Action<T, U> handlerRemove)
		{
			EventHandler = eventHandler;
			HandlerSet = handlerSet;
			HandlerRemove = handlerRemove;
		}
		public T EventHandler { get; set; }
		/// <summary>
		/// Set only by AddHandler. It holds default(U) until then, and that default is what
		/// RemoveHandler passes if it runs first.
		/// </summary>
		public U HandlerSetResult { get; set; }
		public Func<T, U> HandlerSet { get; set; }
		public System.Action<T, U> HandlerRemove { get; set; }
		public void AddHandler()
		{
			// The result is kept so that RemoveHandler can hand it back to the remove delegate.
			// Each new AddHandler call overwrites the previous result.
			HandlerSetResult = HandlerSet(EventHandler);
		}
		public void RemoveHandler()
		{
			HandlerRemove(EventHandler, HandlerSetResult);
		}
	}

}
