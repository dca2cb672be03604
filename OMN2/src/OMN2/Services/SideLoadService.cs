/*
 * Runs a TCP file server. Init binds a listener to an address, port and packages folder, and
 * StartServer starts it along with a background accept loop. Each accepted connection is handed to
 * a ClientHandler on its own thread. StopServer clears the loop flag, aborts the accept thread and
 * stops the listener.
 */
using System;
using System.Net.Sockets;
using System.Net;

namespace OMN2.Services
{
	public class SideLoadService
	{
		public SideLoadService ()
		{
		}

		TcpListener serverSocket;
		IPAddress ipAddress;
		int port_number;
		TcpClient clientSocket;
		bool runFlag;
		private System.Threading.Thread thread;
		private string packagesFolder;

		public void Init (IPAddress ipAddress, int port_number, string packagesFolder)
		{
			this.packagesFolder = packagesFolder;
			this.ipAddress = ipAddress;
			this.port_number = port_number;
			serverSocket = new TcpListener (ipAddress, port_number);
		}

		public void StartServer ()
		{
			// Init must come first, since until then serverSocket is null.
			serverSocket.Start ();
			Console.WriteLine (" >> Server Started");
			thread = new System.Threading.Thread (takeClientRequest);
			thread.Start ();
		}

		private void takeClientRequest ()
		{
			//Allow server to take connection requests untill runFlag is false..
			runFlag = true;
			int counter = 0;
			while (runFlag) {
				// The counter only numbers requests in the log.
				counter += 1;
				TcpClient lClientSocket = null;
				//Accept a connection request and get a TCPClient..
				lClientSocket = serverSocket.AcceptTcpClient ();
				//Handle tcpclient in new thread..
				Console.WriteLine (" >> Request No:" + Convert.ToString (counter) + " arrieved..");
				var lThread = new System.Threading.Thread (serveRequest);
				lThread.Start (lClientSocket);
			}
		}

		private void serveRequest (object clientSock)
		{
			//Convert argument back to TcpClient type..
			TcpClient inClientSocket = (TcpClient)clientSock;
			var ch = new ClientHandler ();
			ch.startSideload (inClientSocket, packagesFolder);
		}

		public void StopServer ()
		{
			runFlag = false;
			if (thread != null) {
				thread.Abort ();
			}
			if (clientSocket != null) {
				clientSocket.Close ();
			}
			if (serverSocket != null) {
				serverSocket.Stop ();
			}
			Console.WriteLine (" >> exit server");
		}
	}
}
