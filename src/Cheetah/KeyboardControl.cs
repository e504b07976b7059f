/*
 * Turns pairs of keys on an IKeyboard into digital axes that read -1, 0 or 1. The default layout
 * makes axis 0 the d/a pair and axis 1 the w/s pair.
 */
namespace Cheetah {
    public class KeyboardControl : IControl {
        private IKeyboard kb;
        public struct AxisInfo {
            public int PositiveKey;
            public int NegativeKey;
            public AxisInfo(int pos, int neg) {
                PositiveKey = pos;
                NegativeKey = neg;
            }
        }
        /// <summary>
        /// Every new control's Axis refers to this same array instance, so changing an element
        /// through one control changes it for all of them.
        /// </summary>
        public static AxisInfo[] WSAD = new AxisInfo[] {
            new AxisInfo((int)'d', (int)'a'), new AxisInfo((int)'w', (int)'s') };
        public AxisInfo[] Axis;
        public KeyboardControl(IKeyboard k) {
            kb = k;
            Axis = WSAD;
        }
        public float GetPosition(int axis) {
            AxisInfo a = Axis[axis];
            var pos = kb.isKeyPressed(a.PositiveKey);
            var neg = kb.isKeyPressed(a.NegativeKey);
            // Pressing both keys cancels out to 0, just like pressing neither.
            if((!neg && !pos) || (neg && pos))
                return 0;
            else if(neg)
                return -1;
            return 1;
        }
        /// <summary>
        /// This control reports every button as released.
        /// </summary>
        public bool GetButtonState(int n) {
            return false;
        }
    }
}
