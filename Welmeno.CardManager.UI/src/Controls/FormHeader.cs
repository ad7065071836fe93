/*
 * Content control that takes its look from a default style keyed to its own type and is skipped by
 * keyboard tabbing.
 */
using System.Windows;
using System.Windows.Controls;

namespace Welmeno.CardManager.Controls
{
	public class FormHeader : ContentControl
	{
		static FormHeader()
		{
			DefaultStyleKeyProperty.OverrideMetadata(typeof(FormHeader),
				new FrameworkPropertyMetadata(typeof(FormHeader)));

			IsTabStopProperty.OverrideMetadata(typeof(FormHeader),
				new FrameworkPropertyMetadata(false));
		}
	}
}
