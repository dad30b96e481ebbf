using System;

namespace DRAVEVIO.Robotics
{
	/// @class InternalException
	/// 
	/// @brief This exception occurs when an internal error appears in one of the SDK classes.
	/// 
	public class InternalException : BaseException
	{
		/// 
		/// <summary>
		/// @brief Describes the problem in a short string.
		/// </summary>
		/// 
		/// @htmlonly<hr>@endhtmlonly
		/// 
		public enum ProblemReason
		{
			/// @brief Unable to connect to the device.
			Connection, 
			/// @brief Timeout occured during initialization.
			Timeout, 
			/// @brief Unexpected Hresult.
			UnexpectedHResult, 
			/// @brief Unspecified reason.
			Unspecified
		}
		/// <summary>
		/// Defaults to Connection, the first member, until a constructor sets it.
		/// </summary>
		private ProblemReason _reason;

		/// 
		/// <summary>
		/// @brief Returns current exception class name.
		/// </summary>
		///
		/// @htmlonly<hr>@endhtmlonly
		///	<returns>Returns the name of current exception class.</returns>
		///
		/// @htmlonly<hr>@endhtmlonly			
		///	@see ExceptionTest 
		public override string Name
		{
			// Read virtually during base construction, so it shows in the extended information.
			get { return "DRAVEVIO.Robotics.InternalException"; }
		}

		/// 
		/// <summary>
		/// @brief Returns reason of exception.
		/// </summary>
		/// 
		/// <returns>The reason of the exception</returns>
		///
		/// @htmlonly<hr>@endhtmlonly			
		///	@see ExceptionTest 
		public ProblemReason Reason
		{
			get { return _reason; }
		}

		/// @sa BaseException::BaseException(string message, string method, string location, string additionalinfo)
		public InternalException(string message, string method, string location, string additionalinfo, ProblemReason reason)
			: base(message, method, location, additionalinfo)
		{
			// The reason is stored after the base constructor has already formatted its text, so
			// it never appears in that text.
			_reason = reason;
		}

		/// @sa BaseException::BaseException(int retcode, string method, string location, string additionalinfo)
		public InternalException(int retcode, string method, string location, string additionalinfo, ProblemReason reason)
			: base(retcode, method, location, additionalinfo)
		{
			_reason = reason;
		}

		/// @sa BaseException::BaseException(Exception exception, string method, string location, string additionalinfo)
		public InternalException(Exception exception, string method, string location, string additionalinfo, ProblemReason reason)
			: base(exception, method, location, additionalinfo)
		{
			// When wrapping another InternalException, its reason takes precedence and the reason
			// argument is ignored.
			if (exception is InternalException)
				_reason = ((InternalException)exception).Reason;
			else
				_reason = reason;
		}
	}
}
