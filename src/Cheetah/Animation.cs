/*
 * Samples keyframed animation stored as named channels. Each channel holds keyframes of float
 * arrays and expects them in ascending time order. Sampling clamps to the first or last frame
 * outside the channel's time range and otherwise linearly blends the two frames on either side of
 * the requested time. A channel must hold at least one frame before Start, End, Duration or
 * Interpolate is used.
 */
using OpenTK;
using System;
using System.Collections.Generic;

namespace Cheetah {
    public class Animation {
        public struct KeyFrame {
            public float[] Values;
            public float Time;
            public KeyFrame(float time, float[] values) {
                Time = time;
                Values = values;
            }
        }
        public class Channel {
            public float[] Interpolate(float time) {
                // Outside the range, the stored array itself is returned rather than a new blended
                // array.
                if(time >= End)
                    return Frames[Frames.Count - 1].Values;
                if(time <= Start)
                    return Frames[0].Values;
                for(int i = 0; i < Frames.Count; i++) {
                    if(Frames[i].Time == time)
                        return Frames[i].Values;
                    if(Frames[i].Time > time) {
                        // Index i is at least 1 here, because time is greater than Start, so frame
                        // 0 cannot be later than time. For example, frames at 1 and 3 sampled at
                        // time 2 give alpha 0.5.
                        float alpha = (time - Frames[i - 1].Time) / (Frames[i].Time - Frames[i - 1].Time);
                        return Interpolate(Frames[i - 1].Values, Frames[i].Values, alpha);
                    }
                }
                // Reached only for a NaN time, because every other in-range time finds a later
                // frame.
                throw new Exception();
            }
            /// <summary>
            /// Blends component by component into a new array. An a of 0 yields v1's values and an
            /// a of 1 yields v2's values.
            /// </summary>
            public float[] Interpolate(float[] v1, float[] v2, float a) {
                if(v1.Length != v2.Length)
                    throw new Exception();
                float[] interpolated = new float[v1.Length];
                for(int i = 0; i < v1.Length; i++) {
                    interpolated[i] = v1[i] * (1 - a) + v2[i] * a;
                }
                return interpolated;
            }
            public float Start {
                get {
                    return Frames[0].Time;
                }
            }
            public float End {
                get {
                    return Frames[Frames.Count - 1].Time;
                }
            }
            public float Duration {
                get {
                    return Frames[Frames.Count - 1].Time - Frames[0].Time;
                }
            }
            public List<KeyFrame> Frames = new List<KeyFrame>();
        }
        /// <summary>
        /// Looking up an unknown name through GetValues or GetChannel throws from the dictionary
        /// indexer.
        /// </summary>
        public Dictionary<string, Channel> Channels = new Dictionary<string, Channel>();
        public float[] GetValues(string name, float time) {
            return Channels[name].Interpolate(time);
        }
        public Channel GetChannel(string name) {
            return Channels[name];
        }
    }
}
