/*
 * Static helpers that either throw or trace a given exception; the object and method arguments are
 * accepted but never used. GenerateException always throws, and three of its overloads wrap the
 * text in a plain Exception, which drops the original type. HandleException and
 * TraceHandledSystemExceptions only write e.ToString() to the trace, and ReThrowException throws e
 * itself.
 */
using System;

namespace DRAVEVIO.Robotics.Tps.Windows.Forms
{
	/// <summary>
	/// Helpers to generate, trace and rethrow exceptions.
	/// </summary>
	public class ExceptionHandler
	{
		public static void GenerateException(object o, string method, Exception e)
		{
			// The new exception's message is the full ToString of e, including its stack text, and
			// e is not set as InnerException.
			throw new Exception(e.ToString());
		}

		public static void GenerateException(object o, string method, Exception e, string additionInfo)
		{
			// additionInfo is ignored, and e keeps its own type.
			throw e;
		}

		public static void GenerateException(string obj, string method, string e)
		{
			throw new Exception(e);
		}

		public static void GenerateException(string obj, string method, Exception e)
		{
			throw new Exception(e.ToString());
		}

		/// <summary>
		/// Overload resolution picks the trace target at compile time: a string or null obj comes
		/// here and uses Trace.Write, while any other static type goes to WriteInternalDRAVEVIO.
		/// </summary>
		public static void HandleException(string obj, string method, Exception e)
		{
			DRAVEVIO.Robotics.Diagnostics.Trace.Write(e.ToString());
		}

		public static void HandleException(object obj, string method, Exception e)
		{
			DRAVEVIO.Robotics.Diagnostics.Trace.WriteInternalDRAVEVIO(e.ToString());
		}

		public static void TraceHandledSystemExceptions(string obj, string method, Exception e)
		{
			DRAVEVIO.Robotics.Diagnostics.Trace.WriteInternalDRAVEVIO(e.ToString());
		}

		public static void TraceHandledSystemExceptions(object obj, string method, Exception e)
		{
			DRAVEVIO.Robotics.Diagnostics.Trace.WriteInternalDRAVEVIO(e.ToString());
		}

		public static void TraceHandledSystemExceptions(object obj, string method, Exception e, string additionInfo)
		{
			DRAVEVIO.Robotics.Diagnostics.Trace.WriteInternalDRAVEVIO(e.ToString());
		}

		public static void TraceHandledSystemExceptions(string obj, string method, Exception e, string additionInfo)
		{
			DRAVEVIO.Robotics.Diagnostics.Trace.WriteInternalDRAVEVIO(e.ToString());
		}

		public static void ReThrowException(string obj, string method, Exception e)
		{
			throw e;
		}

		public static void ReThrowException(object obj, string method, Exception e)
		{
			throw e;
		}
	}
}
