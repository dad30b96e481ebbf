using System;

namespace DRAVEVIO.Robotics
{
	/// @class InvalidUrlException
	/// 
	/// @brief Invalid Url exception.
	/// 
	public class InvalidUrlException : GeneralException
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
			// This text is built into ExtendedErrorInformation at construction, so changing it
			// changes logged output.
			get { return "DRAVEVIO.Robotics.InvalidUrlException"; }
		}

		/// @sa BaseException::BaseException(string message, string method, string location, string additionalinfo)
		public InvalidUrlException(string message, string method, string location, string additionalinfo)
			: base(message, method, location, additionalinfo)
		{
		}

		/// @sa BaseException::BaseException(int retcode, string method, string location, string additionalinfo)
		public InvalidUrlException(int retcode, string method, string location, string additionalinfo)
			: base(retcode, method, location, additionalinfo)
		{
		}

		/// @sa BaseException::BaseException(Exception exception, string method, string location, string additionalinfo)
		public InvalidUrlException(Exception exception, string method, string location, string additionalinfo)
			: base(exception, method, location, additionalinfo)
		{
		}
	}
}
