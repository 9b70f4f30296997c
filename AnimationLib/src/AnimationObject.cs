using System;

namespace AnimationLib
{
	// Delegate for animation callback functions
	public delegate void AnimationCallback(AnimationObject ao);	
	
	////////////////////////////////////////////////
	// Animation object definition
	////////////////////////////////////////////////
	public class AnimationObject
	{
		// Start and end time (ms) for this animation object
		internal double startT = 0;
		/// <summary>
		/// Not set by either constructor; Add derives it from startT plus duration.
		/// </summary>
		internal double expiryT = 0;
		internal double duration = 0;
		
		// Array of [start at] values (ms from startT)
		internal double[] value0, value1, startAt;
		
		// Array of durations
		internal double[] liveSpan;
		
		// Parallel arrays of activity flags
		public bool[] active;
		
		// Array of things to change
		public string[] names;
		
		// Array of current values of things to change
		public double[] values;
		
		// Computed values of k = rate of change
		internal double[] k_t;
		public double currV;
		
		// publically available variables
		public int ItemsInTimeline = 0;
		public bool expired = false;
		public bool loop = false;
		public object element;
		
		// Callbacks
		private AnimationCallback on_end;
		private AnimationCallback on_update;
		
		///////////////////////////////////////
		// Constructor
		///////////////////////////////////////
		public AnimationObject(object o, string[] ns, double[] starts,
			double[] spans, double[] v0, double[] v1, 
			AnimationCallback update_cb, AnimationCallback end_cb)
		{
			element = o;
			on_end = end_cb;
			on_update = update_cb;
			
			startAt = starts;
			liveSpan = spans;
			value0 = v0;
			value1 = v1;
			names = ns;
			
			// Allocate and init val and k_t
			int n = starts.Length;
			values = new double[n];
			k_t = new double[n];
			active = new bool[n];
			
			for(int i = 0; i < n; i++)
			{
				values[i] = value0[i];
				// Slope in value units per ms. Example: 0 to 100 over 200 ms gives 0.5. Abs lets a
				// negative (looping) span keep the same slope. A zero span yields an infinite or
				// NaN slope.
				k_t[i] = (v1[i] - v0[i]) / Math.Abs(liveSpan[i]);
			}
		}
		
		// Add startT to start values
		public void adjust()
		{
			// Makes startAt absolute by adding startT. Each call shifts the offsets again, so it
			// must run once per object.
			for(int i = 0, n = startAt.Length; i < n; i++)
				startAt[i] += startT;
		}
		
		// Alternate constructor for single-attribute objecs
		public AnimationObject(object o, double dur, 
			double v0, double v1, AnimationCallback update_cb, AnimationCallback end_cb)
		{
			element = o;
			on_end = end_cb;
			on_update = update_cb;
			
			startAt = new double[1];
			startAt[0] = 0;
			liveSpan = new double[1];
			liveSpan[0] = dur;
			value0 = new double[1];
			value0[0] = v0;
			value1 = new double[1];
			value1[0] = v1;
			names = new string[1];
			
			// allocate and init val and k_t
			// values[0] stays 0 until the first update, not v0, and names[0] stays null.
			values = new double[1];
			k_t = new double[1];
			k_t[0] = (v1 - v0) / Math.Abs(dur);
			active = new bool[1];
			
			// looping if dur < 0
			loop = (dur < 0);
		}
		
		///////////////////////////////////////////////
		// Method to update values for a given time
		///////////////////////////////////////////////
		public bool update(double tnow)
		{
			// Returning early keeps on_end from firing more than once.
			if(expired)
				return true;
				
			// int k items in timeline
			int n = startAt.Length;
			// k counts channels that have not finished. Channels that have not started still
			// count, so the object cannot expire before they run.
			int k = n;
			
			// bool flag to indicate activity
			bool activeFlag = false;
			
			for(int i=0; i<n; i++)	// for each element in arrays
			{
				double st = startAt[i];
				
				// if not yet activated, mark inactive
				if(tnow < st)
				{
					active[i] = false;
					continue;
				}
				
				active[i] = true;
				
				// looping if the span is negative
				loop = (liveSpan[i] < 0);
				
				// Channels that have run out take their final value
				if(!loop && tnow > st + liveSpan[i])
				{
					values[i] = value1[i];
					k--;
					continue;
				}
				
				// active in this interval, compute new value
				values[i] = value0[i] + k_t[i] * (tnow - st);
				
				// if this is looping, wrap the value back into its range
				if(loop)
				{
					double newRange = value1[i] - value0[i];
					
					// Subtracts one range per full period beyond the first. Example: span -100, 0
					// to 10, elapsed 250 gives 25, then 15, then 5, which matches 0.1 * 50.
					for(double elapsed = tnow - st; elapsed > -liveSpan[i]; elapsed += liveSpan[i])
					{
						values[i] -= newRange;
					}
				}
				
				// Only channels interpolated this tick count, so on_update is not fired when every
				// started channel has simply reached its end.
				activeFlag = true;
			}
			
			// If all channels have run out, the object expires
			if(k == 0)
			{
				// Fire on_end callback
				if(on_end != null)
					on_end(this);
				
				expired = true;
				
				return true;
			}
			else if(activeFlag && on_update != null)
			{
				on_update(this);
			}
			
			return false;
		}
	}
}
