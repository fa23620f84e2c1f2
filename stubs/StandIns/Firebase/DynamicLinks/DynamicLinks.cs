/*
 * Stand-in for Firebase Dynamic Links (Firebase.DynamicLinks.DynamicLinks,
 * ReceivedDynamicLinkEventArgs): the game can listen for links; none arrive on this machine.
 */
using System;

namespace Firebase.DynamicLinks
{
	public sealed class ReceivedDynamicLinkEventArgs : EventArgs
	{
	}

	public static class DynamicLinks
	{
		public static event EventHandler<ReceivedDynamicLinkEventArgs> DynamicLinkReceived;
	}
}
