using System;

namespace OMN2.ViewModels
{
	/// <summary>
	/// Represents different usage types for collections.
	/// Is part of R# implicit annotations system.
	/// 
	/// See ASP.NET MVC Annotations.cs
	/// </summary>
	[Flags]
	public enum CollectionAccessType {
		/// <summary>
		/// No sepcial access type
		/// </summary>
		None    = 0x0,
		
		Read    = 0x1,
		
		ModifyExistingContent = 0x2,
		
		UpdatedContent = 0x6
	}
}
