namespace OMN2.ViewModels
{
	// ReSharper disable InconsistentNaming
	/// <summary>
	/// Represents annotation constants for conditions.
	/// See ASP.NET MVC AssertionCondition.cs for details.
	/// </summary>
	public enum AssertionConditionType
	{
		/// <summary>
		/// Constant value <c>true</c> is known to be passed to parameter
		/// </summary>
		IS_TRUE = 0,

		/// <summary>
		/// Constant value <c>false</c> is known to be passed to parameter
		/// </summary>
		IS_FALSE = 1,

		/// <summary>
		/// Constant value <c>null</c> is known to be passed to parameter
		/// </summary>
		IS_NULL = 2,

		/// <summary>
		/// Any value other than null is known to be passed to parameter
		/// </summary>
		IS_NOT_NULL = 3
	}
	// ReSharper restore InconsistentNaming
}
