using System;

namespace DRAVEVIO.Robotics
{
	/// @class ModPosException
	/// 
	/// @brief Modify position exception. 
	/// 
	public class ModPosException : GeneralException
	{
		/// 
		/// <summary>
		/// @brief Describes the problem in a short string.
		/// </summary>
		/// 
		/// @htmlonly<hr>@endhtmlonly
		/// 
		public enum ProblemReason
		{
			/// @brief Wrong execution state.
			IllegalExecutionState, 
			/// @brief Wrong tool active during execution.
			WrongActiveTool, 
			/// @brief Wrong workobject active during execution.
			WrongActiveWorkobject, 
			/// @brief Mechanical unit not within limit.
			MechanicalUnitNotWithinLimit, 
			/// @brief Objects cannot be modified.
			ObjectNotModossible, 
			/// @brief Position cannot be copied.
			IllegalSourcePosition, 
			/// @brief No such symbol in pack.
			NoSuchSymbol, 
			/// @brief Mechanical unit has been deactivated.
			MechanicalUnitDeactivated, 
			/// @brief No TCP robot active.
			NoTCPRobotActive,
		}
		/// <summary>
		/// Not passed to the base, so the reason never appears in Message or ToString; callers must
		/// read Reason themselves.
		/// </summary>
		private ProblemReason _reason;
		/// <summary>
		/// May be null; no constructor checks it before storing.
		/// </summary>
		private string _taskname;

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
			// Read virtually during base construction, so it is already present in
			// ExtendedErrorInformation by the time the reason and task name are assigned.
			get { return "DRAVEVIO.Robotics.ModPosException"; }
		}

		/// 
		/// <summary>
		/// @brief Constructor with message, method, location, reason, taskname, additionalinfo parameter.
		/// </summary>
		/// 
		/// <param name="message">[string][IN] A good description on what went wrong</param>
		/// <param name="method">[string][IN] Current execution method when error occur</param>
		/// <param name="location">[string][IN] Class or mod when error occur</param>
		/// <param name="reason">[ProblemReason][IN] What kind of problem was it</param>
		/// <param name="taskname">[string][IN] The name of the RAPID task</param>
		/// <param name="additionalinfo">[string][IN] Additional info</param>
		/// 
		/// <returns>None</returns>
		///
		/// @htmlonly<hr>@endhtmlonly			
		/// 
		/// @examp
		/// @code
		/// ..........................<i> Example </i>..............................................
		/// Dim exc As New ModPosException("Execution failed", "MyMeth", "MyClass", _
		///	                 ModPosException.ProblemReason.IllegalExecutionState, "TestTask3", "My info")
		///	..... Do your work
		///	
		///	..... Then throw the exception.
		///	Throw exc
		/// @endcode
		///		
		/// @htmlonly<hr>@endhtmlonly			
		///	@see BaseException::BaseException 
		public ModPosException(string message, string method, string location, ProblemReason reason, string taskname, string additionalinfo)
			: base(message, method, location, additionalinfo)
		{
			// Assigned after the base constructor returns. The base formatting therefore cannot
			// include the reason or the task name.
			_reason = reason;
			// Kept only for the TaskName property; it is not part of any message text.
			_taskname = taskname;
		}

		/// 
		/// <summary>
		/// @brief Constructor with retcode, method, location, reason, taskname, additionalinfo parameter.
		/// </summary>
		/// 
		/// <param name="retcode">[int][IN] RobAPI return code</param>
		/// <param name="method">[string][IN] Current execution method when error occur</param>
		/// <param name="location">[string][IN] Class or mod when error occur</param>
		/// <param name="reason">[ProblemReason][IN] What kind of problem was it</param>
		/// <param name="taskname">[string][IN] The name of the RAPID task</param>
		/// <param name="additionalinfo">[string][IN] Additional info</param>
		/// 
		/// <returns>None</returns>
		///
		/// @htmlonly<hr>@endhtmlonly			
		/// 
		/// @examp
		/// @code
		/// ..........................<i> Example </i>..............................................
		/// Dim exc As New ModPosException(401001, "MyMeth", "MyClass", _
		///	                 ModPosException.ProblemReason.IllegalExecutionState, "TestTask3", "My info")
		///	..... Do your work
		///		
		///	..... Then throw the exception.
		///	Throw exc
		/// @endcode
		///		
		/// @htmlonly<hr>@endhtmlonly			
		///	@see BaseException::BaseException 
		public ModPosException(int retcode, string method, string location, ProblemReason reason, string taskname, string additionalinfo)
			: base(retcode, method, location, additionalinfo)
		{
			// The retcode goes to the base, where Message resolves it natively. Reason and task
			// name are stored separately.
			_reason = reason;
			// Not validated; an empty or null task name is stored exactly as given.
			_taskname = taskname;
		}

		/// 
		/// <summary>
		/// @brief Constructor with system exception class, method, location, reason, taskname, additionalinfo parameter.
		/// </summary>
		/// 
		/// <param name="exception">[Exception][IN] The .Net exception causing this error</param>
		/// <param name="method">[string][IN] Current execution method when error occur</param>
		/// <param name="location">[string][IN] Class or mod when error occur</param>
		/// <param name="reason">[ProblemReason][IN] What kind of problem was it</param>
		/// <param name="taskname">[string][IN] The name of the RAPID task</param>
		/// <param name="additionalinfo">[string][IN] Additional info</param>
		/// 
		/// <returns>None</returns>
		///
		/// @htmlonly<hr>@endhtmlonly			
		/// 
		/// @examp
		/// @code
		/// ..........................<i> Example </i>..............................................
		/// Dim exc As New ModPosException(ex, "MyMeth", "MyClass",  _
		///	                 ModPosException.ProblemReason.IllegalExecutionState, "TestTask3", "My info")
		///	..... Do your work.
		///		
		///	..... Then throw it.
		///	Throw exc
		/// @endcode
		///		
		/// @htmlonly<hr>@endhtmlonly			
		///	@see BaseException::BaseException 
		public ModPosException(Exception exception, string method, string location, ProblemReason reason, string taskname, string additionalinfo)
			: base(exception, method, location, additionalinfo)
		{
			// Unlike InternalException, the given reason is always used, even when the wrapped
			// exception is a ModPosException.
			_reason = reason;
			// Stored as given; none of the base's message text includes it.
			_taskname = taskname;
		}

		/// 
		/// <summary>
		/// @brief Get exception reason
		/// </summary>
		/// 
		/// <returns>The reason of the problem</returns>
		///
		/// @htmlonly<hr>@endhtmlonly
		/// 
		public ProblemReason Reason
		{
			// Defaults to IllegalExecutionState, the first member, only if a constructor were to
			// skip the assignment.
			get { return _reason; }
		}

		/// 
		/// <summary>
		/// @brief Get the RAPID task name
		/// </summary>
		/// 
		/// <returns> Name of the RAPID task</returns>
		///
		/// @htmlonly<hr>@endhtmlonly
		/// 
		public string TaskName
		{
			// Returns whatever was passed in, including null.
			get { return _taskname; }
		}
	}
}
