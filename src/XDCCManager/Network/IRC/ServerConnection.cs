/*
 * Keeps the program's single IRC server link and drives it from DNS lookup to a registered
 * session. Connect starts a background chain. The chain resolves each configured host name in turn
 * and tries each of its IP addresses. It wraps the socket in SSL when asked, sends NICK and USER,
 * and reads until the end of the message of the day; at that point ChatConnection is opened and,
 * on its success, ConnectionReady fires. Failures usually move on to the next IP or host name,
 * while a server with a single host name (and, past DNS, a single IP) gets ConnectionFailure
 * instead. After registration a write thread batches outgoing lines and a read thread raises
 * MessageReceived. The cancelConnect and disconnectRequested flags, shared under lock(this), stop
 * the chain and keep a deliberate close from being taken for a lost link.
 */
using System;
using System.ComponentModel;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.IO;
using System.Text;
using System.Security.Principal;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Threading;
using XDCCManager.Model.Servers;

namespace XDCCManager.Network.IRC
{
	/// <summary>
	/// Current connection to a server.
	/// </summary>
	public sealed class ServerConnection
	{
		// Clock waits
		private const int ResolutionWaitTime = 0;
		/// <summary>
		/// All four are milliseconds passed to Thread.Sleep on the thread running the attempt. A
		/// failed IP costs FailWaitTime plus ConnectionWaitTime, 1000 + 4000 = 5 s, before the next
		/// IP is tried. ResolutionWaitTime is the pause before the next host name is resolved.
		/// </summary>
		private const int ConnectionWaitTime = 4000;
		private const int FailWaitTime = 1000;
		private const int SuccessWaitTime = 500;

		// Read buffer size
		const int BufferSize = 1024;

		// Regex used to get a numeric suffix of the nick
		private static readonly Regex numericSuffix = new Regex(@"(\d+)$", RegexOptions.Compiled);


		// Current connected server
		XDCCManager.Model.Servers.Server server;

		// Connection streams
		System.IO.Stream serverStream;

		// Cancel connection current attempt
		bool cancelConnect;

		// Disconect requested
		bool disconnectRequested;

		// Dispatchers equeues
		Dispatcher writeDispatcher;
		/// <summary>
		/// writeDispatcher runs on the write thread and serialises every stream write;
		/// readDispatcher runs on the read thread and only delivers MessageReceived. Both are set
		/// by those threads in InitRegistration and nulled by CloseStreamAndDispatchers, in both
		/// cases under lock(this).
		/// </summary>
		Dispatcher readDispatcher;

		// Read buffer
		byte[] readBuffer;
		/// <summary>
		/// Collects bytes across reads and hands back lines, so a message split between two
		/// 1024-byte reads can still be parsed whole. It is cleared whenever the stream is closed.
		/// </summary>
		LineTokenizer readTokenizer;

		// Write buffer
		StringBuilder writeBuffer;
		/// <summary>
		/// Cached delegate to WriteMessage, queued on writeDispatcher by SendMessage and
		/// Disconnect. writeBuffer's maximum capacity of 3000 characters is the batch limit
		/// WriteMessage flushes against.
		/// </summary>
		Action<string> writeMessageDelegate;


		#region Public events

		/// <summary>
		/// ConnectionFailure and ConnectionStateUpdate are raised directly on the worker, DNS and
		/// socket threads running the attempt, and MessageReceived on the read dispatcher thread.
		/// None is marshalled to a UI thread here.
		/// </summary>
		public event EventHandler<ConnectionErrorEventArgs> ConnectionFailure;
		public event EventHandler<ConnectionStateEventArgs> ConnectionStateUpdate;
		public event EventHandler ConnectionReady;
		public event EventHandler<MessageEventArgs> MessageReceived;

		#endregion



		#region Instance

		static ServerConnection()
		{
			// The constructor is private, so Instance is the one object of this type.
			Instance = new ServerConnection();
		}

		private ServerConnection()
		{
			writeMessageDelegate = WriteMessage;

			readBuffer = new byte[BufferSize];
			readTokenizer = new LineTokenizer(2048);
			writeBuffer = new StringBuilder(3000, 3000);
			// ISO-8859-1 maps each byte to one character and back, so any byte stream decodes
			// without loss. The property is read afresh for each decoded line and each flush.
			ConnectionEncoding = Encoding.GetEncoding("ISO-8859-1");
		}

		public static ServerConnection Instance
		{
			get;
			private set;
		}

		#endregion


		#region Public properties

		public bool Connected
		{
			get;
			private set;
		}

		public bool Connecting
		{
			get;
			private set;
		}

		public System.Text.Encoding ConnectionEncoding
		{
			get;
			set;
		}

		public Server Server
		{
			get
			{
				return server;
			}
			set
			{
				// The running chain reads Server.Addresses and Server.Nick on every retry, so the
				// server stays fixed from Connect until the link is closed or the attempt ends.
				if (Connected || Connecting)
					throw new InvalidOperationException("The connection must be closed to change server.");

				server = value;
			}
		}

		#endregion

		#region Connection

		public void Connect()
		{
			if (Connected || Connecting)
				throw new InvalidOperationException("The connection is in progress or established.");

			if (Server == null)
				throw new InvalidOperationException("No server specified.");

			if (Server.Addresses.Count == 0)
				throw new InvalidOperationException("No server address available.");

			if (Server.BotName.Length == 0 || Server.Nick.Length == 0 || Server.Password.Length == 0)
				throw new InvalidOperationException("Server definition is not complete.");


			// Flags from a previous attempt are cleared before the worker starts. Connecting is
			// set synchronously, so a second Connect call fails at once.
			disconnectRequested = false;
			cancelConnect = false;
			Connecting = true;
			this.OnConnectionStateUpdate(new ConnectionStateEventArgs(ConnectionStateEventArgs.ConnectionState.Idle));

			// This state object travels through every async callback; it starts at the first host
			// name, with no IPs resolved yet.
			ConnectionAttemptState state = new ConnectionAttemptState();
			state.ServerAddressIndex = 0;
			state.ServerAddress = Server.Addresses[0];
			
			BackgroundWorker worker = new BackgroundWorker();
			worker.DoWork += delegate(object sender, DoWorkEventArgs args)
				{
					// DoWork runs on a thread-pool thread, so Connect returns immediately and the
					// whole chain of resolution, connection and registration runs off the caller's
					// thread.
					Thread.Sleep(ServerConnection.SuccessWaitTime);
					ResolveAddress(state);
				};
			worker.RunWorkerAsync();
		}

		public void CancelConnect()
		{
			// Only sets the flag. The chain notices it at its next IsCanceled check, which raises
			// the failure; the step that holds a socket or stream then closes it.
			if (Connecting)
			{
				lock (this)
				{
					cancelConnect = true;
				}
			}
		}

		public void Disconnect()
		{
			// Allowed only once Connected is set and no attempt is running; during an attempt
			// CancelConnect is the way out.
			if (!Connected || Connecting)
				throw new InvalidOperationException("No connection is established");

			lock (this)
			{
				// Set first so that the read errors caused by closing the stream below end the
				// read loop quietly, instead of reporting a failure and reconnecting.
				this.disconnectRequested = true;
				// Write QUIT message
				ChatConnection.Instance.Close();
				if (this.writeDispatcher != null)
				{
					// QUIT is queued and then a flush, both at Send priority, so they run in that
					// order ahead of lower-priority work. The wait of up to 10 seconds lets the
					// line reach the server before the stream closes. This happens inside
					// lock(this), so SendMessage callers block meanwhile.
					this.writeDispatcher.BeginInvoke(this.writeMessageDelegate, DispatcherPriority.Send, IRCEngine.Message.BuildQuitMessage("Disconnect"));
					DispatcherOperation writeOperation = this.writeDispatcher.BeginInvoke(new Action(() => this.WriteToStream()), DispatcherPriority.Send);
					writeOperation.Wait(TimeSpan.FromSeconds(10));
				}
				
				this.CloseStreamAndDispatchers();
			}

			Connected = false;
		}

		#endregion

		#region DNS Resolution
		
		private void ResolveAddress(ConnectionAttemptState state)
		{
			
			// Update the state for the address processing state
			state.AddressIndex = -1;
			state.Addresses = null;
			this.OnConnectionStateUpdate(new ConnectionStateEventArgs(ConnectionStateEventArgs.ConnectionState.AddressResolving, state.ServerAddress));

			// Check is user canceled the connection
			if (IsCanceled())
				return;

			// Do an async resolution of the address name
			bool error = true;
			try
			{
				// The lookup completes in ResolveAddressCallback on another thread. error stays
				// true only when BeginGetHostAddresses throws synchronously, for example on a
				// malformed host name.
				Dns.BeginGetHostAddresses(state.ServerAddress.Hostname, ResolveAddressCallback, state);
				error = false;
			}
			catch (SocketException ex)
			{
				// With one host name there is nothing else to try, so the attempt ends; otherwise
				// the error falls through to the retry below.
				if (Server.Addresses.Count == 1)
				{
					OnConnectionFailure(String.Format("Unable to resolve the server address.\nMessage is {0}",ex.Message));
					Connecting = false;
					return;
				}
			}
			catch (ArgumentException ex)
			{
				if (Server.Addresses.Count == 1)
				{
					OnConnectionFailure(String.Format("The specified server address is invalid.\nMessage is {0}",ex.Message));
					Connecting = false;
					return;
				}
			}

			if (error)
			{
				this.OnConnectionStateUpdate(new ConnectionStateEventArgs(ConnectionStateEventArgs.ConnectionState.AddressResolutionFail, state.ServerAddress));
				Thread.Sleep(ServerConnection.FailWaitTime);
				// Moves on to the next host name. This recursion on the same thread goes round the
				// list until a host resolves or the user cancels.
				ResolveNextAddress(state);
			}
		}

		private void ResolveNextAddress(ConnectionAttemptState state)
		{
			// Check is user canceled the connection
			if (IsCanceled())
				return;

			state.ServerAddressIndex++;
			// Wraps round: with three host names the indexes run 0, 1, 2, 0, ..., so a multi-host
			// server keeps retrying with no limit.
			if (state.ServerAddressIndex >= Server.Addresses.Count)
				state.ServerAddressIndex = 0;

			state.ServerAddress = Server.Addresses[state.ServerAddressIndex];
			Thread.Sleep(ResolutionWaitTime);
			ResolveAddress(state);
		}

		private void ResolveAddressCallback(IAsyncResult result)
		{
			// Retreive the state
			ConnectionAttemptState state = result.AsyncState as ConnectionAttemptState;
			IPAddress[] response;
			try
			{
				// EndGetHostAddresses rethrows the lookup error here on the callback thread. The
				// same single-host rule as in ResolveAddress then decides between giving up and
				// moving on.
				response = Dns.EndGetHostAddresses(result);
			}
			catch (SocketException ex)
			{
				if (Server.Addresses.Count == 1)
				{
					OnConnectionFailure(String.Format("Unable to resolve the server address.\nMessage is {0}", ex.Message));
					Connecting = false;
					return;
				}
				this.OnConnectionStateUpdate(new ConnectionStateEventArgs(ConnectionStateEventArgs.ConnectionState.AddressResolutionFail, state.ServerAddress));
				Thread.Sleep(ServerConnection.FailWaitTime);
				ResolveNextAddress(state);
				return;
			}

			// Check is user canceled the connection
			if (IsCanceled())
				return;

			// Check for empty resolution response
			if (response.Length == 0 && Server.Addresses.Count == 1)
			{
				OnConnectionFailure("Could not resolve the only server address to an IP address.");
				Connecting = false;
				return;
			}

			// Update the state and continue the connection
			this.OnConnectionStateUpdate(new ConnectionStateEventArgs(ConnectionStateEventArgs.ConnectionState.AddressResolved, state.ServerAddress, response));
			// An empty result on a multi-host server still reaches Connect. There AddressIndex 0
			// >= length 0, so it moves straight to the next host name.
			state.Addresses = response;
			state.AddressIndex = 0;

			Thread.Sleep(SuccessWaitTime);
			Connect(state);
		}

		#endregion

		#region Connection

		private void Connect(ConnectionAttemptState state)
		{
			// If we try to connect to all IP possible, resolve the next address
			if (state.AddressIndex >= state.Addresses.Length)
			{
				// Every IP of this host name has been tried (for example index 2 with two
				// addresses), so resolution starts over with the next host name.
				ResolveNextAddress(state);
				return;
			}

			// Check is user canceled the connection
			if (IsCanceled())
				return;

			this.OnConnectionStateUpdate(new ConnectionStateEventArgs(ConnectionStateEventArgs.ConnectionState.ServerConnecting, state.ServerAddress, state.Addresses[state.AddressIndex]));

			// Start connection
			Socket socket = new Socket(state.Addresses[state.AddressIndex].AddressFamily, SocketType.Stream, ProtocolType.Tcp);
			// Kept in the state because ConnectCallback must call EndConnect on this same socket.
			state.Socket = socket;
			try
			{
				socket.BeginConnect(new IPEndPoint(state.Addresses[state.AddressIndex], state.ServerAddress.Port), ConnectCallback, state);
			}
			catch (SocketException ex)
			{
				// Giving up needs both a single host name and a single IP. Otherwise the next IP
				// is tried, and after the last IP the next host name.
				if (state.Addresses.Length == 1 && Server.Addresses.Count == 1)
				{
					OnConnectionFailure("An error happend while trying to connect.\nMessage: "+ex.Message);
					Connecting = false;
					return;
				}
				this.OnConnectionStateUpdate(new ConnectionStateEventArgs(ConnectionStateEventArgs.ConnectionState.ServerConnectFail, state.ServerAddress, state.Addresses[state.AddressIndex]));
				Thread.Sleep(ServerConnection.FailWaitTime);
				ConnectNext(state);
				return;
			}
		}

		private void ConnectNext(ConnectionAttemptState state)
		{
			// Check is user canceled the connection
			if (IsCanceled())
				return;

			state.AddressIndex++;
			// Applied before every further IP, after the FailWaitTime the caller has already
			// slept.
			Thread.Sleep(ConnectionWaitTime);
			Connect(state);
		}

		private void ConnectCallback(IAsyncResult result)
		{
			// Retrieve the state
			ConnectionAttemptState state = result.AsyncState as ConnectionAttemptState;

			// Check if connection succeeded
			try
			{
				// A refused or unreachable connection is rethrown here as SocketException.
				state.Socket.EndConnect(result);
			}
			catch (SocketException ex)
			{
				if (state.Addresses.Length == 1 && Server.Addresses.Count == 1)
				{
					OnConnectionFailure("An error happend while trying to connect.\nMessage: "+ex.Message);
					Connecting = false;
					return;
				}
				this.OnConnectionStateUpdate(new ConnectionStateEventArgs(ConnectionStateEventArgs.ConnectionState.ServerConnectFail, state.ServerAddress, state.Addresses[state.AddressIndex]));
				Thread.Sleep(ServerConnection.FailWaitTime);
				ConnectNext(state);
				return;
			}

			// Check is user canceled the connection
			if (IsCanceled())
			{
				// No stream owns the socket yet, so it is closed directly.
				state.Socket.Close();
				return;
			}

			if (state.ServerAddress.Ssl == false)
			{
				// No ssl required, use the socket stream directly
				this.OnConnectionStateUpdate(new ConnectionStateEventArgs(ConnectionStateEventArgs.ConnectionState.ServerConnected, state.ServerAddress, state.Addresses[state.AddressIndex]));
				// The NetworkStream owns the socket, so closing serverStream later closes the
				// socket too.
				this.serverStream = new NetworkStream(state.Socket, true);
				Thread.Sleep(SuccessWaitTime);
				InitRegistration(state);
			}
			else
			{
				// Do an SSL handshake
				NegotiateSsl(state);
			}
		}

		private void NegotiateSsl(ConnectionAttemptState state)
		{
			// Check is user canceled the connection
			if (IsCanceled())
			{
				state.Socket.Close();
				return;
			}

			this.OnConnectionStateUpdate(new ConnectionStateEventArgs(ConnectionStateEventArgs.ConnectionState.SslNegotiating, state.ServerAddress, state.Addresses[state.AddressIndex]));
			// leaveInnerStreamOpen is false, so closing the SslStream also closes the
			// NetworkStream and through it the socket.
			SslStream sslStream = new SslStream(new NetworkStream(state.Socket, true), false);

			SslAttemptState sslState = new SslAttemptState();
			sslState.State = state;
			sslState.Stream = sslStream;

			try
			{
				// No client certificates and no revocation check; the hostname is the name the
				// server certificate is matched against. The system picks the protocol version.
				sslStream.BeginAuthenticateAsClient(state.ServerAddress.Hostname, null, SslProtocols.None, false, NegotiateSslCallback, sslState);
			}
			catch (AuthenticationException ex)
			{
				sslStream.Close();

				if (state.Addresses.Length == 1 && Server.Addresses.Count == 1)
				{
					OnConnectionFailure("An error happend while negotiating SSL.\nMessage: " + ex.Message);
					Connecting = false;
					return;
				}
				this.OnConnectionStateUpdate(new ConnectionStateEventArgs(ConnectionStateEventArgs.ConnectionState.SslNegotiationFailed, state.ServerAddress, state.Addresses[state.AddressIndex]));
				Thread.Sleep(ServerConnection.FailWaitTime);
				ConnectNext(state);
			}
		}

		private void NegotiateSslCallback(IAsyncResult result)
		{
			// Get the context
			SslAttemptState sslState = result.AsyncState as SslAttemptState;

			// End SSL negotiation
			try
			{
				// Certificate and handshake errors surface here as AuthenticationException. They
				// follow the same give-up or next-IP rule as plain connection errors.
				sslState.Stream.EndAuthenticateAsClient(result);
			}
			catch (AuthenticationException ex)
			{
				sslState.Stream.Close();
				if (sslState.State.Addresses.Length == 1 && Server.Addresses.Count == 1)
				{
					OnConnectionFailure("An error happend while negotiating SSL.\nMessage: " + ex.Message);
					Connecting = false;
					return;
				}
				this.OnConnectionStateUpdate(new ConnectionStateEventArgs(ConnectionStateEventArgs.ConnectionState.SslNegotiationFailed, sslState.State.ServerAddress, sslState.State.Addresses[sslState.State.AddressIndex]));
				Thread.Sleep(ServerConnection.FailWaitTime);
				ConnectNext(sslState.State);
				return;
			}

			this.OnConnectionStateUpdate(new ConnectionStateEventArgs(ConnectionStateEventArgs.ConnectionState.ServerConnected, sslState.State.ServerAddress, sslState.State.Addresses[sslState.State.AddressIndex]));
			// From here serverStream is the encrypted stream. Unlike the plain path, there is no
			// SuccessWaitTime pause before registration.
			this.serverStream = sslState.Stream;
			InitRegistration(sslState.State);
		}

		private void InitRegistration(ConnectionAttemptState state)
		{
			// Check is user canceled the connection
			if (IsCanceled())
			{
				serverStream.Close();
				return;
			}

			// Drops anything left from an earlier link, so the first flush carries only the new
			// registration.
			this.writeBuffer.Length = 0;
			
			// Start read thread
			Thread readThread = new Thread(new ThreadStart(delegate()
				{
					Thread.CurrentThread.IsBackground = true;
					lock (this)
					{
						// Each thread captures its own Dispatcher and then runs its loop until
						// CloseStreamAndDispatchers queues a shutdown. IsBackground lets the
						// process exit while they run.
						readDispatcher = System.Windows.Threading.Dispatcher.CurrentDispatcher;
					}

					System.Windows.Threading.Dispatcher.Run();
				}));
			readThread.Start();

			// Start write thread
			Thread writeThread = new Thread(new ThreadStart(delegate()
				{
					Thread.CurrentThread.IsBackground = true;
					lock (this)
					{
						writeDispatcher = System.Windows.Threading.Dispatcher.CurrentDispatcher;
					}
					// DispatcherInactive fires each time the write queue runs empty, so lines
					// queued together go out as one write. The handler is removed once the loop
					// ends.
					System.Windows.Threading.Dispatcher.CurrentDispatcher.Hooks.DispatcherInactive += new EventHandler(WriteHooks_DispatcherInactive);
					System.Windows.Threading.Dispatcher.Run();
					System.Windows.Threading.Dispatcher.CurrentDispatcher.Hooks.DispatcherInactive -= new EventHandler(WriteHooks_DispatcherInactive);
				}));
			writeThread.Start();

			// Write the registration message
			RegistrationState regState = new RegistrationState();
			regState.State = state;
			regState.Step = RegistrationState.RegistrationStep.Start;

			// Keeps the account part after the backslash of a DOMAIN\account name. For HOST\alpha
			// beta, the USER line gets user name alpha (first word, lower case) and real name
			// alpha beta.
			string sUserName = WindowsIdentity.GetCurrent().Name.Split(new char[]{'\\'})[1];

			// Waits until the new threads have set their dispatchers; SendMessage drops messages
			// while writeDispatcher is still null, and received lines go to readDispatcher.
			SpinWait.SpinUntil(delegate() { lock (this) { return readDispatcher != null && writeDispatcher != null; } });
			// Sends the configured nick; if it is taken, ParseMessage retries with a numeric
			// suffix.
			SendMessage(IRCEngine.Message.BuildNickMessage(Server.Nick));
			SendMessage(IRCEngine.Message.BuildUserMessage(sUserName.Split(new char[] {' '})[0].ToLower(), 8, sUserName));
			regState.Step = RegistrationState.RegistrationStep.RegistrationSent;

			// Starts the read loop: Read and ReadCallback call each other until the stream fails,
			// registration fails or the user cancels.
			Read(regState);
		}

		private void Read(RegistrationState regState)
		{
			// Check is user canceled the connection
			if (IsCanceled())
			{
				CloseStreamAndDispatchers();
				return;
			}

			try
			{
				// Read from stream
				serverStream.BeginRead(readBuffer, 0, readBuffer.Length, ReadCallback, regState);
			}
			catch (IOException ex)
			{
				// Errors while a cancel or Disconnect is closing the stream are expected and end
				// the loop silently.
				lock (this)
				{
					if (this.cancelConnect || this.disconnectRequested)
						return;
				}

				// Any other failure tears down both threads and the stream and reconnects to the
				// next IP of the current host name. This also happens after registration has
				// completed.
				CloseStreamAndDispatchers();
				this.OnConnectionStateUpdate(new ConnectionStateEventArgs(ConnectionStateEventArgs.ConnectionState.IOError, ex));
				Thread.Sleep(ServerConnection.FailWaitTime);
				ConnectNext(regState.State);
			}
			// A closed SslStream throws ObjectDisposedException where a cleared one throws this.
			catch (Exception ex) when (ex is NullReferenceException || ex is ObjectDisposedException)
			{
				lock (this)
				{
					if (this.cancelConnect || this.disconnectRequested)
						return;
				}

				CloseStreamAndDispatchers();
				this.OnConnectionStateUpdate(new ConnectionStateEventArgs(ConnectionStateEventArgs.ConnectionState.Disconnected));
				Thread.Sleep(ServerConnection.FailWaitTime);
				ConnectNext(regState.State);
			}
		}

		private void CloseStreamAndDispatchers()
		{
			lock (this)
			{
				// Shutdown is queued, not waited for, so the threads may still finish their
				// current item. The fields are nulled at once, so SendMessage stops queuing and a
				// later InitRegistration waits for fresh dispatchers.
				if (this.readDispatcher != null)
				{
					this.readDispatcher.BeginInvokeShutdown(DispatcherPriority.Send);
					this.readDispatcher = null;
				}
				if (this.writeDispatcher != null)
				{
					this.writeDispatcher.BeginInvokeShutdown(DispatcherPriority.Send);
					this.writeDispatcher = null;
				}

				if (this.serverStream != null)
				{
					serverStream.Close();
					this.serverStream = null;
				}
				// The chat, or the wait for the bot's offer, ends with the link it was asked on.
				ChatConnection.Instance.Close();
				// Clears pending output and partial input so nothing from this link leaks into the
				// next one.
				this.writeBuffer.Length = 0;
				readTokenizer.Clear();
			}
		}

		private void ReadCallback(IAsyncResult result)
		{
			// Restore state
			RegistrationState state = result.AsyncState as RegistrationState;

			// End Read
			int read = 0;
			try
			{
				// End read from stream; no bytes means the server closed the connection, which is
				// reported as a lost connection.
				read = serverStream.EndRead(result);
				if (read == 0)
					throw new EndOfStreamException();
			}
			catch (IOException ex)
			{
				lock (this)
				{
					if (this.cancelConnect || this.disconnectRequested)
						return;
				}

				CloseStreamAndDispatchers();
				this.OnConnectionStateUpdate(new ConnectionStateEventArgs(ConnectionStateEventArgs.ConnectionState.IOError, ex));
				Thread.Sleep(ServerConnection.FailWaitTime);
				ConnectNext(state.State);
				return;
			}
			// A closed SslStream throws ObjectDisposedException where a cleared one throws this.
			catch (Exception ex) when (ex is NullReferenceException || ex is ObjectDisposedException)
			{
				lock (this)
				{
					if (this.cancelConnect || this.disconnectRequested)
						return;
				}

				CloseStreamAndDispatchers();
				this.OnConnectionStateUpdate(new ConnectionStateEventArgs(ConnectionStateEventArgs.ConnectionState.Disconnected));
				Thread.Sleep(ServerConnection.FailWaitTime);
				ConnectNext(state.State);
				return;
			}

			// Check is user canceled the connection
			if (IsCanceled())
			{
				CloseStreamAndDispatchers();
				return;
			}

			// Process read buffer
			ExtractMessages(read, state);
			// A fatal reply such as an invalid nick has already closed everything, so the loop
			// must not read again.
			if (state.Step == RegistrationState.RegistrationStep.Fail)
				return;

			// Read from the stream again
			Read(state);
		}

		private void ExtractMessages(int read, RegistrationState state)
		{
			readTokenizer.Append(readBuffer, read);

			string line = readTokenizer.GetLine(ConnectionEncoding);
			// Lines are pulled until GetLine returns null. Empty lines are skipped; each other
			// line is parsed and, unless ParseMessage consumed it, passed to listeners.
			while (line != null)
			{
				// Chew in the message
				if (line.Length > 0)
				{
					IRCEngine.Message ircMessage = new IRCEngine.Message(line);
					if (ParseMessage(ircMessage, state))
					{
						if (this.MessageReceived != null)
							this.readDispatcher.BeginInvoke(MessageReceived, this, new MessageEventArgs(ircMessage));
					}
					if (state.Step == RegistrationState.RegistrationStep.Fail)
						return;
				}

				line = readTokenizer.GetLine(ConnectionEncoding);
			}
		}

		private bool ParseMessage(IRCEngine.Message message, RegistrationState state)
		{
			if (message.Command.NumericCommand)
			{
				int iCode = message.Command.CommandValue;
				
				// Server welcome code, update state
				if (iCode == IRCEngine.CodesMessages.RPL_WELCOME.Code)
				{
					// Only the first welcome after NICK/USER counts. The nick the server actually
					// assigned is taken from it.
					if (state.Step == RegistrationState.RegistrationStep.RegistrationSent)
					{
						System.Collections.Specialized.StringDictionary dict = IRCEngine.CodesMessages.RPL_WELCOME.getParams(message.Params);

						// Save states
						state.Nick = dict["nick"];
						state.User = dict["user"];
						state.Host = dict["host"];
						state.Step = RegistrationState.RegistrationStep.WelcomeReceived;

						// Wait for MOTD
						OnConnectionStateUpdate(new ConnectionStateEventArgs(ConnectionStateEventArgs.ConnectionState.WaitingMotd));
					}
				}

				// End of the MOTD
				else if (iCode == IRCEngine.CodesMessages.RPL_ENDOFMOTD.Code)
				{
					// Registration only completes through ChatConnection's callbacks, so the
					// attempt stays Connecting until ChatConnection reports success or an error.
					if (state.Step == RegistrationState.RegistrationStep.WelcomeReceived)
					{
						state.Step = RegistrationState.RegistrationStep.MotdReceived;
						
						// Register to chat thread and callbacks
						ChatConnection.Instance.Open(delegate()
							{
								if (IsCanceled())
								{
									this.CloseStreamAndDispatchers();
									ChatConnection.Instance.Close();
									return;
								}

								lock (this)
								{
									// cancelConnect is cleared so the IsCanceled checks in the
									// running read loop do not end the established link. With
									// Connecting false, CancelConnect no longer sets it.
									Connecting = false;
									Connected = true;
									this.cancelConnect = false;
								}

								if (this.ConnectionReady != null)
									this.ConnectionReady(this, new EventArgs());
							},
							delegate(String errorMessage)
							{
								lock (this)
								{
									// CancelConnect before doing anything
									this.Connecting = false;
									// With the flag set, the read loop sees the stream errors
									// caused by the close below as a cancel and stops, instead of
									// reconnecting.
									this.cancelConnect = true;
								}

								CloseStreamAndDispatchers();
								ChatConnection.Instance.Close();

								OnConnectionFailure(errorMessage);
							},
							new Action<ConnectionStateEventArgs>(this.OnConnectionStateUpdate));
					}			
				}

				// Nick rejected, suffix with a number
				else if (iCode == IRCEngine.CodesMessages.ERR_NICKNAMEINUSE.Code
					|| iCode == IRCEngine.CodesMessages.ERR_UNAVAILRESOURCE.Code)
				{
					// Before the welcome no nick has been assigned, so the retry starts from the
					// configured nick.
					if (state.Nick == null)
						state.Nick = Server.Nick;

					// Nick has no suffix
					if (!numericSuffix.IsMatch(state.Nick))
						state.Nick += "0";

					// Parse, increase and suffix to the no-suffix base
					Match m = numericSuffix.Match(state.Nick);
					// Adds one to the trailing number and keeps the rest. bob is sent as bob1 (a 0
					// is appended, then raised), bob1 as bob2, and bob9 as bob10.
					int suffix = int.Parse(m.Groups[1].Value) + 1;
					state.Nick = state.Nick.Substring(0, m.Index) + suffix;

					// Retry with the new nick
					SendMessage(IRCEngine.Message.BuildNickMessage(state.Nick));
				}

				//Invalid nick, connection will fail
				else if (iCode == IRCEngine.CodesMessages.ERR_ERRONEUSNICKNAME.Code)
				{
					// An invalid nick ends the attempt at once, without trying other addresses;
					// returning false keeps the reply from listeners.
					CloseStreamAndDispatchers();
					
					state.Step = RegistrationState.RegistrationStep.Fail;
					Connecting = false;
					OnConnectionFailure("The specified nick is not a valid nick for the server.");
					return false;
				}
			}
			else
			{
				switch (message.Command.CommandName)
				{
					// Reply to a PING
					case "PING":
						// PING is answered here and not forwarded. The second parameter, when
						// present, is echoed back as well.
						if (message.Params.Count > 1)
							SendMessage(IRCEngine.Message.BuildPongMessage(message.Params[0], message.Params[1]));
						else
							SendMessage(IRCEngine.Message.BuildPongMessage(message.Params[0]));
						return false;

					// process CTCP
					case "PRIVMSG":
						// CTCP queries in a PRIVMSG get fixed replies sent to the sender's nick,
						// matched case-sensitively on their first word. The PRIVMSG itself still
						// reaches listeners, because this case breaks to return true.
						String privateMsg = IRCEngine.MessageConverter.LowLevelDecode(message.Params.TrailingParam);

						// Extract CTCP queries
						String[] ctcpMessages = IRCEngine.MessageConverter.ExtractCTCPMessages(privateMsg);
						foreach (String ctcpMessage in ctcpMessages)
						{
							String[] ctcpTokens = ctcpMessage.Split(new char[] { ' ' });
							switch (ctcpTokens[0])
							{
								case "FINGER":
									SendMessage(IRCEngine.Message.BuildCTCPReply(message.Prefix.Nick, "FINGER :in the nose."));
									break;
								case "VERSION":
									SendMessage(IRCEngine.Message.BuildCTCPReply(message.Prefix.Nick, "VERSION :not defined."));
									break;
								case "SOURCE":
									SendMessage(IRCEngine.Message.BuildCTCPReply(message.Prefix.Nick, "SOURCE :IYA / DTC"));
									break;
							}
						}
						break;
				}
			}

			return true;
		}

		#endregion

		#region Writing

		/// <summary>
		/// Callable from any thread. The message is only queued and reaches the server when the
		/// write thread flushes; it is dropped when no link exists.
		/// </summary>
		public void SendMessage(string message)
		{
			lock (this)
			{
				//  Won't send the message if the manner was disconnected
				if (this.writeDispatcher != null)
					this.writeDispatcher.BeginInvoke(writeMessageDelegate, message);
			}
		}

		private void WriteMessage(string message)
		{
			bool writeToStreamNow = false;

			// Check if the buffer ensure the message with the trailing CRLF doesn't exceed capacity
			lock (writeBuffer)
			{
				// Flushes first when the message would fill or overflow the buffer. With 2990
				// characters buffered, a 20-character message gives 3010 >= 3000, so the 2990 are
				// written and the buffer starts again with the new message.
				writeToStreamNow = writeBuffer.Length + message.Length >= writeBuffer.Capacity;
			}

			// Should write now to the stream
			if (writeToStreamNow)
				WriteToStream();

			// Buffer the message
			lock (writeBuffer)
			{
				writeBuffer.Append(message);
			}
		}

		private void WriteToStream()
		{
			// Failures are dropped here: an IOException, or a serverStream already nulled by
			// CloseStreamAndDispatchers, just ends this flush. A broken link is detected and
			// reported by the read loop.
			try
			{
				lock (writeBuffer)
				{
					// If there is something to write to the stream
					if (writeBuffer.Length > 0)
					{
						// Write buffered messages to the stream
						byte[] toWrite = ConnectionEncoding.GetBytes(writeBuffer.ToString());
						// The whole batch is encoded and written in one call. The buffer is
						// cleared only after Write returns, so a failed write keeps the batch for
						// the next flush.
						serverStream.Write(toWrite, 0, toWrite.Length);
						writeBuffer.Length = 0;

						// Flush the ports buffer
						serverStream.Flush();
					}
				}
			}
			catch (IOException)
			{ }
			catch (NullReferenceException)
			{ }
		}

		/// <summary>
		/// Runs on the write thread whenever its queue empties.
		/// </summary>
		void WriteHooks_DispatcherInactive(object sender, EventArgs e)
		{
			WriteToStream();
		}

		#endregion

		#region Private Methods

		/// <summary>
		/// Has side effects: when the flag is set it clears Connecting and raises
		/// ConnectionFailure. Each caller then only has to return, closing what it holds.
		/// </summary>
		private bool IsCanceled()
		{
			lock (this)
			{
				if (cancelConnect)
				{
					this.Connecting = false;
					OnConnectionFailure("Canceled by user.");
					return true;
				}
			}

			return false;
		}

		#endregion

		#region Event Handlers Delegates

		private void OnConnectionFailure(string message)
		{
			// Handlers run synchronously on the calling thread, which is the thread running that
			// step of the attempt.
			if (this.ConnectionFailure != null)
				this.ConnectionFailure(this, new ConnectionErrorEventArgs(message));
		}

		private void OnConnectionStateUpdate(ConnectionStateEventArgs args)
		{
			if (this.ConnectionStateUpdate != null)
				this.ConnectionStateUpdate(this, args);
		}

		#endregion
	}
}
