using System;

namespace DRAVEVIO.Robotics
{
	/// @class ExecutionStateException
	/// 
	/// @brief Exception caused by an in correct execution state
	/// 
	public class ExecutionStateException : GeneralException
	{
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
			// The base constructor calls this override while building ExtendedErrorInformation,
			// which makes this text part of all traced output for the class.
			get { return "DRAVEVIO.Robotics.ExecutionStateException"; }
		}

		/// @sa BaseException::BaseException(string message, string method, string location, string additionalinfo)
		public ExecutionStateException(string message, string method, string location, string additionalinfo)
			: base(message, method, location, additionalinfo)
		{
		}

		/// @sa BaseException::BaseException(int retcode, string method, string location, string additionalinfo)
		public ExecutionStateException(int retcode, string method, string location, string additionalinfo)
			: base(retcode, method, location, additionalinfo)
		{
		}

		/// @sa BaseException::BaseException(Exception exception, string method, string location, string additionalinfo)
		public ExecutionStateException(Exception exception, string method, string location, string additionalinfo)
			: base(exception, method, location, additionalinfo)
		{
		}
	}
}
