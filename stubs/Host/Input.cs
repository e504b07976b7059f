// Stand-ins for the game's keyboard and mouse: the keys held down and the axis positions are
// set by the caller instead of by a device.
using System.Collections.Generic;

namespace Cheetah.Host
{
	public class HostKeyboard : IKeyboard
	{
		public HashSet<int> Down = new HashSet<int>();

		public bool isKeyPressed(int key)
		{
			return Down.Contains(key);
		}
	}

	public class HostMouse : IControl
	{
		public Dictionary<int, float> Axes = new Dictionary<int, float>();
		public HashSet<int> Buttons = new HashSet<int>();

		public float GetPosition(int axis)
		{
			float v;
			Axes.TryGetValue(axis, out v);
			return v;
		}

		public bool GetButtonState(int n)
		{
			return Buttons.Contains(n);
		}
	}
}
