/*
 * Stores time-sorted keyframes of one scalar value and returns an interpolated value for any time.
 * SetKeyframe fills the sorted list, which is keyed by time. GetInterpolatedKeyframe finds the key
 * at or before the requested time and how far it is toward the next key, then combines
 * neighbouring values according to Type. Index lookups are clamped to the list, so times before
 * the first key or after the last key hold the end values.
 */
using System;
using System.Collections.Generic;
using Talnetec.Glue.Math3d;

namespace Talnetec.Glue
{
	[Serializable]
	public class Channel
	{
		public enum InterpolationType {
			Linear, 
			Sawtooth,
			CatmullRomSpline,
			Bezier, 
			Block 
		 }
		[Serializable] public class Keyframe {
			public double Time;
			public double Value;
			
			public Keyframe(double time, double v) {
				Value = v;
				Time = time;
			}
			
		};

		public InterpolationType Type;
		SortedList<double, Keyframe> keyframes;

		public Channel()
		{
			keyframes = new SortedList<double, Keyframe>();
			Type = InterpolationType.CatmullRomSpline;
		}

		public double LastKeyframeTime {
			get {
				if (keyframes.Count == 0) {
					throw new Exception("asking last keyframe value in channel with no keyframes");
				}
				// getKeyByIndex clamps index Count to Count-1, which gives the last key.
				return getKeyByIndex(keyframes.Count).Time;
			}
		}

		/// <summary>
		/// Scans in ascending order and returns the index of the last key with Time &lt;= time, or
		/// -1 when time precedes every key.
		/// </summary>
		int GetFloorKeyIndex(double time)
		{
			int c = 0;
			foreach (KeyValuePair<double, Keyframe> pairs in this.keyframes) {
				if (pairs.Value.Time > time) {
					return c-1;
				}
				c++;
			}
			return c-1;
		}

		Keyframe getKeyByIndex (int i)
		{
			// Clamping lets callers ask for neighbours such as first-1 or first+2 at either end.
			// An empty list still throws here, because index 0 does not exist.
			if (i >= keyframes.Count-1) {
				i = keyframes.Count-1;
			}
			
			if (i < 0) {
				i = 0;
			}
			
			return keyframes.Values[i];
		}

		public void SetKeyframe( Keyframe k)
		{
			keyframes[k.Time] = k;
		}

		public double GetInterpolatedKeyframeNormalized (double offset)
		{
			return GetInterpolatedKeyframe (offset * LastKeyframeTime);
		}

		public double GetInterpolatedKeyframe(double time)
		{
			
			if (keyframes.Count == 0) { 
				return 0;
			}
			if (keyframes.Count == 1) {
				return getKeyByIndex(0).Value;
			}
			
				
			int first = GetFloorKeyIndex(time);
			int second = first+1;
			
			double percent;
			
			// Keys cannot share a time, so equal times only arise from clamping at an end, where
			// first and second are the same key. Setting percent to 0 then avoids a division by
			// zero.
			if (getKeyByIndex(second).Time == getKeyByIndex(first).Time) {
				percent = 0;
			}else{
				// Example: keys (0, 10) and (2, 20) at time 0.5 give first 0 and percent 0.25, and
				// Linear yields 12.5.
				percent = (time - getKeyByIndex(first).Time) / (getKeyByIndex(second).Time - getKeyByIndex(first).Time);
				
			}
			
			double value = 0;
			
			switch (Type) {
				case Channel.InterpolationType.Block:
					value = getKeyByIndex(first).Value;
					break;
				case Channel.InterpolationType.Sawtooth:
					value = getKeyByIndex(first).Value * percent;
					break;
				case Channel.InterpolationType.Linear: 
					value = getKeyByIndex(first).Value * (1-percent) + getKeyByIndex(first+1).Value * percent;
					break;
				case Channel.InterpolationType.CatmullRomSpline: 
					value = Keyframer.CatmullRomSpline(getKeyByIndex(first-1).Value, getKeyByIndex(first).Value, getKeyByIndex(first+1).Value, getKeyByIndex(first+2).Value, percent);
					break;
				default:
					throw new Exception("type " + Type + " not implemented");
			}

			return value;
		}
		
	}
}
