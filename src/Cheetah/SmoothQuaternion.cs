/*
 * Eases Smoothed toward the target in Original on each tick by slerping. Each tick covers
 * dTime/time of the remaining rotation, capped at 1, and the time defaults to 0.2. The implicit
 * conversion returns the unsmoothed target.
 */
using System;

namespace Cheetah {
    public struct SmoothQuaternion : ITickable {
        public OpenTK.Quaternion Original;
        public OpenTK.Quaternion Smoothed;
        private bool tick;
        public void Tick(float dTime) {
            // A default-constructed struct starts with a zero quaternion in Smoothed, so the first
            // tick snaps to the target instead of slerping from it.
            if(!tick) {
                Smoothed = Original;
                tick = true;
            }
            // A dTime of 0.05 gives a step of 0.25, covering a quarter of the remaining rotation.
            // A dTime of 0.2 or more snaps to the target.
            float step = Math.Min(1, dTime / 0.2f);
            Smoothed = OpenTK.Quaternion.Slerp(Smoothed, Original, step);
        }
        public void Tick(float dTime, float time) {
            if(!tick) {
                Smoothed = Original;
                tick = true;
            }
            float step = Math.Min(1, dTime / time);
            Smoothed = OpenTK.Quaternion.Slerp(Smoothed, Original, step);
        }
        public SmoothQuaternion(OpenTK.Quaternion q) {
            Original = Smoothed = q;
            tick = false;
        }
        public static implicit operator OpenTK.Quaternion(SmoothQuaternion quat) {
            return quat.Original;
        }
    }
}
