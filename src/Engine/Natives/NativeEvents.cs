/*
 * Polls the game's two scripted event queues every tick and hands each queued event to the
 * callbacks registered for its event ID. Initialize starts one fiber per group (0 and 1). While on
 * duty, each fiber reads its queue's count and each event's ID, and for subscribed IDs fills one
 * data object whose type comes from the first callback's second parameter. Subscribe keeps
 * callbacks in one dictionary per group and rejects data types that differ from those already
 * registered for that ID. UnsubscribeAll only empties the dictionaries, so the fibers keep polling
 * but dispatch nothing; Clear also aborts both fibers.
 */
using Microsoft.CSharp.RuntimeBinder;
using PolicingRedefined.Engine.UI;
using PolicingRedefined.Engine.Utility;
using PolicingRedefined.Engine.Utility.Extensions;
using Rage;
using Rage.Native;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;

namespace PolicingRedefined.Engine.Natives
{
	internal static class NativeEvents
	{
		/// <summary>
		/// Maps event ID to callbacks for group 0; Subscribe keeps every callback under one ID on
		/// the same data type.
		/// </summary>
		private static readonly Dictionary<int, List<Delegate>> ListeningToAi = new();
		private static readonly Dictionary<int, List<Delegate>> ListeningToNetwork = new();

		private static GameFiber _aiQueueFiber;
		private static GameFiber _networkQueueFiber;

		#region Public Methods

		internal static void Initialize()
		{
			Logger.LogDebug("Initialized: NativeEvents.");
			// Each fiber leaves its loop once EntryPoint.IsOnDuty turns false, so Initialize must
			// run again to resume polling.
			_aiQueueFiber = GameFiber.StartNew(ProcessAiEvents, "NativeEvents.ProcessAiEvents");
			_networkQueueFiber = GameFiber.StartNew(ProcessNetworkEvents, "NativeEvents.ProcessNetworkEvents");
		}

		internal static void SubscribeToAi<T>(int eventId, Action<bool, T> callback)
			=> Subscribe(0, eventId, callback);

		internal static void SubscribeToNetwork<T>(int eventId, Action<bool, T> callback)
			=> Subscribe(1, eventId, callback);

		internal static void UnsubscribeAll()
		{
			ListeningToAi.Clear();
			ListeningToNetwork.Clear();
			Logger.LogDebug("NativeEvents: Unsubscribe All.");
		}

		internal static void Clear()
		{
			UnsubscribeAll();
			Logger.LogDebug("NativeEvents: Clear.");

			// Aborting stops fibers that are still looping; the dictionaries were already emptied
			// just above.
			_aiQueueFiber.AbortSafe();
			_networkQueueFiber.AbortSafe();
		}
		#endregion 

		#region Private Methods

		/* eventGroup
		 * 0	scripted AI events	CEventGroupScriptAI
		 * 1	scripted network events	CEventGroupScriptNetwork */
		private static void Subscribe<T>(int eventGroup, int eventId, Action<bool, T> callback)
		{
			var list = new List<Delegate>();

			switch (eventGroup)
			{
				case 0:
					if (!ListeningToAi.TryGetValue(eventId, out list))
					{
						list = [];
						ListeningToAi[eventId] = list;
					}
					break;
				case 1:
					if (!ListeningToNetwork.TryGetValue(eventId, out list))
					{
						list = [];
						ListeningToNetwork[eventId] = list;
					}
					break;
			}


			// Index 1 is T in Action<bool, T>, so Action<bool, SomeStruct> yields SomeStruct.
			var datatype = callback.Method.GetParameters()[1].ParameterType;

			// Every existing callback for this ID is compared because ProcessEvent reads the data
			// once, using the first callback's type, and passes that same object to all of them.
			bool mismatch = list.Any(e => e.Method.GetParameters()[1].ParameterType != datatype);
			if (mismatch)
			{
				throw new InvalidCastException($"Type mismatch (Type: {datatype}).");
			}

			list.Add(callback);
			Logger.LogDebug($"NativeEvents: Subscribe: {eventId}.");
		}

		private static void ProcessAiEvents()
		{
			try
			{
				while (EntryPoint.IsOnDuty)
				{
					if (ListeningToAi.Count > 0 && !Helper.IsMainPlayerDead)
					{
						// The count is queried again on every iteration rather than cached before
						// the loop.
						for (int i = 0; i < GetNumberOfEvents(0); i++)
						{
							ProcessEvent(0, i);
						}
					}

					// Yielding lets the game advance a tick between polls; without it this loop
					// would never hand control back.
					GameFiber.Yield();
				}
			}
			catch (ThreadAbortException) { /* Kill Thread */ }
			catch (Exception ex)
			{
				Logger.LogException(ex, "NativeEvents.cs: ProcessAiEvents");
				BasicUI.DisplayErrorNotification();
			}
		}

		private static void ProcessNetworkEvents()
		{
			try
			{
				while (EntryPoint.IsOnDuty)
				{
					if (ListeningToNetwork.Count > 0 && !Helper.IsMainPlayerDead)
					{
						for (int i = 0; i < GetNumberOfEvents(1); i++)
						{
							ProcessEvent(1, i);
						}
					}

					GameFiber.Yield();
				}
			}
			catch (ThreadAbortException) { /* Kill Thread */ }
			catch (Exception ex)
			{
				Logger.LogException(ex, "NativeEvents.cs: ProcessNetworkEvents");
				BasicUI.DisplayErrorNotification();
			}
		}

		private static void ProcessEvent(int group, int index)
		{
			int eventId = GetEventAtIndex(group, index);

			// Group 0 reads the AI dictionary; any other group value reads the network one.
			var hasSubscribers = group == 0
				? ListeningToAi.TryGetValue(eventId, out var callbacks)
				: ListeningToNetwork.TryGetValue(eventId, out callbacks);

			if (!hasSubscribers)
				return;

			Logger.LogDebug($"NativeEvents: Invoked: {eventId}.");

			// TryGetValue succeeded, so callbacks is set; its first entry decides the data type
			// for all.
			var type = callbacks![0].Method.GetParameters()[1].ParameterType;

			// Callbacks get the success flag alongside the data, so they still run when reading
			// the data fails.
			bool success = GetEventData(group, index, type, out var data);
			foreach (var callback in callbacks)
			{
				// DynamicInvoke wraps a callback's exception in TargetInvocationException, which
				// the fiber's general catch logs before ending its loop.
				callback.DynamicInvoke(new object[] { success, data });
			}
		}

		/* Get number of events */
		private static int GetNumberOfEvents(int eventGroup) =>
			NativeFunction.Natives.x5F92A689A06620AA<int>(eventGroup);

		/* Get ID of event */
		private static int GetEventAtIndex(int eventGroup, int eventIndex) =>
			NativeFunction.Natives.xD8F66A3A60C62153<int>(eventGroup, eventIndex);

		/* Get event data */
		private static bool GetEventData(int eventGroup,
										 int eventIndex,
										 Type type,
										 out object data)
		{
			// CreateInstance needs a value type or a parameterless constructor, otherwise it
			// throws here.
			data = Activator.CreateInstance(type); // Creates an instance of the specified type
			// The last argument counts 8-byte slots with truncating division, e.g. a 24-byte
			// struct gives 3 and a 20-byte one gives 2.
			return NativeFunction.Natives.x2902843FCD2B2D79<bool>(
				eventGroup,
				eventIndex,
				out data, // https://learn.microsoft.com/en-us/dotnet/api/system.runtime.interopservices.marshal.sizeof
				Marshal.SizeOf(type) / 8
			);
		}
		#endregion
	}
}
