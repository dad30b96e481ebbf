using System;

namespace DRAVEVIO.Robotics.Dcl
{
	internal abstract class Adapt
	{
		/// <summary>
		/// Strings are marshalled as Unicode to match the wide-character native entry point.
		/// </summary>
		[System.Runtime.InteropServices.DllImport("AdaptBoot.dll", EntryPoint = "AdaptTrace", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
		internal static extern void Trace(string msg);

		private Adapt()
		{
		}
	}

	public abstract class NetTrace
	{
		static NetTrace()
		{
		}

		/// <summary>
		/// Writes a concatenation of the string representation of a specified object and a specified object array plus some format settings.
		/// </summary>
		///
		///	<remarks>
		///	Writes the format settings to the trace with the string that comes from a concatenation of the string 
		///	representation of a specified object and a specified object array.
		///	
		///	<para>Example: <code>Trace.Write("Test {0}", 1);</code></para>
		/// </remarks>	
		/// <param name="format">The actual message.</param>
		/// <param name="arg">The object array to format.</param>
		public static void Write(string format, object[] arg)
		{
			try
			{
				// Format errors such as a bad placeholder index are caught here and passed to
				// ExceptionHelp rather than thrown directly.
				string msg = String.Format(format, arg);
				WriteTrace(msg);
			}
			catch(Exception e)
			{
				// A failure in tracing is routed to ExceptionHelp, so callers see whatever that
				// helper does, not the raw exception.
				ExceptionHelp.GenerateException("Trace.cs", "Write", e);
			}
		}

		/// <summary>
		/// Writes a description of the specified argument plus some format settings.
		/// </summary>
		///
		/// <param name="format">The actual message.</param>
		/// <param name="arg">The object to format.</param>
		///
		///	<remarks>
		///	Writes the format settings to the trace with the string that comes from a concatenation of the string 
		///	representation of a specified object and a specified object array.
		///	
		///	<para>Example: <code>Trace.Write("Test {0}", Name);</code></para>
		/// </remarks>
		public static void Write(string format, object arg)
		{
			try
			{
				// A null arg formats as empty. A placeholder beyond {0} throws a FormatException,
				// which the catch passes on.
				string msg = String.Format(format, arg);
				WriteTrace(msg);
			}
			catch(Exception e)
			{
				ExceptionHelp.GenerateException("Trace.cs", "Write", e);
			}

			return;
		}

		/// <summary>
		/// Writes a description of the specified arguments plus some format settings.
		/// </summary>
		///
		/// <param name="format">The actual message.</param>
		///	<param name="arg0">The first object to format.</param>
		/// <param name="arg1">The second object to format.</param>
		///
		///	<remarks>
		///	Writes the format settings to the trace with the string that comes from a concatenation of the string 
		///	representation of a specified object and a specified object array.
		///	
		///	<para>Example: <code>Trace.Write("Test {0}", Name, Version);</code></para>
		/// </remarks>
		public static void Write(string format, object arg0, object arg1)
		{
			try
			{
				// The format string may reference only {0} and {1}; a higher index fails and is
				// handled by the catch.
				string msg = String.Format(format, arg0, arg1);
				WriteTrace(msg);
			}
			catch(Exception e)
			{
				ExceptionHelp.GenerateException("Trace.cs", "Write", e);
			}

			return;
		}

		/// <summary>
		/// Writes a description of the specified arguments plus some format settings.
		/// </summary>
		///
		/// <param name="format">The actual message.</param>
		///	<param name="arg0">The first object to format.</param>
		/// <param name="arg1">The second object to format.</param>
		/// <param name="arg2">The third object to format.</param>
		///
		///	<remarks>
		///	Writes the format settings to the trace with the string that comes from a concatenation of the string 
		///	representation of a specified object and a specified object array.
		///	
		///	<para>Example: <code>Trace.Write("Test {0}", Name, Version, Manufacturer);</code></para>
		/// </remarks>
		public static void Write(string format, object arg0, object arg1, object arg2)
		{
			try
			{
				// Only placeholders {0} to {2} are valid for this overload.
				string msg = String.Format(format, arg0, arg1, arg2);
				WriteTrace(msg);
			}
			catch(Exception e)
			{
				ExceptionHelp.GenerateException("Trace.cs", "Write", e);
			}

			return;
		}

		/// <summary>
		/// Writes the specified string to the trace.
		/// </summary>
		/// <param name="value">The string to write.</param>
		///
		///	<remarks>
		///	Writes the message to the trace.
		///	
		///	<para>Example: <code>Trace.Write("Exception occured.");</code></para>
		/// </remarks>
		public static void Write(string value)
		{
			try
			{
				// The string is passed to native tracing without a newline; callers add their own
				// "\n".
				WriteTrace(value);
			}
			catch(Exception e)
			{
				ExceptionHelp.GenerateException("Trace.cs", "Write", e);
			}
		}

		/// <summary>
		/// Writes a specified object.
		/// </summary>
		/// <param name="arg">The specefied object to write.</param>
		///
		///	<remarks>
		///	Writes the message to the trace.
		///	
		///	<para>Example: <code>Trace.Write(this);</code></para>
		/// </remarks>
		public static void Write(object arg)
		{
			try
			{
				// A null arg throws NullReferenceException here, and the catch passes it to
				// ExceptionHelp.
				WriteTrace(arg.ToString());
			}
			catch(Exception e)
			{
				ExceptionHelp.GenerateException("Trace.cs", "Write", e);
			}
		}

		/// <summary>
		/// Writes a specified integer.
		/// </summary>
		/// <param name="value">Writes a string representation of a specified System.Int32 value.</param>
		///
		///	<remarks>
		///	Writes the message to the trace.
		///	
		///	<para>Example: <code>Trace.Write(Count);</code></para>
		/// </remarks>
		public static void Write(int value)
		{
			try
			{
				// Uses the current culture's integer formatting.
				WriteTrace(value.ToString());
			}
			catch(Exception e)
			{
				ExceptionHelp.GenerateException("Trace.cs", "Write", e);
			}
		}

		/// <summary>
		/// Debug variant of Write; does nothing in this build.
		/// </summary>
		/// <param name="format">The actual message.</param>
		/// <param name="arg">The object array to format.</param>
		public static void DebugWrite(string format, object[] arg)
		{
		}

		/// <summary>
		/// Debug variant of Write; does nothing in this build.
		/// </summary>
		/// <param name="format">The actual message.</param>
		/// <param name="arg">The object to format.</param>
		public static void DebugWrite(string format, object arg)
		{
		}

		/// <summary>
		/// Debug variant of Write; does nothing in this build.
		/// </summary>
		/// <param name="format">The actual message.</param>
		///	<param name="arg0">The first object to format.</param>
		/// <param name="arg1">The second object to format.</param>
		public static void DebugWrite(string format, object arg0, object arg1)
		{
		}

		/// <summary>
		/// Debug variant of Write; does nothing in this build.
		/// </summary>
		/// <param name="format">The actual message.</param>
		///	<param name="arg0">The first object to format.</param>
		/// <param name="arg1">The second object to format.</param>
		/// <param name="arg2">The third object to format.</param>
		public static void DebugWrite(string format, object arg0, object arg1, object arg2)
		{
		}

		/// <summary>
		/// Debug variant of Write; does nothing in this build.
		/// </summary>
		/// <param name="value">The string to write.</param>
		public static void DebugWrite(string value)
		{
		}

		/// <summary>
		/// Debug variant of Write; does nothing in this build.
		/// </summary>
		/// <param name="arg">The specefied object to write.</param>
		public static void DebugWrite(object arg)
		{
		}

		/// <summary>
		/// Debug variant of Write; does nothing in this build.
		/// </summary>
		/// <param name="value">Writes a string representation of a specified System.Int32 value.</param>
		public static void DebugWrite(int value)
		{
		}

		private static void WriteTrace(string str)
		{
			// Every Write overload ends here, so all trace text goes through this one native
			// entry.
			Adapt.Trace(str);
		}
	}
}
