using System;

namespace DRAVEVIO.Robotics
{
	/// @class RejectException
	/// 
	/// @brief General reject exception, RobAPI error code RC_REJECT
	/// 
	public class RejectException : GeneralException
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
			// Read by the base constructors through the virtual Name, so it is already part of
			// ExtendedErrorInformation when construction ends.
			get { return "DRAVEVIO.Robotics.RejectException"; }
		}

		/// @sa BaseException::BaseException(string message, string method, string location, string additionalinfo)
		public RejectException(string message, string method, string location, string additionalinfo)
			: base(message, method, location, additionalinfo)
		{
		}

		/// @sa BaseException::BaseException(int retcode, string method, string location, string additionalinfo)
		public RejectException(int retcode, string method, string location, string additionalinfo)
			: base(retcode, method, location, additionalinfo)
		{
		}

		/// @sa BaseException::BaseException(Exception exception, string method, string location, string additionalinfo)
		public RejectException(Exception exception, string method, string location, string additionalinfo)
			: base(exception, method, location, additionalinfo)
		{
		}
	}
}
