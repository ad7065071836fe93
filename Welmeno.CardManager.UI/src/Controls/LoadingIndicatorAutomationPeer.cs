/*
 * Reports a LoadingIndicator to UI Automation clients under the class name ProgressBar.
 */
using System.Windows.Automation.Peers;

namespace Welmeno.CardManager.Controls
{
	public class LoadingIndicatorAutomationPeer :
		FrameworkElementAutomationPeer
	{
		public LoadingIndicatorAutomationPeer(LoadingIndicator owner) : base(owner)
		{
		}

		protected override string GetClassNameCore() => "ProgressBar";
	}
}
