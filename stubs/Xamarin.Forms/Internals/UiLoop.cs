// Stand-in for Xamarin.Forms (Xamarin.Forms.Core): the one UI loop (the phone's main thread) with its SynchronizationContext and timers.
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Xamarin.Forms.Internals
{
	public static class UiLoop
	{
		sealed class Work
		{
			public DateTime Due;
			public long Sequence;
			public Action Action;
			public TimeSpan Interval;
			public Func<bool> Repeat;
		}

		sealed class LoopSynchronizationContext : SynchronizationContext
		{
			public override void Post(SendOrPostCallback d, object state) => UiLoop.Post(() => d(state));

			public override void Send(SendOrPostCallback d, object state)
			{
				if (IsOnLoopThread)
				{
					d(state);
					return;
				}
				InvokeAsync(() => d(state)).GetAwaiter().GetResult();
			}

			public override void OperationStarted() => Interlocked.Increment(ref pendingOperations);

			public override void OperationCompleted() => Interlocked.Decrement(ref pendingOperations);

			public override SynchronizationContext CreateCopy() => this;
		}

		static readonly TimeSpan Slice = TimeSpan.FromMilliseconds(20);
		static readonly object gate = new object();
		static readonly Queue<Work> posted = new Queue<Work>();
		static readonly List<Work> timers = new List<Work>();
		static long sequence;
		static int pendingOperations;
		static Thread loopThread;

		public static SynchronizationContext Context { get; } = new LoopSynchronizationContext();

		public static DateTime Now => DateTime.UtcNow;

		public static bool IsRunning => loopThread != null;

		public static bool IsOnLoopThread => ReferenceEquals(loopThread, Thread.CurrentThread);

		public static int PendingOperations => Volatile.Read(ref pendingOperations);

		public static bool IsIdle
		{
			get
			{
				lock (gate)
				{
					if (posted.Count > 0 || PendingOperations > 0)
						return false;
					var now = Now;
					foreach (var timer in timers)
						if (timer.Due <= now)
							return false;
					return true;
				}
			}
		}

		public static event Action<Exception> UnhandledException;

		public static void Post(Action action)
		{
			if (action == null)
				throw new ArgumentNullException(nameof(action));
			lock (gate)
			{
				posted.Enqueue(new Work { Due = Now, Sequence = ++sequence, Action = action });
				Monitor.PulseAll(gate);
			}
		}

		public static void StartTimer(TimeSpan interval, Func<bool> callback)
		{
			if (callback == null)
				throw new ArgumentNullException(nameof(callback));
			lock (gate)
			{
				timers.Add(new Work { Due = Now + interval, Sequence = ++sequence, Interval = interval, Repeat = callback });
				Monitor.PulseAll(gate);
			}
		}

		public static Task InvokeAsync(Action action)
		{
			if (IsOnLoopThread)
			{
				action();
				return Task.CompletedTask;
			}
			var source = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
			Post(() =>
			{
				try
				{
					action();
					source.SetResult(true);
				}
				catch (Exception e)
				{
					source.SetException(e);
				}
			});
			return source.Task;
		}

		public static Task<T> InvokeAsync<T>(Func<T> func)
		{
			if (IsOnLoopThread)
				return Task.FromResult(func());
			var source = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
			Post(() =>
			{
				try
				{
					source.SetResult(func());
				}
				catch (Exception e)
				{
					source.SetException(e);
				}
			});
			return source.Task;
		}

		public static void Run(CancellationToken cancellationToken)
		{
			using (cancellationToken.Register(() =>
			{
				lock (gate)
					Monitor.PulseAll(gate);
			}))
				RunCore(() => cancellationToken.IsCancellationRequested, TimeSpan.MaxValue);
		}

		public static bool RunUntil(Func<bool> condition, TimeSpan timeout)
		{
			if (condition == null)
				throw new ArgumentNullException(nameof(condition));
			return RunCore(condition, timeout);
		}

		public static bool RunUntilIdle(TimeSpan timeout) => RunCore(() => IsIdle, timeout);

		static bool RunCore(Func<bool> done, TimeSpan timeout)
		{
			var previousThread = loopThread;
			if (previousThread != null && !ReferenceEquals(previousThread, Thread.CurrentThread))
				throw new InvalidOperationException("The UI loop already runs on another thread.");
			var previousContext = SynchronizationContext.Current;
			loopThread = Thread.CurrentThread;
			SynchronizationContext.SetSynchronizationContext(Context);
			var deadline = timeout == TimeSpan.MaxValue || timeout == Timeout.InfiniteTimeSpan ? DateTime.MaxValue : Now + timeout;
			try
			{
				while (true)
				{
					if (done())
						return true;
					var work = TakeNext(out TimeSpan wait);
					if (work != null)
					{
						Execute(work);
						continue;
					}
					var now = Now;
					if (now >= deadline)
						return done();
					var remaining = deadline - now;
					if (remaining < wait)
						wait = remaining;
					if (wait > Slice)
						wait = Slice;
					lock (gate)
						if (posted.Count == 0)
							Monitor.Wait(gate, wait);
				}
			}
			finally
			{
				loopThread = previousThread;
				SynchronizationContext.SetSynchronizationContext(previousContext);
			}
		}

		static Work TakeNext(out TimeSpan wait)
		{
			wait = Slice;
			lock (gate)
			{
				var now = Now;
				Work timer = null;
				foreach (var candidate in timers)
					if (timer == null || candidate.Due < timer.Due || (candidate.Due == timer.Due && candidate.Sequence < timer.Sequence))
						timer = candidate;
				if (posted.Count > 0)
				{
					var first = posted.Peek();
					if (timer != null && timer.Due <= now && timer.Due < first.Due)
					{
						timers.Remove(timer);
						return timer;
					}
					return posted.Dequeue();
				}
				if (timer == null)
					return null;
				if (timer.Due <= now)
				{
					timers.Remove(timer);
					return timer;
				}
				wait = timer.Due - now;
				return null;
			}
		}

		static void Execute(Work work)
		{
			try
			{
				if (work.Repeat == null)
				{
					work.Action();
					return;
				}
				if (work.Repeat())
					lock (gate)
					{
						work.Due = Now + work.Interval;
						work.Sequence = ++sequence;
						timers.Add(work);
					}
			}
			catch (Exception e)
			{
				var handler = UnhandledException;
				if (handler == null)
					throw;
				handler(e);
			}
		}
	}
}
