using System;
using System.Runtime.InteropServices;

namespace DRAVEVIO.Robotics
{
	/// <summary>
	/// @brief Base Exception Class
	/// 
	/// @param message [string][IN] A good description on what went wrong
	/// @param method [string][IN] Current execution method when error occur
	/// @param location [string][IN] Class, mod, or inner process when error occur
	/// @param additionalinfo [string][IN] OPTIONAL Additional info
	/// @return None
	/// 
	/// @remarks This class is normally not used, but only inherited by others exceptions.
	/// It is recommended that developpers create their own exception classes for each unpredictable error they detect by inheriting from this one. Below are examples of exception classes for your information.
	/// 
	/// @code
	/// ' ************************************ HOW TO CREATE YOUR OWN EXCEPTIONS CLASSES ************************************
	/// 
	/// ' Class using the standard ISO error code (RobAPI return code)
	/// 
	/// ' code
	/// Exception that permits developpers to determine the cause of an exception, depending on the type of error.
	/// 
	/// 'int retcode, Return ISO code
	/// 'string method, Current execution method when error occur
	/// 'string location, Class, mod, or inner process when error occur
	/// 'string additionalinfo) Additional info
	/// 
	/// Public Sub New(ByVal retcode As Integer, ByVal method As String, ByVal location As String, ByVal additionalinfo As String)
	/// MyBase.New(retcode, method, location, additionalinfo)
	/// 
	/// End Sub
	/// 
	/// Second version with custom message
	/// 
	/// 'string message, A good description on what went wrong
	/// 
	/// Public Sub New(ByVal message As String, ByVal method As String, ByVal location As String, ByVal additionalinfo As String)
	/// 
	/// MyBase.New(message, method, location, additionalinfo)
	/// 
	/// End Sub
	/// 
	/// Third version with complete system .Net exception object
	/// 
	/// 'Exception exception, .Net exception that caused the error
	/// 
	/// Public Sub New(ByVal exception As System.Exception, ByVal method As String, ByVal location As String, ByVal additionalinfo As String)
	/// 
	/// MyBase.New(exception, method, location, additionalinfo)
	/// 
	/// End Sub
	/// @endcode
	/// </summary>
	/// @class BaseException
	/// 
	/// @sa GeneralException
	/// @nosubgrouping
	public class BaseException : ApplicationException
	{
		/// <summary>
		/// Set only by the return-code constructor, or copied from a wrapped BaseException; when
		/// true, Message is fetched from the native layer instead of the stored text.
		/// </summary>
		bool _validRetCode;
		string _extendedErrorInformation;

		/// <summary>
		/// The native call hands back a string it allocated; every non-zero pointer it returns must
		/// be passed to AdtFreeString exactly once.
		/// </summary>
		[DllImport("AdaptBoot.dll", EntryPoint="ConvertHResToText")]
		static extern void	AdtConvertHResToText(int hRes, ref IntPtr hresText, int alwaysReturnString);
		[DllImport("AdaptBoot.dll", EntryPoint="FreeString")]
		static extern void	AdtFreeString(IntPtr str);

		/// 
		/// <summary>
		/// @brief Return current exception class name.
		/// </summary>
		///
		/// @htmlonly<hr>@endhtmlonly						
		/// <returns>Current exception class name.</returns>
		/// 		
		/// @remarks Inherited exception classes should overload this method.
		///
		/// @examp
		/// @code
		/// Dim exception = New BaseException("message",...)
		/// Dim errorname as string
		/// errorname = exception.Name()
		/// @endcode
		///
		/// @htmlonly<hr>@endhtmlonly			
		///	@see ExceptionTest		
		public virtual string Name
		{
			// Subclasses override this, and the constructors format it into the extended
			// information, so the override is the one called during base construction.
			get { return "DRAVEVIO.Robotics.BaseException"; }
		}

		/// 
		/// <summary>
		/// @brief Constructor with message, method, location, additionalinfo parameter
		/// </summary>
		/// 
		/// <param name="message">[string][IN] A good description on what went wrong</param>
		/// <param name="method">[string][IN] Current execution method when error occur</param>
		/// <param name="location">[string][IN] Class, mod, or inner process when error occur</param>
		/// <param name="additionalinfo">[string][IN] OPTIONAL Additional info</param>
		/// 
		/// <returns>None</returns>
		///
		/// @htmlonly<hr>@endhtmlonly						
		///
		/// @remarks This class is normally not used, but only inherited by others exceptions.
		///
		/// @htmlonly<hr>@endhtmlonly			
		///	@see ExceptionTest		
		public BaseException(string message, string method, string location, string additionalinfo)
		:
		base(message, null)
		{
			// A plain message never carries a code, so Message returns the stored text and
			// ToString omits the error code line.
			_validRetCode = false;
			// With additionalinfo "timeout" the result reads "timeout <Name> at <method> in
			// <location>"; a null additionalinfo drops the leading part.
			if (additionalinfo != null)
				_extendedErrorInformation = string.Format("{0} {1} at {2} in {3}", additionalinfo, Name, method, location);
			else
				_extendedErrorInformation = string.Format("{0} at {1} in {2}", Name, method, location);
		}

		/// 
		/// <summary>
		/// @brief Constructor with retcode, method, location, additionalinfo parameter
		/// </summary>
		/// 
		/// <param name="retcode">[Integer][IN] The retcode from the function throwing the exception</param>
		/// <param name="method">[string][IN] Current execution method when error occur</param>
		/// <param name="location">[string][IN] Class, mod, or inner process when error occur</param> 
		/// <param name="additionalinfo">[string][IN]</param>
		/// 
		/// <returns>None</returns>
		///
		/// @htmlonly<hr>@endhtmlonly			
		///
		/// @remarks This class is normally not used, but only inherited by others exceptions.
		///		
		/// @htmlonly<hr>@endhtmlonly			
		///	@see ExceptionTest
		public BaseException(int retcode, string method, string location, string additionalinfo)
		:
		base(retcode.ToString(), null)
		{
			// The stored message is only the decimal code; Message replaces it with the native
			// text because the code is marked valid.
			base.HResult = retcode;
			_validRetCode = true;
			if (additionalinfo != null)
				_extendedErrorInformation = string.Format("{0} {1} at {2} in {3}", additionalinfo, Name, method, location);
			else
				_extendedErrorInformation = string.Format("{0} at {1} in {2}", Name, method, location);
		}

		/// 
		/// <summary>
		/// @brief Constructor with .NET exception object, method, location, additionalinfo parameter 
		/// </summary>
		/// 
		/// <param name="exception">Return from .NET throw exception system</param>
		/// <param name="method">[string][IN] Current execution method when error occur</param>
		/// <param name="location">[string][IN] Class, mod, or inner process when error occur</param>  
		/// <param name="additionalinfo">Shows this exception as additional information in addition to the thrown exception</param>
		/// 
		/// <returns>None</returns>
		///
		/// @htmlonly<hr>@endhtmlonly			
		///
		/// @remarks This class is normally not used, but only inherited by others exceptions.
		///
		/// @htmlonly<hr>@endhtmlonly			
		///	@see ExceptionTest		
		public BaseException(Exception exception, string method, string location, string additionalinfo)
		:
		base(string.Empty, exception)
		{	
			// Wrapping a BaseException keeps its code and validity, so Message still resolves
			// through the native text. Other exceptions leave the code unset and Message falls
			// back to the inner message.
			if (exception is BaseException)
			{
				base.HResult = ((BaseException)exception).HResult;
				_validRetCode = ((BaseException)exception).IsHResultValid;
			}
			
			if (additionalinfo != null)
				_extendedErrorInformation = string.Format("{0} {1} at {2} in {3}", additionalinfo, Name, method, location);
			else
				_extendedErrorInformation = string.Format("{0} at {1} in {2}", Name, method, location);	
		}

		/// 
		/// <summary>
		/// @brief Return the execption message
		/// </summary>
		///
		///	@htmlonly<hr>@endhtmlonly						
		///	@remark Use in Exception.Message
		///	@htmlonly<hr>@endhtmlonly			
		public override string Message 
		{ 
			get 
			{
				// A valid code always wins over any stored message text. If the native layer
				// returns no string, the result is empty rather than the code.
				if(IsHResultValid)
				{
					string message = string.Empty;
					IntPtr hresText = new IntPtr(0);
					AdtConvertHResToText(HResult, ref hresText, 1);
					// A zero pointer means no text came back, and it must not be freed.
					if (hresText != IntPtr.Zero)
					{	
						// The returned text is copied into a managed string before the native
						// buffer is released, so the copy survives the free.
						message = Marshal.PtrToStringUni(hresText);						
						AdtFreeString(hresText);
					}
					return message;
				}
				else if(base.Message == string.Empty && this.InnerException != null)
				{
					// This applies only to the exception-wrapping constructor, which passes an
					// empty message.
					return InnerException.Message;
				}
				else
				{
					return base.Message;
				}
			} 
		}

		/// 
		/// <summary>
		/// @brief Get Exception error message.
		/// </summary>
		/// 
		///	<returns>The message obtained from the error</returns>		
		///
		///	@htmlonly<hr>@endhtmlonly			
		///	@see ExceptionTest	
		public override string ToString()
		{
			const string format = "Message: {0}{1}\n\n{2}\n{3}\n{4}";
			string error = string.Empty;
			string inner = string.Empty;
		
			if (InnerException == null)
			{
				inner = string.Empty;
			}
			else
			{
				BaseException baseInnerException;

				baseInnerException = InnerException as BaseException;
				if (baseInnerException != null)
				{
					// The third value has no matching placeholder, so this exception's own
					// extended information appears only once, later in the output.
					inner = string.Format("{0}\n{1}\n<--\n", 
						                    baseInnerException.ExtendedErrorInformation,
						                      baseInnerException.StackTrace,
						                        _extendedErrorInformation);
				}
				else
				{
					inner = string.Format("{0}\n<--\n", InnerException.ToString(), _extendedErrorInformation);
				}
			}

			// Create the error code.
			if (IsHResultValid)
				error = string.Format("\nError Code: (0x{0:x8})", HResult);

			// The layout is message, code line, inner chain, own extended information, then stack
			// trace, separated by newlines.
			return string.Format(format, Message, error, inner, ExtendedErrorInformation, StackTrace);
		}

		/// 
		/// <summary>
		/// @brief Get or set extended exception error information
		/// </summary>
		///
		/// @htmlonly<hr>@endhtmlonly			
		///	@remark Property. Used to add extended error informations.	
		///	@htmlonly<hr>@endhtmlonly			
		public string ExtendedErrorInformation
		{
			get { return _extendedErrorInformation; }

			set
			{
				// Each set appends to the chain instead of replacing it, adding a "\n<-- "
				// separator once some text is already present.
				if (_extendedErrorInformation == null)
					_extendedErrorInformation = string.Format("{0}", value);
				else
					_extendedErrorInformation =	string.Format("{0}\n<-- {1}", _extendedErrorInformation, value);
			}
		}
		
		/// <summary>
		/// @brief Get exception error code (HResult).
		/// </summary>
		///
		///	@htmlonly<hr>@endhtmlonly						
		///	@remarks Property.
		///	@htmlonly<hr>@endhtmlonly			
		public new int HResult
		{
			// This hides Exception.HResult behind a read-only view; the value can only be set by
			// the constructors.
			get { return base.HResult; }
		}

		/// 
		/// <summary>
		/// @brief Return value of HResult
		/// </summary>
		/// 
		/// <returns>true - if exception was constructed with valid HResult</returns>
		///
		///	@htmlonly<hr>@endhtmlonly						
		/// @remarks Property.
		///	@htmlonly<hr>@endhtmlonly			
		public bool IsHResultValid
		{
			get { return _validRetCode; }
		}
	}
}
