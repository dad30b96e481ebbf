using System;
using System.Diagnostics;
using System.Reflection;

namespace DRAVEVIO.Robotics.Diagnostics
{
    /// <summary>
    /// Provides a set of methods and properties that help you debug your code.
    /// </summary>
    public abstract class Trace
    {
        /// <summary>
        /// Writes an error message to this trace listener, followed by a more detailed error message, 
        /// then followed by a stack trace showing the program call stack. You can handle trace events 
        /// with arbitrary listeners, for example to notify a user or technician, or to log trace data progammatically.
        /// </summary>
        /// <param name="message">Message to write.</param>
        /// <param name="detailedmessage">Detailed message, written on the next line after message.</param>
        [Conditional("TRACE")]
        public static void Fail(string message, string detailedmessage)
        {
            // Calls are compiled out unless TRACE is defined where the call is made, and that
            // includes evaluating the arguments. The public overloads pass true as the first
            // argument of the private Fail, and the internal overloads pass false.
            Fail(true, message, detailedmessage);
        }

        /// <summary>
        /// INTERNAL USE ONLY. DO NOT USE.
        /// Writes an error message to this trace listener, followed by a more detailed error message, 
        /// then followed by a stack trace showing the program call stack. You can handle trace events 
        /// with arbitrary listeners, for example to notify a user or technician, or to log trace data progammatically.
        /// </summary>
        /// <param name="message">Message to write.</param>
        /// <param name="detailedmessage">Detailed message, written on the next line after message.</param>
        [Conditional("TRACE")]
        internal static void FailInternalDRAVEVIO(string message, string detailedmessage) 
        {
            Fail(false, message, detailedmessage);
        }

        /// <summary>
        /// This is the shared body for every Fail overload. It is not marked Conditional, so it
        /// runs whenever one of the wrappers is compiled in. The Assert body repeats the same stack
        /// capture, so a change here should be made there too.
        /// </summary>
        private static void Fail(bool sourceIsSDK, string message, string detailedmessage) 
        {
            string stacktrace = string.Empty;

            // On WinCE the trace text comes from an exception that is thrown and caught here,
            // instead of from a reflection-created StackTrace.
            if (Environment.OSVersion.Platform == PlatformID.WinCE)
            {
                try
                {
                    //WinCE doesn't support dynamic assembly loading.
                    throw new Exception();
                }
                catch (Exception e)
                {
                    stacktrace = e.StackTrace;
                }
            }
            else
            {
                //Use reflection to break the component dependency between SDK and Diagnostics.
                Assembly assMscorlib = Assembly.Load("mscorlib");
                
                // The t and o variables start out null. If any step below yields null, the later
                // steps are skipped and stacktrace stays empty, so the message is still logged,
                // just without a call stack.
                Type t = null;
                object o = null;

                if (null != assMscorlib)
                {
                    // Assembly.GetType(string) returns null for an unknown type name rather than
                    // throwing.
                    t = assMscorlib.GetType("System.Diagnostics.StackTrace");
                }

                if (null != t)
                {
                    // This uses the parameterless constructor, which captures the frames of the
                    // current thread at this point, including this method.
                    o = assMscorlib.CreateInstance("System.Diagnostics.StackTrace");
                }

                if (null != o)
                {
                    // ToString on StackTrace returns the frames as one formatted string, so the
                    // cast to string holds.
                    stacktrace = (string)t.InvokeMember("ToString", BindingFlags.InvokeMethod, null, o, null);     
                }
            }
            
            // "Fail" is the label for this kind of entry. stacktrace may be empty, as described
            // above.
            LogMsg.Write(sourceIsSDK, 
                         true,
                         "Fail",
                         message, 
                         detailedmessage, 
                         stacktrace);
        }
        
        /// <summary>
        /// Writes an error message to this trace listener, followed by another error message,
        /// followed by a stack trace showing the program call stack. You can handle trace events
        /// with arbitrary listeners, for example to notify a user or technician, or to log trace
        /// data progammatically.
        /// </summary>
        /// <param name="message">Message to write.</param>
        [Conditional("TRACE")]
        public static void Fail(string message)
        {
            Fail(true, message, string.Empty);
        }
        
        /// <summary>
        /// INTERNAL USE ONLY. DO NOT USE.
        /// Writes an error message to this trace listener, followed by another error message,
        /// followed by a stack trace showing the program call stack. You can handle trace events
        /// with arbitrary listeners, for example to notify a user or technician, or to log trace
        /// data progammatically.
        /// </summary>
        /// <param name="message">Message to write.</param>
        [Conditional("TRACE")]
        internal static void FailInternalDRAVEVIO(string message)
        {
            Fail(false, message, string.Empty);
        }

        /// <summary>
        /// Checks for a condition; if the condition is false, outputs the same
        /// messages as Fail(string, string).
        /// </summary>
        /// <param name="condition">Condition to be checked.</param>
        /// <param name="message">Message to write.</param>
        /// <param name="detailedmessage">Detailed message, written on the next line after message.</param>
        [Conditional("TRACE")]
        public static void Assert(bool condition, string message, string detailedmessage)
        {
            Assert(true, condition, message, detailedmessage);
        }
        
        /// <summary>
        /// INTERNAL USE ONLY. DO NOT USE.
        /// Checks for a condition; if the condition is false, outputs the same
        /// messages as Fail(string, string).
        /// </summary>
        /// <param name="condition">Condition to be checked.</param>
        /// <param name="message">Message to write.</param>
        /// <param name="detailedmessage">Detailed message, written on the next line after message.</param>
        [Conditional("TRACE")]
        internal static void AssertInternalDRAVEVIO(bool condition, string message, string detailedmessage)
        {
            Assert(false, condition, message, detailedmessage);
        }

        private static void Assert(bool sourceIsSDK, bool condition, string message, string detailedmessage) 
        {
            // A passing condition builds nothing and writes nothing, so it costs only the check.
            // The arguments are still evaluated by the caller whenever TRACE is defined.
            if (!condition) 
            {
                string stacktrace = string.Empty;

                // This is the same capture as in Fail(bool, string, string). Keep the two in step.
                if (Environment.OSVersion.Platform == PlatformID.WinCE)
                {
                    try
                    {
                        //WinCE doesn't support dynamic assembly loading.
                        throw new Exception();
                    }
                    catch (Exception e)
                    {
                        stacktrace = e.StackTrace;
                    }
                }
                else
                {
                    //Use reflection to break the component dependency between SDK and Diagnostics.
                    Assembly assMscorlib = Assembly.Load("mscorlib");
                    
                    Type t = null;
                    object o = null;

                    if (null != assMscorlib)
                    {
                        t = assMscorlib.GetType("System.Diagnostics.StackTrace");
                    }

                    if (null != t)
                    {
                        o = assMscorlib.CreateInstance("System.Diagnostics.StackTrace");
                    }

                    if (null != o)
                    {
                        stacktrace = (string)t.InvokeMember("ToString", BindingFlags.InvokeMethod, null, o, null);       
                    }
                }
                
                // This matches the Fail entry except for the "Assert" label.
                LogMsg.Write(sourceIsSDK, 
                             true,
                             "Assert",
                             message, 
                             detailedmessage, 
                             stacktrace);
            }
        }

        /// <summary>
        /// Checks for a condition; if the condition is false, outputs the same messages
        /// as Fail(string).
        /// </summary>
        /// <param name="condition">Condition to be checked.</param>
        /// <param name="message">Message to write.</param>
        [Conditional("TRACE")]
        public static void Assert(bool condition, string message)
        {
            Assert(true, condition, message, string.Empty);
        }

        /// <summary>
        /// INTERNAL USE ONLY. DO NOT USE.
        /// Checks for a condition; if the condition is false, outputs the same messages
        /// as Fail(string).
        /// </summary>
        /// <param name="condition">Condition to be checked.</param>
        /// <param name="message">Message to write.</param>
        [Conditional("TRACE")]
        internal static void AssertInternalDRAVEVIO(bool condition, string message)
        {
            Assert(false, condition, message, string.Empty);
        }

        /// <summary>
        /// Checks for a condition; if the condition is false, outputs the same messages
        /// as Fail(string).
        /// </summary>
        /// <param name="condition">Condition to be checked.</param>
        [Conditional("TRACE")]
        public static void Assert(bool condition)
        {
            // With no message, a failed assert is logged with empty message and detail, plus the
            // stack trace if one was captured.
            Assert(true, condition, string.Empty, string.Empty);
        }

        /// <summary>
        /// INTERNAL USE ONLY. DO NOT USE.
        /// Checks for a condition; if the condition is false, outputs the same messages
        /// as Fail(string).
        /// </summary>
        /// <param name="condition">Condition to be checked.</param>
        [Conditional("TRACE")]
        internal static void AssertInternalDRAVEVIO(bool condition)
        {
            Assert(false, condition, string.Empty, string.Empty);
        }

        /// <summary>
        /// Writes a message to the trace listeners in the Listeners collection.
        /// </summary>
        /// <param name="message">Message to write.</param> 
        [Conditional("TRACE")]
        public static void Write(string message)
        {
            // A plain write carries no stack trace and no category label.
            LogMsg.Write(true, message);
        }

        /// <summary>
        /// INTERNAL USE ONLY. DO NOT USE.
        /// Writes a message to the trace listeners in the Listeners collection.
        /// </summary>
        /// <param name="message">Message to write.</param> 
        [Conditional("TRACE")]
        internal static void WriteInternalDRAVEVIO(string message)
        {
            LogMsg.Write(false, message);
        }

        /// <summary>
        /// Writes a message to the trace listeners in the Listeners collection if a condition is true.
        /// </summary>
        /// <param name="condition">true to cause a message to be written; otherwise, false.</param>
        /// <param name="message">Message to write.</param>
        [Conditional("TRACE")]
        public static void WriteIf(bool condition, string message) 
        {
            if (condition)
            {
                // This goes through the public Write, so the entry keeps the public flag (true).
                // The internal variant below goes through WriteInternalDRAVEVIO and passes false.
                Write(message);
            }
        }

        /// <summary>
        /// INTERNAL USE ONLY. DO NOT USE.
        /// Writes a message to the trace listeners in the Listeners collection if a condition is true.
        /// </summary>
        /// <param name="condition">true to cause a message to be written; otherwise, false.</param>
        /// <param name="message">Message to write.</param>
        [Conditional("TRACE")]
        internal static void WriteIfInternalDRAVEVIO(bool condition, string message) 
        {
            if (condition)
            {
                WriteInternalDRAVEVIO(message);
            }
        }

        /// <summary>
        /// Writes a message followed by a newline to the trace listeners in the Listeners collection.
        /// </summary>
        /// <param name="message">Message to write.</param>
        [Conditional("TRACE")]
        public static void WriteLine(string message)
        {
            // Only "\n" is appended, not Environment.NewLine. For example, "ok" becomes "ok\n". A
            // null message formats as empty, which gives just "\n".
            Write(string.Format("{0}\n", message));
        }

        /// <summary>
        /// INTERNAL USE ONLY. DO NOT USE.
        /// Writes a message followed by a newline to the trace listeners in the Listeners collection.
        /// </summary>
        /// <param name="message">Message to write.</param>
        [Conditional("TRACE")]
        internal static void WriteLineInternalDRAVEVIO(string message)
        {
            // The same formatting as WriteLine, sent with the internal flag.
            WriteInternalDRAVEVIO(string.Format("{0}\n", message));
        }

        /// <summary>
        /// Writes a message followed by a newline to the trace listeners in the Listeners collection if a condition is true.
        /// </summary>
        /// <param name="condition">true to cause a message to be written; otherwise, false.</param>
        /// <param name="message">Message to write.</param>
        [Conditional("TRACE")]
        public static void WriteLineIf(bool condition, string message)
        {
            if (condition)
            {
                WriteLine(message);
            }
        }

        /// <summary>
        /// INTERNAL USE ONLY. DO NOT USE.
        /// Writes a message followed by a newline to the trace listeners in the Listeners collection if a condition is true.
        /// </summary>
        /// <param name="condition">true to cause a message to be written; otherwise, false.</param>
        /// <param name="message">Message to write.</param>
        [Conditional("TRACE")]
        internal static void WriteLineIfInternalDRAVEVIO(bool condition, string message)
        {
            if (condition)
            {
                WriteLineInternalDRAVEVIO(message);
            }
        }
    }
}
