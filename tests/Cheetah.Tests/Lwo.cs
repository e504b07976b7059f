using System;
using System.Collections.Generic;
using System.Text;

namespace Cheetah.Tests
{
	/// <summary>
	/// Writes big-endian IFF data for LWO2 files.
	/// </summary>
	class Lwo
	{
		List<byte> b = new List<byte>();

		Lwo U2(int v)
		{
			b.Add((byte)(v >> 8));
			b.Add((byte)v);
			return this;
		}

		Lwo U4(uint v)
		{
			return U2((int)(v >> 16)).U2((int)(v & 0xFFFF));
		}

		Lwo F4(params float[] fs)
		{
			foreach(float f in fs)
				U4(BitConverter.SingleToUInt32Bits(f));
			return this;
		}

		Lwo ID(string id)
		{
			b.AddRange(Encoding.ASCII.GetBytes(id));
			return this;
		}

		Lwo S0(string s)
		{
			ID(s + "\0" + (s.Length % 2 == 0 ? "\0" : ""));
			return this;
		}

		/// <summary>
		/// A chunk (U4 size) or sub-chunk (U2 size), padded to even.
		/// </summary>
		Lwo Chunk(string id, Lwo body, bool sub = false)
		{
			ID(id);
			if(sub)
				U2(body.b.Count);
			else
				U4((uint)body.b.Count);
			b.AddRange(body.b);
			if(body.b.Count % 2 == 1)
				b.Add(0);
			return this;
		}

		static Lwo Surface(string name, uint bumpClip, uint colourClip)
		{
			Lwo s = new Lwo().S0(name).S0("");
			foreach(var (chan, clip) in new[] { ("BUMP", bumpClip), ("COLR", colourClip) })
			{
				Lwo imap = new Lwo().S0("\u0080").Chunk("CHAN", new Lwo().ID(chan), true);
				s.Chunk("BLOK", new Lwo().Chunk("IMAP", imap, true).Chunk("IMAG", new Lwo().U2((int)clip), true), true);
			}
			return s;
		}

		/// <summary>
		/// Two surfaces, Red and Blue, each with its colour clip; a quad tagged Blue, a triangle
		/// tagged Red whose first index is written in the four-byte form.
		/// </summary>
		public static byte[] Sample()
		{
			Lwo body = new Lwo().ID("LWO2")
				.Chunk("TAGS", new Lwo().S0("Red").S0("Blue"))
				.Chunk("XTRA", new Lwo().ID("odd"))
				.Chunk("PNTS", new Lwo().F4(0, 0, 0, 1, 0, 0, 1, 1, 0, 0, 1, 0))
				.Chunk("VMAP", new Lwo().ID("TXUV").U2(2).S0("uv").U2(1).F4(0, 0).U2(2).F4(1, 0.5f).U2(3).F4(0.25f, 0.75f))
				.Chunk("POLS", new Lwo().ID("FACE").U2(4).U2(0).U2(1).U2(2).U2(3).U2(3).U4(0xFF000001).U2(2).U2(3))
				.Chunk("PTAG", new Lwo().ID("SURF").U2(0).U2(1).U2(1).U2(0))
				.Chunk("CLIP", new Lwo().U4(1).Chunk("STIL", new Lwo().S0("images/red.png"), true))
				.Chunk("CLIP", new Lwo().U4(2).Chunk("STIL", new Lwo().S0("C:/textures/blue.png"), true))
				.Chunk("SURF", Surface("Red", 2, 1))
				.Chunk("SURF", Surface("Blue", 1, 2));
			return new Lwo().Chunk("FORM", body).b.ToArray();
		}
	}
}
