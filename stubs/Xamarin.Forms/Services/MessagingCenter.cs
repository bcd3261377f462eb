// Stand-in for Xamarin.Forms (Xamarin.Forms.Core): MessagingCenter.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Xamarin.Forms
{
	public static class MessagingCenter
	{
		sealed class Subscription
		{
			public object Subscriber;
			public string Message;
			public Type SenderType;
			public Type ArgsType;
			public object Source;
			public Action<object, object> Callback;
		}

		static readonly List<Subscription> subscriptions = new List<Subscription>();

		public static void Subscribe<TSender>(object subscriber, string message, Action<TSender> callback, TSender source = null) where TSender : class
		{
			Add(subscriber, message, typeof(TSender), null, source, (sender, args) => callback((TSender)sender));
		}

		public static void Subscribe<TSender, TArgs>(object subscriber, string message, Action<TSender, TArgs> callback, TSender source = null) where TSender : class
		{
			Add(subscriber, message, typeof(TSender), typeof(TArgs), source, (sender, args) => callback((TSender)sender, (TArgs)args));
		}

		public static void Send<TSender>(TSender sender, string message) where TSender : class => Deliver(sender, message, typeof(TSender), null, null);

		public static void Send<TSender, TArgs>(TSender sender, string message, TArgs args) where TSender : class => Deliver(sender, message, typeof(TSender), typeof(TArgs), args);

		public static void Unsubscribe<TSender>(object subscriber, string message) where TSender : class => Remove(subscriber, message, typeof(TSender), null);

		public static void Unsubscribe<TSender, TArgs>(object subscriber, string message) where TSender : class => Remove(subscriber, message, typeof(TSender), typeof(TArgs));

		static void Add(object subscriber, string message, Type senderType, Type argsType, object source, Action<object, object> callback)
		{
			if (subscriber == null)
				throw new ArgumentNullException(nameof(subscriber));
			lock (subscriptions)
				subscriptions.Add(new Subscription { Subscriber = subscriber, Message = message, SenderType = senderType, ArgsType = argsType, Source = source, Callback = callback });
		}

		static void Deliver(object sender, string message, Type senderType, Type argsType, object args)
		{
			if (sender == null)
				throw new ArgumentNullException(nameof(sender));
			List<Subscription> targets;
			lock (subscriptions)
				targets = subscriptions.Where(s => s.Message == message && s.SenderType.IsAssignableFrom(senderType) && s.ArgsType == argsType
					&& (s.Source == null || ReferenceEquals(s.Source, sender))).ToList();
			foreach (var target in targets)
				target.Callback(sender, args);
		}

		static void Remove(object subscriber, string message, Type senderType, Type argsType)
		{
			lock (subscriptions)
				subscriptions.RemoveAll(s => ReferenceEquals(s.Subscriber, subscriber) && s.Message == message && s.SenderType == senderType && s.ArgsType == argsType);
		}
	}
}
