using System;
using System.Threading;
using System.Timers;
using System.Collections;

namespace AnimationLib
{
	/////////////////////////////////////////////////
	// class HiResTimer
	// - based on the QueryPerformanceCounter
	// functions available in the Win32 SDK
	/////////////////////////////////////////////////
	internal class HiResTimer
	{
		private long ticks;
		private long freq;

		[System.Runtime.InteropServices.DllImport("Kernel32.dll")]
		private static extern bool QueryPerformanceCounter(out long lpPerformanceCount);

		[System.Runtime.InteropServices.DllImport("Kernel32.dll")]
		private static extern bool QueryPerformanceFrequency(out long lpFrequency);

		// Alternate method, optimized for a few ms resolution
		[System.Runtime.InteropServices.DllImport("Kernel32.dll")]
		private static extern uint GetTickCount();

		public HiResTimer()
		{
			if (!QueryPerformanceFrequency(out freq))
			{
				throw new Exception();
			}

		}

		// returns double ms
		public double low_millis
		{
			get 
			{
				// Yield to other threads!
				Thread.Sleep(0);
				
				// Return time in ms based on ticks
				uint tick_count = GetTickCount();
				
				// GetTickCount is whole ms and wraps around at the uint limit.
				return tick_count / 1.0;
			}
		}

		public double millis
		{
			get
			{
				// Yield to other threads!
				Thread.Sleep(0);
				
				// Return time in ms based on ticks
				QueryPerformanceCounter(out ticks);
				// Counter ticks converted to ms. Example: freq 10,000,000 and ticks 25,000,000
				// give 2500 ms.
				return (1000.0 * ticks) / freq;
			}
		}
	}
	
	/////////////////////////////////////////////////
	// class AnimationManager
	// - keeps the list of animation objects and
	// updates them from a background loop
	/////////////////////////////////////////////////
	public class AnimationManager
	{
		private Thread mainT;
		
		// Number of animation objects in the list
		public int Count
		{
			get
			{
				return aobjects.Count;
			}
		}
		
		private HiResTimer hrt = new HiResTimer();
		private ArrayList aobjects = new ArrayList();
		
		public AnimationManager()
		{
			// Both this timer and the background thread call Update. The timer is static, so all
			// managers share it. The thread is a background one, so it doesn't keep the program
			// alive.
			clockT.Elapsed += new ElapsedEventHandler(clockT_Elapsed);
			mainT = new Thread(new ThreadStart(animationLoop));
			mainT.IsBackground = true;
			mainT.Start();
		}
		
		public void Stop()
		{
			clockT.Stop();
			clockT.Elapsed -= new ElapsedEventHandler(clockT_Elapsed);
			mainT.Abort();
		}
		
		// Update all objects about every 33 ms
		private void animationLoop()
		{
			while(true)
			{
				Thread.Sleep(33);
				// The thread sleeps about 33 ms between updates and then stamps them with the
				// high-resolution clock.
				Update(hrt.millis);
			}
		}
		
		// Cancel the first object whose channel j has the given name and is active
		public bool Cancel(string str, int j)
		{
			lock(aobjects)
			for(int i = 0; i < aobjects.Count; i++)
			{
				AnimationObject ao = (AnimationObject)aobjects[i];
				
				// j must be a valid channel index for every object scanned before a match, or
				// indexing throws.
				if(string.Equals(ao.names[j], str) && ao.active[j])
				{
					ao.expired = true;
					aobjects.Remove(ao);
					return true;
				}
			}
			
			return false;
		}
		
		public void Add(AnimationObject ao)
		{
			// startT must be set before adjust, which adds it to every start offset.
			ao.startT = hrt.millis;
			ao.adjust();
			ao.expiryT = ao.startT + ao.duration;
			lock(aobjects)
				aobjects.Add(ao);
		}
		
		public void Clear()
		{
			lock(aobjects)
				aobjects.Clear();
		}
		
		// Update every object, removing the expired ones
		public void Update(double tnow)
		{
			int i = 0;
			// i advances only when nothing was removed, because RemoveAt slides the next object
			// into slot i. The list is locked for the whole pass, so Add, Cancel and Clear from
			// other threads wait for it.
			lock(aobjects)
			while(i < aobjects.Count)
			{
				AnimationObject ao = aobjects[i] as AnimationObject;
				// Each object is locked too, which orders work on that object.
				lock(ao)
				{
					if(ao.expired)
					{
						aobjects.RemoveAt(i);
					}
					else
					{
						i++;
						ao.update(tnow);
					}
				}
			}
		}
		
		private void clockT_Elapsed(object sender, ElapsedEventArgs e)
		{
			Update(hrt.millis);
		}
		
		private static System.Timers.Timer clockT = new System.Timers.Timer(30);
	}
}
