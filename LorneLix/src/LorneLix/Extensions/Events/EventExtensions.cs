/*
 * Raises an event handler only when it is non-null, for generic, plain and property-changed
 * handlers.
 */
using System;
using System.ComponentModel;

namespace LorneLix.Extensions.Events
{
	public static class EventExtensions
	{
		public static void SafeInvoke<T>(this EventHandler<T> eventHandler, object sender, T e)
			where T : EventArgs
		{
			if (eventHandler != null)
			{
				eventHandler(sender, e);
			}
		}

		public static void SafeInvoke(this EventHandler eventHandler, object sender, EventArgs e)
		{
			if (eventHandler != null)
			{
				eventHandler(sender, e);
			}
		}

		public static void SafeInvoke(this PropertyChangedEventHandler eventHandler, object sender, PropertyChangedEventArgs e)
		{
			if (eventHandler != null)
			{
				eventHandler(sender, e);
			}
		}

		/// <summary>
		/// Builds the PropertyChangedEventArgs only when a handler exists, so nothing is allocated
		/// when there are no listeners.
		/// </summary>
		public static void SafeInvoke(this PropertyChangedEventHandler eventHandler, object sender, string propertyName)
		{
			if (eventHandler != null)
			{
				eventHandler.Invoke(sender, new PropertyChangedEventArgs(propertyName));
			}
		}
	}
}
