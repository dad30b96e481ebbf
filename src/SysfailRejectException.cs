using System;

namespace DRAVEVIO.Robotics
{
	/// @class SysfailRejectException
	/// 
	/// @brief SysFail Reject exception, RobAPI error code RC_SYSFAILREJECT
	/// 
	public class SysfailRejectException : GeneralException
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
			// This name goes into ExtendedErrorInformation when the base constructor runs. It
			// identifies the class in ToString output.
			get { return "DRAVEVIO.Robotics.SysfailRejectException"; }
		}

		/// @sa BaseException::BaseException(string message, string method, string location, string additionalinfo)
		public SysfailRejectException(string message, string method, string location, string additionalinfo)
			: base(message, method, location, additionalinfo)
		{
		}
		
		/// @sa BaseException::BaseException(int retcode, string method, string location, string additionalinfo)
		public SysfailRejectException(int retcode, string method, string location, string additionalinfo)
			: base(retcode, method, location, additionalinfo)
		{
		}

		/// @sa BaseException::BaseException(Exception exception, string method, string location, string additionalinfo)
		public SysfailRejectException(Exception exception, string method, string location, string additionalinfo)
			: base(exception, method, location, additionalinfo)
		{
		}
	}
}
