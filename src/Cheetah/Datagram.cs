/*
 * Pairs a received byte buffer slice with its sender endpoint, so callers can read just that slice
 * as a stream.
 */
using System;
using System.IO;
using System.Net;

namespace Cheetah
{
	public class Datagram
	{
		protected byte[] Data;
		public int Index;
		public int Length;
		public IPEndPoint Sender;
		public bool Connected = true;
		
		public Datagram (byte[] data, int i, int l, IPEndPoint ep)
		{
			Data = data;
			Sender = ep;
			Index = i;
			Length = l;
		}
		
		public Stream GetStream()
		{
			return new MemoryStream(this.Data, this.Index, this.Length);
		}
		
		/// <summary>
		/// Returns the whole backing array, not the Index..Length slice, so callers must apply
		/// Index and Length themselves.
		/// </summary>
		public byte[] GetData()
		{
			return this.Data;
		}
	}
}
