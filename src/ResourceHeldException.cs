using System;

namespace DRAVEVIO.Robotics
{
	/// @class ResourceHeldException
	/// 
	/// @brief Resource Held exception, RobAPI error code RC_RESOURCEHELD
	/// 
	public class ResourceHeldException : GeneralException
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
			// ExtendedErrorInformation. It identifies the class in ToString output.
			get { return "DRAVEVIO.Robotics.ResourceHeldException"; }
		}

		/// @sa BaseException::BaseException(string message, string method, string location, string additionalinfo)
		public ResourceHeldException(string message, string method, string location, string additionalinfo)
			: base(message, method, location, additionalinfo)
		{
		}

		/// @sa BaseException::BaseException(int retcode, string method, string location, string additionalinfo)
		public ResourceHeldException(int retcode, string method, string location, string additionalinfo)
			: base(retcode, method, location, additionalinfo)
		{
		}

		/// @sa BaseException::BaseException(Exception exception, string method, string location, string additionalinfo)
		public ResourceHeldException(Exception exception, string method, string location, string additionalinfo)
			: base(exception, method, location, additionalinfo)
		{
		}
	}
}
