namespace OMN2Core.Utils.Zlib
{
	/// <summary>
	/// Checksum generator interface.
	/// </summary>
	public interface IChecksum {

		/// <summary>
		/// The current checksum value.
		/// </summary>
		long Value { get; }

		/// <summary>
		/// Resets the checksum to its initial value.
		/// </summary>
		void Reset();
        
		/// <summary>
		/// Updates the checksum with the given byte. Updating a checksum with a byte 
		/// is equivalent to updating it with a byte array consisting of just that byte.
		/// </summary>
		/// <param name="bval">The byte to update the checksum with.</param>
		void Update( int bval );

		/// <summary>
		/// Adds the byte array to the data checksum.
		/// </summary>
		/// <param name="buffer">
		/// The buffer which contains the data
		/// </param>
		void Update( byte[] buffer );
        
		/// <summary>
		/// Adds the byte array to the data checksum.
		/// </summary>
		/// <param name="buf">
		/// The buffer which contains the data
		/// </param>
		/// <param name="off">
		/// The offset in the buffer where the data starts
		/// </param>
		/// <param name="len">
		/// The number of data bytes to update the checksum with.
		/// </param>
		void Update( byte[] buf, int off, int len );
	}
}
