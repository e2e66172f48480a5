// Stand-in for Microsoft.Win32.SystemEvents (Windows only; the package throws PlatformNotSupportedException elsewhere): the power mode never changes
using System;

namespace Microsoft.Win32
{
	public enum PowerModes
	{
		Resume = 1,
		Suspend = 3
	}

	public class PowerModeChangedEventArgs : EventArgs
	{
		public PowerModes Mode { get; }
	}

	public static class SystemEvents
	{
		public static event EventHandler<PowerModeChangedEventArgs> PowerModeChanged;
	}
}
