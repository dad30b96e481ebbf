using System;

namespace DRAVEVIO.Robotics
{
	/// @class MasterRejectException
	/// 
	/// @brief Master Reject exception, RobAPI error code RC_MASTERREJECT
	/// 
	public class MasterRejectException : GeneralException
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
			// Read virtually by the base constructors, so this text becomes part of
			// ExtendedErrorInformation for every instance of the class.
			get { return "DRAVEVIO.Robotics.MasterRejectException"; }
		}

		/// @sa BaseException::BaseException(string message, string method, string location, string additionalinfo)
		public MasterRejectException(string message, string method, string location, string additionalinfo)
			: base(message, method, location, additionalinfo)
		{
		}

		/// @sa BaseException::BaseException(int retcode, string method, string location, string additionalinfo)
		public MasterRejectException(int retcode, string method, string location, string additionalinfo)
			: base(retcode, method, location, additionalinfo)
		{
		}

		/// @sa BaseException::BaseException(Exception exception, string method, string location, string additionalinfo)
		public MasterRejectException(Exception exception, string method, string location, string additionalinfo)
			: base(exception, method, location, additionalinfo)
		{
		}
	}
}
