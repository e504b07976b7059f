// Stand-in for the game's sound device. It plays nothing: it keeps what it was asked to play.
using System.Collections.Generic;
using OpenTK;

namespace Cheetah.Host
{
	public class HostAudio : IAudio
	{
		public struct Played
		{
			public Sound Sound;
			public Vector3 Position;
			public bool Loop;
			public Channel Channel;
		}

		public List<Played> Sounds = new List<Played>();

		public Channel Play(Sound s, Vector3 position, bool loop)
		{
			Played p = new Played();
			p.Sound = s;
			p.Position = position;
			p.Loop = loop;
			p.Channel = new Channel();
			Sounds.Add(p);
			return p.Channel;
		}
	}
}
