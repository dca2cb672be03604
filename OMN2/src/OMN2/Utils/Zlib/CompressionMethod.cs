namespace OMN2Core.Utils.Zlib
{
	/// <summary>
	/// Compression method. This defines the method of compression 
	/// and the size of the compression window.
	/// </summary>
	public enum CompressionMethod
	{
		/// <summary>
		/// Stored
		/// </summary>
		Stored = 0,

		/// <summary>
		/// Deflated
		/// </summary>
		Deflated = 8,
	}
}
