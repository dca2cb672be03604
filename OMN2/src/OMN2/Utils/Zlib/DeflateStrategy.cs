namespace OMN2Core.Utils.Zlib
{
	/// <summary>
	/// Deflate strategy. This can be used to give additional
	/// hints to how the data should be compressed, although in
	/// practice it can be difficult to determine the optimal one
	/// without lots of analysis of the data.
	/// </summary>
	public enum DeflateStrategy {
		/// <summary>
		/// Default
		/// </summary>
		Default = 0,
		/// <summary>
		/// Filtered
		/// </summary>
		Filtered = 1,
		/// <summary>
		/// Huffman
		/// </summary>
		HuffmanOnly = 2,
	}
}
