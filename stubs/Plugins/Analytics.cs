// Stand-in for the analytics plug-in (events are not sent anywhere): logs each event and keeps it for tests.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static class Analytics
{
	public static readonly List<string> events = new List<string>();

	public static void LogEvent(string name, params (string, object)[] parameters)
	{
		string entry = name + string.Concat(parameters.Select(p => " " + p.Item1 + "=" + p.Item2));
		lock (events)
		{
			events.Add(entry);
		}
		Debug.Log("Analytics >> event >> " + entry);
	}
}
