namespace OMN2
{
	[System.CodeDom.Compiler.GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
	[System.Diagnostics.DebuggerNonUserCode]
	internal class Resources
	{
		private static System.Globalization.CultureInfo resourceCulture;

		internal Resources()
		{
		}
	}
}
