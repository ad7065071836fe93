/*
 * Holds the state a dialog window binds to: a localized title, the hosted UserControl set through
 * ShowContent, and a CanClose flag with its negation CancelClose. Notifications go through
 * OnPropertyChanged, which uses the caller's member name by default. When a setter also changes a
 * derived property, it raises that property by name.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Controls;
using Castle.Core.Logging;
using Welmeno.CardManager.Services;

// ReSharper disable ExplicitCallerInfoArgument

namespace Welmeno.CardManager.ViewModels
{
    public class DialogWindowViewModel : INotifyPropertyChanged, IDialogWindowViewModel
    {
        #region Public Properties

        public string WindowTitle
        {
            get => windowTitle;

            set
            {
                if (String.Equals(windowTitle, value, StringComparison.Ordinal))
                    return;

                windowTitle = value;

                OnPropertyChanged();
            }
        }

        public ILogger Logger
        {
            get => logger;

            set
            {
                if (Equals(logger, value))
                    return;

                logger = value;

                OnPropertyChanged();
            }
        }

        /// <summary>
        /// CancelClose has no setter, so this setter raises it first and then raises CanClose
        /// itself.
        /// </summary>
        public bool CanClose
        {
            get => canClose;

            set
            {
                if (canClose == value)
                    return;

                canClose = value;

                OnPropertyChanged(nameof(CancelClose));

                OnPropertyChanged();
            }
        }

        public bool CancelClose => !CanClose;

        /// <summary>
        /// Only ShowContent replaces the content. Assigning the same instance again raises no
        /// notification.
        /// </summary>
        public UserControl ContentView
        {
            get => contentView;

            private set
            {
                if (Equals(contentView, value))
                    return;

                contentView = value;

                OnPropertyChanged();
            }
        }

        #endregion

        #region Ctor

        /// <summary>
        /// The title comes from the DialogWindowView_Title resource, and the logger starts as
        /// NullLogger.Instance, so logging needs no null check.
        /// </summary>
        public DialogWindowViewModel(ILocalizationService localizationService)
        {
            Guard.ThrowIfNull(localizationService, nameof(localizationService));

            this.localizationService = localizationService;

            WindowTitle = localizationService.GetLocalizedText("DialogWindowView_Title");
            Logger = NullLogger.Instance;

            Initialize();
        }

        #endregion

        #region Public methods

        public void ShowContent(UserControl control)
        {
            ContentView = control;
        }

        #endregion

        private void Initialize()
        {
        }

        string windowTitle;
        ILogger logger;
        private readonly ILocalizationService localizationService;
        private bool canClose;
        private UserControl contentView;

        #region INotifyPropertyChanged implementation
        
        /// <summary>
        /// Starts with an empty handler, so the event is non-null from construction even when
        /// nothing has subscribed.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged = (o, e) => { };

        /// <summary>
        /// CallerMemberName fills in the calling setter's property name, so only cross-property
        /// raises such as CancelClose pass a name explicitly.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
    }
}
