/*
 * Adds a server channel sink to .NET remoting that records the caller's IP address from the
 * transport headers in the call context under ClientIPAddress, where Interprocess checks it. The
 * remoting configuration builds the provider and sets Next to the rest of the provider chain;
 * CreateSink builds that chain first and wraps it, so the address is stored before later sinks and
 * the remoted object run.
 */
namespace IPChecker {
	using System.IO;
	using System.Net.Sockets;
	using System.Collections;
	using System.Runtime.Remoting;
	using System.Runtime.Remoting.Channels;
	using System.Runtime.Remoting.Channels.Tcp;
	using System.Runtime.Remoting.Channels.Http;
	using System.Runtime.Remoting.Messaging;

	public class IPCheckerSinkProvider:IServerChannelSinkProvider {
		private IServerChannelSinkProvider next = null;

		/// <summary>
		/// The remoting configuration system constructs sink providers through a constructor with
		/// this signature.
		/// </summary>
		public IPCheckerSinkProvider(System.Collections.IDictionary properties, System.Collections.ICollection providerData)
		{}

		public void GetChannelData(IChannelDataStore channelData) 
		{}

		public IServerChannelSink CreateSink (IChannelReceiver channel)
		{
			//Create next sink
			IServerChannelSink nextSink = null;
			if (next != null) 
			{
				nextSink = next.CreateSink(channel);
			}
			return new IPCheckerSink(nextSink);
		}

		public IServerChannelSinkProvider Next 
		{
			get 
			{
				return next;
			}
			set 
			{
				next = value;
			}
		}
	}

	public class IPCheckerSink : BaseChannelObjectWithProperties, IServerChannelSink
	{
		private IServerChannelSink _next;

		public IPCheckerSink(IServerChannelSink next)
		{
			_next = next;
		}


		public void AsyncProcessResponse(IServerResponseChannelSinkStack sinkStack,
										object state,
										IMessage msg,
										ITransportHeaders headers,
										Stream stream){}
		
		/// <summary>
		/// Returning null lets the channel create the response stream itself.
		/// </summary>
		public Stream GetResponseStream(IServerResponseChannelSinkStack sinkStack,
										object state,
										IMessage msg,
										ITransportHeaders headers)
		{
			return null;
		}



		/// <summary>
		/// Stores the address and passes the call on; with no next sink the message ends here with
		/// null outputs and Complete.
		/// </summary>
		public ServerProcessing ProcessMessage(IServerChannelSinkStack sinkStack,
												IMessage requestMsg,
												ITransportHeaders requestHeaders,
												Stream requestStream,
												out IMessage responseMsg,
												out ITransportHeaders responseHeaders,
												out Stream responseStream)
		{
			//Retrieve the IPAddress of the remote client and store it in the call context.
			if (_next!= null)
			{
				// __IPAddress is the transport header the remoting server channels fill with the
				// client address.
				string ipAddress = requestHeaders["__IPAddress"].ToString();
				
				CallContext.SetData("ClientIPAddress",  ipAddress);
				return _next.ProcessMessage(sinkStack,
																requestMsg,
																requestHeaders,
																requestStream,
																out responseMsg,
																out responseHeaders,
																out responseStream);
			}
			else
			{
				responseMsg = null;
				responseHeaders = null;
				responseStream = null;
				return ServerProcessing.Complete;
			}
		}

		public IServerChannelSink NextChannelSink
		{
			get 
			{
				return _next;
			}

			set 
			{
				_next = value;
			}
		}

	}
}
