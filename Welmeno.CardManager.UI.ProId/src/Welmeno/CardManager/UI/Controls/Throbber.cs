/*
 * Drives a templated content control's visual state from IsEnabled: enabled selects IsThrobbing,
 * disabled selects NotThrobbing, both in the ThrobbingStates group. The state is set again after
 * the template is applied and on each IsEnabled change, always without transitions, so the
 * template alone defines what each state looks like. DotSize is a dependency property with a
 * default of 15 that the template can bind.
 */
using System.Windows;
using System.Windows.Controls;

namespace Welmeno.CardManager.UI.Controls
{
    /// <summary>
    /// These attributes tell style authors which states a template should define; GoToState returns
    /// false rather than throwing when a template lacks one.
    /// </summary>
    [
        TemplateVisualState(Name = IsThrobbingStateName, GroupName = "ThrobbingStates"),
        TemplateVisualState(Name = NotThrobbingStateName, GroupName = "ThrobbingStates")
    ]
    public class Throbber : ContentControl
    {
        #region [Resources]

        public const string IsThrobbingStateName = "IsThrobbing";
        public const string NotThrobbingStateName = "NotThrobbing";

        #endregion

        #region [.ctor]

        public Throbber()
        {
            // Points default style lookup at this type; without a style that supplies a template
            // there are no visual states to go to.
            this.DefaultStyleKey = typeof(Throbber);
            IsEnabledChanged += OnIsEnabledChanged;
        }

        #endregion

        #region [Event Handlers]

        private void OnIsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            ChangeVisualState(false);
        }

        #endregion

        #region [Methods]

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // Runs after the base call so the template's states exist, setting the initial state
            // from the current IsEnabled.
            ChangeVisualState(false);
        }

        /// <summary>
        /// Используется для перевода контрола в состояние <see cref="IsThrobbingStateName"/> или <see cref="NotThrobbingStateName"/>
        /// </summary>
        /// <param name="useTransitions"></param>
        protected virtual void ChangeVisualState(bool useTransitions)
        {
            // With IsEnabled true this goes to "IsThrobbing"; with false, to "NotThrobbing".
            VisualStateManager.GoToState(this, (IsEnabled ? IsThrobbingStateName : NotThrobbingStateName), useTransitions);
        }

        #endregion

        #region [DependencyProperties]

        #region DotSize

        public static readonly DependencyProperty DotSizeProperty = DependencyProperty.Register(nameof(DotSize),
             typeof(double), typeof(Throbber),
             new PropertyMetadata(15d));

        /// <summary>
        /// Размер кружка
        /// </summary>
        public double DotSize
        {
            get => (double)GetValue(DotSizeProperty);
            set => SetValue(DotSizeProperty, value);
        }

        #endregion

        #endregion
    }
}
