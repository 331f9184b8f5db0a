// Stand-in for the phone's application lifecycle service; nothing on this machine raises its
// events, the window's focus reaches the game through MonoGame's own activation instead.
using System;

namespace Microsoft.Phone.Shell
{
	public class ActivatedEventArgs : EventArgs
	{
	}

	public class DeactivatedEventArgs : EventArgs
	{
	}

	public class PhoneApplicationService
	{
		public static PhoneApplicationService Current { get; } = new PhoneApplicationService();

		public event EventHandler<ActivatedEventArgs> Activated;
		public event EventHandler<DeactivatedEventArgs> Deactivated;
	}
}
