namespace DRAVEVIO.Robotics
{
	/// @class CfgValueException
	/// 
	/// @brief Config Value Exception
	/// 
	public class CfgValueException : GeneralException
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
			// The base constructor already reads this override, so it appears in the extended
			// information of every instance of this class.
			get { return "DRAVEVIO.Robotics.CfgValueException"; }
		}

		/// @sa BaseException::BaseException(string message, string method, string location, string additionalinfo)
		public CfgValueException(string message, string method, string location, string additionalinfo)
			: base(message, method, location, additionalinfo)
		{
		}

		/// @sa BaseException::BaseException(int retcode, string method, string location, string additionalinfo)
		public CfgValueException(int retcode, string method, string location, string additionalinfo)
			: base(retcode, method, location, additionalinfo)
		{
		}

		/// @sa BaseException::BaseException(Exception exception, string method, string location, string additionalinfo)
		public CfgValueException(System.Exception exception, string method, string location, string additionalinfo)
			: base(exception, method, location, additionalinfo)
		{
		}
	}
}
