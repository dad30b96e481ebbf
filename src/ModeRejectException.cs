using System;

namespace DRAVEVIO.Robotics
{
	/// @class ModeRejectException
	/// 
	/// @brief Mode Reject exception, RobAPI error code RC_MODEREJECT
	/// 
	public class ModeRejectException : GeneralException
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
			// Read virtually while the base constructor runs, so this text appears in every
			// ExtendedErrorInformation this class produces.
			get { return "DRAVEVIO.Robotics.ModeRejectException"; }
		}

		/// @sa BaseException::BaseException(string message, string method, string location, string additionalinfo)
		public ModeRejectException(string message, string method, string location, string additionalinfo)
			: base(message, method, location, additionalinfo)
		{
		}

		/// @sa BaseException::BaseException(int retcode, string method, string location, string additionalinfo)
		public ModeRejectException(int retcode, string method, string location, string additionalinfo)
			: base(retcode, method, location, additionalinfo)
		{
		}

		/// @sa BaseException::BaseException(Exception exception, string method, string location, string additionalinfo)
		public ModeRejectException(Exception exception, string method, string location, string additionalinfo)
			: base(exception, method, location, additionalinfo)
		{
		}
	}
}
