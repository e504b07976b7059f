/*
 * Answers UDP queries on a fixed port by polling the socket on each Tick. Every received datagram
 * is offered to each registered IQuery handler, and every buffer a handler returns is sent back to
 * that datagram's sender. Tick must only run between construction and Dispose, because Close sets
 * the socket to null.
 */
using System;
using System.Net.Sockets;
using System.Net;
using System.Xml.Serialization;

namespace Cheetah
{
	public interface IQuery
	{
		byte[][] Answer (byte[] data, int length);
	}
	public class QueryServer : ITickable, IDisposable
	{
		Socket Sock;
		
		public QueryServer (int port, IQuery[] q)
		{
			Sock = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
			
			Sock.Bind(new IPEndPoint(IPAddress.Any, port));
			queries = q;
			Console.WriteLine("queryserver on port " + port + ".");
		}
		
		IQuery[] queries;
		public void Tick(float dtime)
		{
			// A fresh buffer is made each Tick, and handlers get the byte count so they ignore
			// stale bytes left by an earlier, longer datagram in the same loop.
			byte[] recbuf = new byte[8192]; //8 KB
			EndPoint ep = new IPEndPoint(IPAddress.Any, 0);
			// A zero timeout never blocks, so the loop drains only the datagrams already queued
			// and then returns.
			while (Sock.Poll(0, SelectMode.SelectRead))
			{
				int recbytes = Sock.ReceiveFrom(recbuf,ref ep);
				if (recbytes>0)
				{
					foreach (IQuery query in queries)
					{
						byte[][] answers = query.Answer(recbuf, recbytes);
						// A null answer means the handler declines; handlers are tried in array
						// order and more than one may reply to the same datagram.
						if (answers != null)
						foreach (byte[] ansbuf in answers)
						{
							Console.WriteLine(ep.ToString());
							Sock.SendTo(ansbuf, ep);
						}
					}
				}
			}
		}
		
		void Close()
		{
			if (Sock!=null)
			{
				Sock.Close();
				Sock = null;
			}
		}
		
		public void Dispose()
		{
			this.Close();
		}
	}
}
