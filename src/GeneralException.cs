using System;

namespace DRAVEVIO.Robotics
{
	/// @class GeneralException
	/// 
	/// @brief Contains all general exceptions.
	/// 
	public class GeneralException : BaseException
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
            // Callers tell exception kinds apart by this text, and it appears in
            // ExtendedErrorInformation.
            get { return "DRAVEVIO.Robotics.GeneralException"; }
        }

		/// <summary>
		/// Message-only form; it carries no code, so IsHResultValid is false.
		/// </summary>
		public GeneralException(string message, string method, string location, string additionalinfo)
			: base(message, method, location, additionalinfo)
		{
		}

		/// <summary>
		/// Return-code form; Message is looked up natively from retcode.
		/// </summary>
		public GeneralException(int retcode, string method, string location, string additionalinfo)
			: base(retcode, method, location, additionalinfo)
		{
		}

		/// <summary>
		/// Wrapping form; the code carries over only from a BaseException.
		/// </summary>
		public GeneralException(Exception exception, string method, string location, string additionalinfo)
			: base(exception, method, location, additionalinfo)
		{
		}
	}
}
