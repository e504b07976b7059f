/*
 * Turns one binding into a single scaled axis value on each call, reading keys or mouse through
 * Root.Instance.UserInterface, and gives 0 when there is none.
 */
using System;

namespace Cheetah
{
	public enum ControlID
	{
		Keyboard,
		Mouse
	}

	/// <summary>
	/// Binds one axis to a pair of keys or to a mouse axis.
	/// </summary>
	public class ControlInfo
	{
		ControlID id;
		KeyboardControl.AxisInfo keys;
		int axis;
		float factor;
		bool invert;
		float deadzone;

		public ControlInfo(ControlID id, int positiveKey, int negativeKey, float factor, bool invert)
		{
			this.id = id;
			keys = new KeyboardControl.AxisInfo(positiveKey, negativeKey);
			this.factor = factor;
			this.invert = invert;
		}

		public ControlInfo(ControlID id, int axis, float factor, bool invert, float deadzone)
		{
			this.id = id;
			this.axis = axis;
			this.factor = factor;
			this.invert = invert;
			this.deadzone = deadzone;
		}

		public float GetAxisPosition()
		{
			UserInterface ui = Root.Instance.UserInterface;
			if(ui == null)
				return 0;
			float v;
			if(id == ControlID.Keyboard)
			{
				// A new KeyboardControl is made on each call, holding only this binding as axis 0.
				KeyboardControl kc = new KeyboardControl(ui.Keyboard);
				kc.Axis = new KeyboardControl.AxisInfo[] { keys };
				v = kc.GetPosition(0);
			}
			else
			{
				v = ui.Mouse.GetPosition(axis);
				// The deadzone applies to the raw mouse value before factor and invert. With
				// deadzone 0.1, a value of 0.05 gives 0, and 0.5 with factor 2 and invert gives
				// -1.
				if(Math.Abs(v) < deadzone)
					v = 0;
			}
			v *= factor;
			return invert ? -v : v;
		}
	}
}
