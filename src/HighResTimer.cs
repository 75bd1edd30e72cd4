using System;
using System.Security;
using System.Runtime.InteropServices;

/// <summary>
/// High resolution timer wrapper using native Win32 calls
/// </summary>
public class HighResTimer
{
	[DllImport("kernel32")]
	[SuppressUnmanagedCodeSecurity()]
	static extern bool QueryPerformanceFrequency(ref long PerformanceFrequency); 
	[DllImport("kernel32")]
	[SuppressUnmanagedCodeSecurity()]
	static extern bool QueryPerformanceCounter(ref long PerformanceCount); 

	private	long	numberTicksPerSec	= 0;
	private long	startTime			= 0;
	private	long	previousTime		= 0;
	private long	lastTime			= 0;

	private bool	isTimerRunning		= false;

	public HighResTimer()
	{
		long frequency = 0;
		// Without a performance counter the timer cannot work, so construction fails instead of
		// returning a timer that gives zero time.
		if(QueryPerformanceFrequency(ref frequency) == true) 
		{
			numberTicksPerSec = frequency;
		} 
		else 
		{
			throw (new InvalidOperationException("Your system does not support a high resolution timer."));
		} 
	}

	public void Start()
	{
		if(QueryPerformanceCounter(ref startTime) == false) 
		{
			throw(new InvalidOperationException("Failed to get the latest performance counter")); 
		} 
		// Setting lastTime to the start makes the first ElapsedTime after Update measure from
		// Start.
		lastTime = startTime;
		isTimerRunning = true;
	}

	public void Stop()
	{
		this.Update();
		isTimerRunning = false;
	}

	/// <summary>
	/// This method updates the timer value.  Call it every frame before querying the timer
	/// </summary>
	/// <exception cref="InvalidOperationException">Thrown if an error occurred while querying the counter</exception>
	public void Update()
	{
		if(!isTimerRunning) 
		{
			return;
		} 

		// The previous reading is kept in previousTime, so ElapsedTime is the gap between the
		// last two Update calls, not a running total.
		previousTime = lastTime; 
		if(QueryPerformanceCounter(ref lastTime) == false) 
		{
			throw(new InvalidOperationException("Failed to get the latest performance counter")); 
		} 
	}

	/// <summary>
	/// Is the timer currently stopped or running.
	/// </summary>
	public bool IsRunning
	{
		get
		{
			return isTimerRunning;
		}
	}
	/// <summary>
	/// Time between the last two calls to Update
	/// </summary>
	public float ElapsedTime
	{
		get
		{
			// Ticks divided by ticks per second give seconds; 500000 ticks at 10000000 per second
			// is 0.05.
			return (float)(lastTime - previousTime) / numberTicksPerSec;
		}
	}

	/// <summary>
	/// Time between the call to Start() and the last call to Update()
	/// </summary>
	public float TotalTime
	{
		get
		{
			return (float)(lastTime - startTime) / numberTicksPerSec;
		}
	}
}
