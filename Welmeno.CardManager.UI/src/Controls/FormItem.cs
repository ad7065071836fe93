using System.Windows;
using System.Windows.Controls;

namespace Welmeno.CardManager.Controls
{
	/// <summary>
	/// One row of a <see cref="Form"/>; the form wraps each of its plain items in one.
	/// </summary>
	public class FormItem : ContentControl
	{
		static FormItem()
		{
			DefaultStyleKeyProperty.OverrideMetadata(typeof(FormItem),
				new FrameworkPropertyMetadata(typeof(FormItem)));

			IsTabStopProperty.OverrideMetadata(typeof(FormItem),
				new FrameworkPropertyMetadata(false));
		}
	}
}
