using System;

namespace OMN2.ViewModels
{
	/// <summary>
	/// It specifies which form of using a symbol itself, its members or inherited types it marks. See quickfixes on access to marked symbol to find out which form of use was considered as use.
	/// 
	/// See ASP.NET MVC Annotations.cs
	/// </summary>
	[Flags]
	public enum ImplicitUseKindFlags : int {
		/// <summary>
		/// The default
		/// </summary>
		Default = Access | Assign | InstantiatedWithFixedConstructorSignature,
		
		/// <summary>
		/// Access
		/// </summary>
		Access = 0x1,
		
		/// <summary>
		/// Assign
		/// </summary>
		Assign = 0x2,
		
		/// <summary>
		/// Instantiated With Fixed Constructor Signature
		/// </summary>
		InstantiatedWithFixedConstructorSignature = 0x4,
		
		/// <summary>
		/// Instantiated No Fixed Constructor Signature
		/// </summary>
		InstantiatedNoFixedConstructorSignature = 0x8
	}
}
