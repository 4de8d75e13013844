/*
 * Abstract event-logging base: LogEvent hands the subclass's DoLogEvent an empty dictionary in
 * place of null data, and LogException sends an exception's message and stack trace through
 * LogEvent as an event named "Exception".
 */
using System;
using System.Collections.Generic;

namespace Dalrovo.Infrastructure.Analytics
{
	public abstract class Logger
	{
		public void LogDebug(String message, Boolean includeMemoryData = false)
		{
		}

		public void LogEvent(String name, Dictionary<String, String> data)
		{
			this.DoLogEvent(name, data ?? new Dictionary<String, String>());
		}

		public void LogException(Exception exception)
		{
			this.LogEvent("Exception", new Dictionary<String, String>
				{
					{ "Message", exception.Message },
					{ "Stacktrace", exception.StackTrace },
				});
		}

		public abstract void LogLocally(String name, Dictionary<String, String> data);

		protected abstract void DoLogEvent(String name, Dictionary<String, String> data);
	}
}
