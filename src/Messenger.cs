using System;
using System.Collections.Generic;

/// <summary>
/// Sends a named message to the listeners added for it; a message of the same name with an argument
/// goes through Messenger&lt;T&gt;.
/// </summary>
public static class Messenger
{
	private static readonly Dictionary<string, Action> _listeners = new Dictionary<string, Action>();

	public static void AddListener(string eventType, Action handler)
	{
		_listeners.TryGetValue(eventType, out Action current);
		_listeners[eventType] = current + handler;
	}

	public static void RemoveListener(string eventType, Action handler)
	{
		if (_listeners.TryGetValue(eventType, out Action current))
		{
			_listeners[eventType] = current - handler;
		}
	}

	public static void Broadcast(string eventType)
	{
		Broadcast(eventType, MessengerMode.REQUIRE_LISTENER);
	}

	public static void Broadcast(string eventType, MessengerMode mode)
	{
		_listeners.TryGetValue(eventType, out Action handlers);
		CheckListener(eventType, handlers, mode);
		handlers?.Invoke();
	}

	/// <summary>
	/// A message that requires a listener and has none is an error of the sender.
	/// </summary>
	internal static void CheckListener(string eventType, Delegate handlers, MessengerMode mode)
	{
		if (handlers == null && mode == MessengerMode.REQUIRE_LISTENER)
		{
			throw new InvalidOperationException("Broadcasting message \"" + eventType + "\" but no listener found.");
		}
	}
}

/// <summary>
/// Sends a named message with one argument to the listeners added for it.
/// </summary>
public static class Messenger<T>
{
	private static readonly Dictionary<string, Action<T>> _listeners = new Dictionary<string, Action<T>>();

	public static void AddListener(string eventType, Action<T> handler)
	{
		_listeners.TryGetValue(eventType, out Action<T> current);
		_listeners[eventType] = current + handler;
	}

	public static void RemoveListener(string eventType, Action<T> handler)
	{
		if (_listeners.TryGetValue(eventType, out Action<T> current))
		{
			_listeners[eventType] = current - handler;
		}
	}

	public static void Broadcast(string eventType, T arg1)
	{
		_listeners.TryGetValue(eventType, out Action<T> handlers);
		Messenger.CheckListener(eventType, handlers, MessengerMode.REQUIRE_LISTENER);
		handlers?.Invoke(arg1);
	}
}
