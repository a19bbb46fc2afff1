// Stand-in for the analytics agent com.flurry.android.FlurryAgent. The analytics service is not
// rebuilt: the session state and the events are kept and written to the console.
using System;
using System.Collections.Generic;
using java.util;

namespace com.flurry.android
{
	public static class FlurryAgent
	{
		public static string apiKey;
		public static bool sessionStarted;
		public static readonly List<KeyValuePair<string, Dictionary<object, object>>> events = new List<KeyValuePair<string, Dictionary<object, object>>>();

		/// <summary>
		/// The context argument is ignored in this stub and only the key is kept, unlike the
		/// Android agent, which uses the context it is given.
		/// </summary>
		public static void init(object context, string apiKey)
		{
			FlurryAgent.apiKey = apiKey;
			Console.WriteLine("Flurry: init " + apiKey);
		}

		public static void onStartSession(object context)
		{
			sessionStarted = true;
			Console.WriteLine("Flurry: session started");
		}

		public static void onEndSession(object context)
		{
			sessionStarted = false;
			Console.WriteLine("Flurry: session ended");
		}

		public static void logEvent(string eventId)
		{
			events.Add(new KeyValuePair<string, Dictionary<object, object>>(eventId, new Dictionary<object, object>()));
			Console.WriteLine("Flurry: event " + eventId);
		}

		public static void logEvent(string eventId, HashMap parameters)
		{
			events.Add(new KeyValuePair<string, Dictionary<object, object>>(eventId, new Dictionary<object, object>(parameters.entries)));
			Console.WriteLine("Flurry: event " + eventId + " with " + parameters.entries.Count + " parameters");
		}
	}
}
