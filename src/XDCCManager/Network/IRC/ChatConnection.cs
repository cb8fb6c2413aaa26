using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;
using XDCCManager.Model.Servers;

namespace XDCCManager.Network.IRC
{
	/// <summary>
	/// Admin DCC chat with the bot of the connected server. The bot is asked for it over IRC,
	/// offers it by CTCP, asks for its admin password, and then takes admin commands, one a line.
	/// </summary>
	public sealed class ChatConnection
	{
		// Read buffer size
		const int BufferSize = 1024;

		// How long the bot may take to offer the chat; it answers nothing to a wrong password
		const int OfferTimeout = 30000;

		// The bot's offer: DCC CHAT CHAT <IPv4 address as a 32-bit number> <port>
		private static readonly Regex chatOffer = new Regex(@"^DCC CHAT CHAT (\d+) (\d+)$", RegexOptions.IgnoreCase | RegexOptions.Compiled);

		// Current chat link, null while none is open
		TcpClient client;

		// Ends the wait for the bot's offer, null while none is awaited
		Timer offerTimer;

		// Callbacks of the connection attempt
		Action onReady;
		Action<string> onError;
		Action<ConnectionStateEventArgs> onStateUpdate;

		public event Action ConnectionReady;
		public event Action ConnectionClosed;
		public event EventHandler<LineEventArgs> MessageReceived;

		static ChatConnection()
		{
			Instance = new ChatConnection();
		}

		private ChatConnection()
		{
		}

		public static ChatConnection Instance
		{
			get;
			private set;
		}

		/// <summary>
		/// True once the bot has taken the admin password, until the chat closes.
		/// </summary>
		public bool Connected
		{
			get;
			private set;
		}

		/// <summary>
		/// Asks the bot for the chat and returns at once. onReady runs when the bot has taken the
		/// password; onError when it refuses it, when no offer comes within 30 seconds, or when the
		/// link fails before then.
		/// </summary>
		public void Open(Action onReady, Action<string> onError, Action<ConnectionStateEventArgs> onStateUpdate)
		{
			Close();

			this.onReady = onReady;
			this.onError = onError;
			this.onStateUpdate = onStateUpdate;

			Server server = ServerConnection.Instance.Server;
			ServerConnection.Instance.MessageReceived += Server_MessageReceived;
			onStateUpdate(new ConnectionStateEventArgs(ConnectionStateEventArgs.ConnectionState.ChatRequesting));
			lock (this)
			{
				// The timer is its own callback's state, so a callback of an ended wait is known.
				offerTimer = new Timer(OfferTimedOut);
				offerTimer.Change(OfferTimeout, Timeout.Infinite);
			}
			ServerConnection.Instance.SendMessage(IRCEngine.Message.BuildPrivMsgMessage(server.BotName, "ADMIN " + server.Password + " CHATME"));
		}

		/// <summary>
		/// Ends the chat, or the wait for it, without reporting an error. ConnectionClosed is raised
		/// when the chat was ready.
		/// </summary>
		public void Close()
		{
			End(client, null);
		}

		/// <summary>
		/// Sends text as it is, newline included; it is dropped while no link is open.
		/// </summary>
		public void SendMessage(string message)
		{
			byte[] data = ServerConnection.Instance.ConnectionEncoding.GetBytes(message);
			lock (this)
			{
				if (client == null || !client.Connected)
					return;
				try
				{
					client.GetStream().Write(data, 0, data.Length);
				}
				catch (IOException)
				{
					// The read thread sees the broken link and ends the chat.
				}
			}
		}

		private void Server_MessageReceived(object sender, MessageEventArgs e)
		{
			IRCEngine.Message message = e.Message;
			// Only the bot's own offer is taken, and only while no chat is open.
			if (client != null || message.Prefix == null || message.Command.CommandName != "PRIVMSG"
				|| !String.Equals(message.Prefix.Nick, ServerConnection.Instance.Server.BotName, StringComparison.OrdinalIgnoreCase))
				return;

			string text = IRCEngine.MessageConverter.LowLevelDecode(message.Params.TrailingParam);
			foreach (string ctcpMessage in IRCEngine.MessageConverter.ExtractCTCPMessages(text))
			{
				Match offer = chatOffer.Match(ctcpMessage);
				if (offer.Success)
				{
					Connect(IPAddress.Parse(offer.Groups[1].Value), int.Parse(offer.Groups[2].Value));
					return;
				}
			}
		}

		private void Connect(IPAddress address, int port)
		{
			onStateUpdate(new ConnectionStateEventArgs(ConnectionStateEventArgs.ConnectionState.ChatConnecting, null, address));

			TcpClient chat = new TcpClient(address.AddressFamily);
			lock (this)
			{
				client = chat;
				StopOfferTimer();
			}

			Thread readThread = new Thread(new ThreadStart(delegate()
				{
					Read(chat, address, port);
				}));
			readThread.IsBackground = true;
			readThread.Start();
		}

		private void Read(TcpClient chat, IPAddress address, int port)
		{
			LineTokenizer tokenizer = new LineTokenizer(2048);
			byte[] buffer = new byte[BufferSize];
			try
			{
				chat.Connect(address, port);
				Stream stream = chat.GetStream();
				int read;
				while ((read = stream.Read(buffer, 0, buffer.Length)) > 0)
				{
					tokenizer.Append(buffer, read);
					for (string line = tokenizer.GetLine(ServerConnection.Instance.ConnectionEncoding); line != null; line = tokenizer.GetLine(ServerConnection.Instance.ConnectionEncoding))
						ProcessLine(chat, line);
				}
			}
			catch (SocketException) { }
			catch (IOException) { }
			catch (ObjectDisposedException) { }
			catch (InvalidOperationException) { }

			End(chat, "The bot's chat closed before it was ready.");
		}

		private void ProcessLine(TcpClient chat, string line)
		{
			if (Connected)
			{
				if (MessageReceived != null)
					MessageReceived(this, new LineEventArgs(line));
				return;
			}

			string text = IRCEngine.MessageConverter.RemoveFormatChars(line);
			if (text.Contains("Enter Your Password"))
			{
				onStateUpdate(new ConnectionStateEventArgs(ConnectionStateEventArgs.ConnectionState.ChatAuthenticating));
				SendMessage(ServerConnection.Instance.Server.Password + "\n");
			}
			else if (text.Contains("Entering DCC Chat Admin Interface"))
			{
				Connected = true;
				onReady();
				if (ConnectionReady != null)
					ConnectionReady();
			}
			else if (text.Contains("Incorrect Password"))
			{
				End(chat, "The bot refused the admin password.");
			}
		}

		private void OfferTimedOut(object timer)
		{
			lock (this)
			{
				if (timer != offerTimer)
					return;
			}

			End(null, "The bot offered no admin chat. Check the bot's name and its admin password.");
		}

		private void StopOfferTimer()
		{
			if (offerTimer != null)
			{
				offerTimer.Dispose();
				offerTimer = null;
			}
		}

		/// <summary>
		/// Ends the chat when chat is still the current link. A chat that was ready raises
		/// ConnectionClosed; otherwise a given error goes to onError.
		/// </summary>
		private void End(TcpClient chat, string error)
		{
			bool wasReady;
			lock (this)
			{
				if (chat != client)
					return;

				wasReady = Connected;
				client = null;
				Connected = false;
				StopOfferTimer();
			}

			ServerConnection.Instance.MessageReceived -= Server_MessageReceived;
			if (chat != null)
				chat.Close();

			if (wasReady)
			{
				if (ConnectionClosed != null)
					ConnectionClosed();
			}
			else if (error != null)
			{
				onError(error);
			}
		}
	}
}
