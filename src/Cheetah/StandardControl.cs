/*
 * Drives a node from keyboard axes on every tick. The throttle sets the node's forward speed, and
 * the pitch, yaw and roll axes set its rotation speed.
 */
namespace Cheetah {
    public class StandardControl : ITickable {
        public ControlInfo Yaw;
        public ControlInfo Pitch;
        public ControlInfo Roll;
        public ControlInfo Throttle;
        public ControlInfo MouseYaw;
        public ControlInfo MousePitch;
        protected Node n;
        public StandardControl(Node _n) {
            n = _n;
            this.Yaw = new ControlInfo(ControlID.Keyboard, (int)'l', (int)'j', 1f, false);
            this.Pitch = new ControlInfo(ControlID.Keyboard, (int)'k', (int)'i', 1f, false);
            this.Roll = new ControlInfo(ControlID.Keyboard, (int)'a', (int)'d', 1f, false);
            this.Throttle = new ControlInfo(ControlID.Keyboard, (int)'w', (int)'s', 1f, false);
            this.MouseYaw = new ControlInfo(ControlID.Mouse, 0, 0.1f, false, 0f);
            this.MousePitch = new ControlInfo(ControlID.Mouse, 1, 0.1f, false, 0f);
        }
        public void Tick(float dtime) {
            // The throttle axis is scaled by 100 along local z. This replaces the whole local
            // speed each tick, so any x or y component is cleared.
            n.localspeed = new OpenTK.Vector3(0, 0, this.Throttle.GetAxisPosition() * 100);
            // The rotation speed components are pitch on x, yaw on y and roll on z. They are used
            // unscaled, so each lies between -1 and 1 if the axes do.
            n.rotationspeed = new OpenTK.Vector3(this.Pitch.GetAxisPosition(), this.Yaw.GetAxisPosition(), this.Roll.GetAxisPosition());
        }
    }
}
