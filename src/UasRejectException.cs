using System;

namespace DRAVEVIO.Robotics
{
	/// @class UasRejectException
	/// 
	/// @brief UAS Reject exception, RobAPI error code RC_UASREJECT
	/// 
	public class UasRejectException : GeneralException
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
			// Read virtually by the base constructors, so it becomes part of
			// ExtendedErrorInformation. It is the identifying label for this class in output.
			get { return "DRAVEVIO.Robotics.UasRejectException"; }
		}

		/// @sa BaseException::BaseException(string message, string method, string location, string additionalinfo)
		public UasRejectException(string message, string method, string location, string additionalinfo)
			: base(message, method, location, additionalinfo)
		{
		}

		/// @sa BaseException::BaseException(int retcode, string method, string location, string additionalinfo)
		public UasRejectException(int retcode, string method, string location, string additionalinfo)
			: base(retcode, method, location, additionalinfo)
		{
		}

		/// @sa BaseException::BaseException(Exception exception, string method, string location, string additionalinfo)
		public UasRejectException(Exception exception, string method, string location, string additionalinfo)
			: base(exception, method, location, additionalinfo)
		{
		}
	}
}
