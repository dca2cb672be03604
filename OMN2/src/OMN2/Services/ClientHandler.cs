/*
 * Serves one TCP connection. It reads a single request line, answers a check request with a
 * boolean, and otherwise sends back the named file from the packages folder as a length-prefixed
 * block. The socket is closed once the request is handled or fails.
 */
using System;
using System.Net.Sockets;
using System.IO;

namespace OMN2.Services
{
	class ClientHandler
	{
		private string packagesFolder;
		private TcpClient clientSocket;

		public void startSideload (TcpClient inClientSocket, string packagesFolder)
		{
			this.clientSocket = inClientSocket;
			this.packagesFolder = packagesFolder;
			handleRequest ();
		}

		private void handleRequest ()
		{
			string line = null;
			try {
				NetworkStream networkStream = clientSocket.GetStream ();
				StreamReader streamReader = new StreamReader (networkStream);
				BinaryWriter br = new BinaryWriter (networkStream);
				line = streamReader.ReadLine();
				// If the client closes before sending a line, the line is null and this throws;
				// the catch logs it and finally closes the socket.
				if (line.Equals ("LoginSignin request")) {
					//Check if it is a "LoginSignin request" request
					respondTestRequest (networkStream);
				} else {
					string fileSniplet = packagesFolder + line;
					if (IsInsidePackagesFolder (fileSniplet) && File.Exists (fileSniplet)) {
						var data = File.ReadAllBytes (fileSniplet);
						// BinaryWriter writes the length as a four-byte little-endian int, so a
						// 1200-byte file goes out as 4 bytes then 1200. A lone zero means the file
						// was not found or lies outside the folder.
						br.Write (data.Length);
						br.Write (data);
					} else {
						br.Write (0);
					}
					br.Flush ();
				}
				networkStream.Close ();
			} catch (Exception ex) { 
				Console.WriteLine (" >> " + ex.ToString ()); 
			} finally {
				clientSocket.Close ();
			}
		}

		private bool IsInsidePackagesFolder (string path)
		{
			try {
				string root = Path.GetFullPath (string.IsNullOrEmpty (packagesFolder) ? "." : packagesFolder);
				if (!root.EndsWith (Path.DirectorySeparatorChar.ToString (), StringComparison.Ordinal)) {
					root += Path.DirectorySeparatorChar;
				}
				// Both paths are resolved before comparing, and the root gets a trailing separator
				// so /data/pkg2/x cannot match /data/pkg/. Example: with root /data/pkg/, the line
				// ../x resolves to /data/x and is refused. The comparison is ordinal, so case must
				// match.
				return Path.GetFullPath (path).StartsWith (root, StringComparison.Ordinal);
			} catch (Exception) {
				return false;
			}
		}

		public void respondTestRequest (NetworkStream networkStream)
		{
			try {
				BinaryWriter bwriter = new BinaryWriter (networkStream);
				bwriter.Write (true);
				Console.WriteLine (" >> "+"LoginSignin request served..");
			} catch (Exception ex) {
				Console.WriteLine (" >> " + ex.ToString ());
			}
		}
	}
}
