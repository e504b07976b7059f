/*
 * Eases Smoothed linearly toward Original by dTime/time of the remaining gap per tick, capped at
 * 1, with a default time of 0.2. The constructor is private, so instances start as default values
 * and snap to Original on their first tick.
 */
using System;

namespace Cheetah {
    public struct SmoothVector3 : ITickable {
        public OpenTK.Vector3 Original;
        public OpenTK.Vector3 Smoothed;
        private bool tick;
        public void Tick(float dTime) {
            if(!tick) {
                Smoothed = Original;
                tick = true;
            }
            float step = Math.Min(1, dTime / 0.2f);
            // With Original at (10,0,0), Smoothed at zero and a dTime of 0.1, the step is 0.5 and
            // Smoothed becomes (5,0,0).
            Smoothed = step * Original + (1 - step) * Smoothed;
        }
        public void Tick(float dTime, float time) {
            if(!tick) {
                Smoothed = Original;
                tick = true;
            }
            float step = Math.Min(1, dTime / time);
            Smoothed = step * Original + (1 - step) * Smoothed;
        }
        private SmoothVector3(OpenTK.Vector3 v) {
            Original = Smoothed = v;
            tick = false;
        }
        public static implicit operator OpenTK.Vector3(SmoothVector3 vec) {
            return vec.Original;
        }
    }
}
