using System;

namespace OMN2.ViewModels
{
	/// <summary>
	/// It specifies which form of using a symbol itself, its members or inherited types it marks. See quickfixes on access to marked symbol to find out which form of use was considered as use.
	/// 
	/// See ASP.NET MVC Annotations.cs
	/// </summary>
	[Flags]
	public enum ImplicitUseTargetFlags : int {
		/// <summary>
		/// Default
		/// </summary>
		Default = Itself,
		
		/// <summary>
		/// Itself
		/// </summary>
		Itself = 1,
		
		/// <summary>
		/// Members
		/// </summary>
		Members = 2,
		
		/// <summary>
		/// With Members
		/// </summary>
		WithMembers = Itself | Members
	}
}
