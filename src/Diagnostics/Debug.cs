/*
 * Routes debug text and failure reports to a trace output chosen by OS platform: on Windows CE
 * through the native AdaptTrace export, elsewhere through a DefaultTraceListener. Debug provides
 * the public and internal entry points, and each passes a flag that tells LogMsg whether to prefix
 * "[fpsdk]: ". The Fail and Assert paths also capture a stack trace as text and have LogMsg show a
 * message box. Neither class keeps state, so the calls can come in any order.
 */
using System;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.Reflection;
using System.Windows.Forms;

namespace DRAVEVIO.Robotics.Diagnostics
{
    internal abstract class LogMsg
    {
        /// <summary>
        /// Null and empty messages are dropped here, so the writers above can pass them on without
        /// checking.
        /// </summary>
        static void Trace(string msg)
        {
            if ((null != msg) && (msg.Length > 0))
            {
                if (PlatformID.WinCE == Environment.OSVersion.Platform)
                {
                    AdaptTrace(msg);
                }
                     else
                    {
                    // A listener is created and disposed for each message, so no listener instance
                    // lives between calls.
                    DefaultTraceListener defTrace = new DefaultTraceListener();
                    defTrace.Write(msg);
                    defTrace.Dispose();
                    }
            }
        }

        /// <summary>
        /// Short form used by the Write family. With sourceIsSDK true, "abc" is traced as "[fpsdk]:
        /// abc".
        /// </summary>
        internal static void Write(bool sourceIsSDK, string message)
        {
            if(sourceIsSDK)
            {
                Trace("[fpsdk]: " + message);
            }
            else
            {
                Trace(message);
            }
        }

        internal static void Write
        (
            bool sourceIsSDK,
            bool display,
            string typeString,
            string message,
            string detailedmessage,
            string stackTrace
        )
        {
            string displayMessage;

            string sdkString = string.Empty;
            if(sourceIsSDK)
            {
                sdkString = "[fpsdk]: ";
            }

            // Nulls become empty strings so that the comparisons with string.Empty below choose
            // the right layout and Format never gets a null.
            if (detailedmessage == null)
                detailedmessage = string.Empty;

            if (message == null)
                message = string.Empty;

            if (stackTrace == null)
                stackTrace = string.Empty;

            // The parts go in brackets after typeString, one per line, and an empty message or
            // detail is left out. For example, an SDK source with type "Assert", message "x", no
            // detail and stack "s" gives "[fpsdk]: Assert[x\ns]\n".
            if (message == string.Empty)
            {
                if (detailedmessage != string.Empty)
                    displayMessage = string.Format("{0}{1}[{2}\n{3}]\n",sdkString,typeString, detailedmessage, stackTrace);
                else
                    displayMessage = string.Format("{0}{1}[{2}]\n",sdkString,typeString, stackTrace);
            }
            else
            {
                if (detailedmessage != string.Empty)
                    displayMessage = string.Format("{0}{1}[{2}\n{3}\n{4}]\n", sdkString,typeString, message, detailedmessage, stackTrace);
                else
                    displayMessage = string.Format("{0}{1}[{2}\n{3}]\n", sdkString,typeString, message, stackTrace);
            }

            Trace(displayMessage);

            // The dialog text has no prefix or type and puts blank lines between the parts.
            // typeString becomes the caption. The dialog appears only after the trace line has
            // been written.
            if (display)
            {
                if (message == string.Empty)
                {
                    if (detailedmessage != string.Empty)
                        displayMessage = string.Format("{0}\n\n{1}\n", detailedmessage, stackTrace);
                    else
                        displayMessage = string.Format("{0}\n", stackTrace);
                }
                else
                {
                    if (detailedmessage != string.Empty)
                        displayMessage = string.Format("{0}\n\n{1}\n\n{2}\n", message, detailedmessage, stackTrace);
                    else
                        displayMessage = string.Format("{0}\n\n{1}\n", message, stackTrace);
                }

                MessageBox.Show(displayMessage, typeString);
            }
        }

        /// <summary>
        /// The native trace entry in AdaptBoot.dll is bound on its first call, and Trace makes that
        /// call only on WinCE. Strings are passed as UTF-16.
        /// </summary>
        [DllImport("AdaptBoot.dll", EntryPoint = "AdaptTrace", CharSet = CharSet.Unicode)]
        private extern static void AdaptTrace(string msg);
    }

    /// <summary>
    /// Provides a set of methods and properties that help you debug your code.
    /// </summary>
    public abstract class Debug
    {
        /// <summary>
        /// Every entry point is marked Conditional("DEBUG"), so calls, including the evaluation of
        /// their arguments, vanish from callers compiled without DEBUG. Public methods tag output
        /// with the SDK prefix; the InternalDRAVEVIO variants do not.
        /// </summary>
        [Conditional("DEBUG")]
        public static void Fail(string message, string detailedmessage)
        {
            Fail(true, message, detailedmessage);
        }

        [Conditional("DEBUG")]
        internal static void FailInternalDRAVEVIO(string message, string detailedmessage)
        {
            Fail(false, message, detailedmessage);
        }

        /// <summary>
        /// Shared by all Fail overloads. The flag chooses the prefix, and display is always true,
        /// so every failure both writes a trace line and opens a message box.
        /// </summary>
        private static void Fail(bool sourceIsSDK, string message, string detailedmessage)
        {
            string stackTrace = string.Empty;

            // On WinCE the stack text is taken from an exception that is thrown and caught right
            // here.
            if (PlatformID.WinCE == Environment.OSVersion.Platform)
            {
                try
                {
                    throw new Exception();
                }
                catch(Exception ex)
                {
                    stackTrace = ex.StackTrace;
                }
            }
            else
            {
                // On other platforms a System.Diagnostics.StackTrace is created and formatted
                // through reflection. Each step checks the result of the step before it, so
                // stackTrace stays empty if any step gives null.
                Assembly assemblyobj = Assembly.Load("mscorlib");
                Type type = null;
                object obj = null;

                if (assemblyobj != null)
                {
                    type = assemblyobj.GetType("System.Diagnostics.StackTrace");
                }
                if (type != null)
                {
                    obj = assemblyobj.CreateInstance("System.Diagnostics.StackTrace");
                }
                if (obj != null)
                {
                    stackTrace = (string)type.InvokeMember("ToString", BindingFlags.InvokeMethod, null, obj, null);
                }
            }
            LogMsg.Write(sourceIsSDK, true, "Fail", message, detailedmessage, stackTrace);
        }

        [Conditional("DEBUG")]
        public static void Fail(string message)
        {
            Fail(true, message, String.Empty);
        }

        [Conditional("DEBUG")]
        internal static void FailInternalDRAVEVIO(string message)
        {
            Fail(false, message, String.Empty);
        }

        [Conditional("DEBUG")]
        public static void Assert(bool condition, string message, string detailedmessage)
        {
           Assert(true, condition, message, detailedmessage);
        }

        [Conditional("DEBUG")]
        internal static void AssertInternalDRAVEVIO(bool condition, string message, string detailedmessage)
        {
            Assert(false, condition, message, detailedmessage);
        }

        /// <summary>
        /// Returns at once when the condition is true. When it is false, the stack trace is
        /// captured the same way as in Fail and the report uses the type "Assert".
        /// </summary>
        private static void Assert(bool sourceIsSDK, bool condition, string message, string detailedmessage)
        {
            if (!condition)
            {
                string stackTrace = string.Empty;

                if (PlatformID.WinCE == Environment.OSVersion.Platform)
                {
                    try
                    {
                        throw new Exception();
                    }
                    catch(Exception ex)
                    {
                        stackTrace = ex.StackTrace;
                    }
                }
                else
                {
                    Assembly assemblyobj = Assembly.Load("mscorlib");
                    Type type = null;
                    object obj = null;

                    if (assemblyobj != null)
                    {
                        type = assemblyobj.GetType("System.Diagnostics.StackTrace");
                    }
                    if (type != null)
                    {
                        obj = assemblyobj.CreateInstance("System.Diagnostics.StackTrace");
                    }
                    if (obj != null)
                    {
                        stackTrace = (string)type.InvokeMember("ToString", BindingFlags.InvokeMethod, null, obj, null);
                    }
                }
                LogMsg.Write(sourceIsSDK, true, "Assert", message, detailedmessage, stackTrace);
            }
        }

        [Conditional("DEBUG")]
        public static void Assert(bool condition, string message)
        {
            Assert(true, condition, message, string.Empty);
        }

        [Conditional("DEBUG")]
        internal static void AssertInternalDRAVEVIO(bool condition, string message)
        {
            Assert(false, condition, message, string.Empty);
        }

        [Conditional("DEBUG")]
        public static void Assert(bool condition)
        {
            // With no text, message and detail are both empty, so the trace line holds only the
            // type and the stack, as in "[fpsdk]: Assert[stack]\n".
            Assert(true, condition, string.Empty, string.Empty);
        }

        [Conditional("DEBUG")]
        internal static void AssertInternalDRAVEVIO(bool condition)
        {
            Assert(false, condition, string.Empty, string.Empty);
        }


        //////////////////////////////////////////////////////////////////////////


        [Conditional("DEBUG")]
        public static void Write(string message)
        {
            LogMsg.Write(true, message);
        }

        [Conditional("DEBUG")]
        internal static void WriteInternalDRAVEVIO(string message)
        {
            LogMsg.Write(false, message);
        }

        [Conditional("DEBUG")]
        public static void WriteIf(bool condition, string message)
        {
            // A false condition writes nothing; otherwise this behaves the same as Write.
            if (condition)
            {
                LogMsg.Write(true, message);
            }
        }

        [Conditional("DEBUG")]
        internal static void WriteIfInternalDRAVEVIO(bool condition, string message)
        {
            if (condition)
            {
                LogMsg.Write(false, message);
            }
        }

        [Conditional("DEBUG")]
        public static void WriteLine(string message)
        {
            // Format turns a null message into "\n", which Trace then writes, whereas Write(null)
            // writes nothing at all.
            LogMsg.Write(true, string.Format("{0}\n", message));
        }

        [Conditional("DEBUG")]
        internal static void WriteLineInternalDRAVEVIO(string message)
        {
            LogMsg.Write(false, string.Format("{0}\n", message));
        }

        [Conditional("DEBUG")]
        public static void WriteLineIf(bool condition, string message)
        {
            if (condition)
            {
                LogMsg.Write(true, string.Format("{0}\n", message));
            }
        }

        [Conditional("DEBUG")]
        internal static void WriteLineIfInternalDRAVEVIO(bool condition, string message)
        {
            if (condition)
            {
                LogMsg.Write(false, string.Format("{0}\n", message));
            }
        }
    }
}
