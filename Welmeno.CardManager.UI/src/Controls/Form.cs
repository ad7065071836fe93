/*
 * Items control for laid-out forms: an item is wrapped in a FormItem unless it is already a
 * FormItem, FormHeader or nested Form. One shared-size scope spans all its items.
 */
using System.Windows;
using System.Windows.Controls;

namespace Welmeno.CardManager.Controls
{
	public class Form : ItemsControl
	{
		static Form()
		{
			DefaultStyleKeyProperty.OverrideMetadata(typeof(Form),
				new FrameworkPropertyMetadata(typeof(Form)));

			IsTabStopProperty.OverrideMetadata(typeof(Form),
				new FrameworkPropertyMetadata(false));
		}

		public Form()
		{
			Grid.SetIsSharedSizeScope(this, true);
		}

		protected override DependencyObject GetContainerForItemOverride()
		{
			return new FormItem();
		}

		protected override bool IsItemItsOwnContainerOverride(object item)
		{
			return item is FormItem ||
				   item is FormHeader ||
				   item is Form;
		}
	}
}
