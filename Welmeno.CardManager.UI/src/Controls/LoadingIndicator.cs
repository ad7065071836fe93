using System.Windows.Automation.Peers;
using Welmeno.CardManager.UI.Controls;

namespace Welmeno.CardManager.Controls
{
	/// <summary>
	/// Busy indicator of this assembly: the skin's <see cref="Throbber"/> (throbbing while enabled,
	/// with its template), announced to assistive tools as a progress bar.
	/// </summary>
	public class LoadingIndicator : Throbber
	{
		protected override AutomationPeer OnCreateAutomationPeer()
		{
			return new LoadingIndicatorAutomationPeer(this);
		}
	}
}
