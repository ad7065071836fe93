using System;
using System.Collections.Generic;
using Welmeno.CardManager.Card.Info;
using Welmeno.CardManager.Extensions;
using Welmeno.CardManager.Resources;

namespace Welmeno.CardManager.ViewModels
{
    /// <summary>
    /// The Pin info view model.
    /// </summary>
    public class PinInfoViewModel : ReadOnlyViewModelBase, INavigationTreeViewModel
    {
        /// <summary>
        /// The navigation id.
        /// </summary>
        private string navigationId;

        /// <summary>
        /// Gets or sets the navigation id.
        /// </summary>
        public string NavigationId
        {
            get
            {
                return this.navigationId;
            }

            set
            {
                // Ordinal comparison makes the guard a plain value check, so only a real change
                // raises PropertyChanged.
                if (string.Equals(this.navigationId, value, StringComparison.Ordinal))
                {
                    return;
                }

                this.navigationId = value;
                this.RaisePropertyChanged(nameof(this.NavigationId));
            }
        }

        /// <summary>
        /// The reader info.
        /// </summary>
        private ReaderInfo readerInfo;

        /// <summary>
        /// Gets or sets the reader info.
        /// </summary>
        /// <value>
        /// The reader info.
        /// </value>
        public ReaderInfo ReaderInfo
        {
            get
            {
                return this.readerInfo;
            }

            set
            {
                // Equals here is the static object.Equals, which handles null on either side and
                // otherwise uses ReaderInfo's own Equals, so an equal instance raises no change.
                if (Equals(this.readerInfo, value))
                {
                    return;
                }

                this.readerInfo = value;
                this.RaisePropertyChanged(nameof(this.ReaderInfo));
            }
        }

        /// <summary>
        /// The card info.
        /// </summary>
        private CardInfo cardInfo;

        /// <summary>
        /// Gets or sets the card info.
        /// </summary>
        /// <value>
        /// The card info.
        /// </value>
        public CardInfo CardInfo
        {
            get
            {
                return this.cardInfo;
            }

            set
            {
                if (Equals(this.cardInfo, value))
                {
                    return;
                }

                // ImagePath and UnblockText are computed from CardInfo, so bindings on them must
                // be told to re-read whenever the card info is replaced.
                this.cardInfo = value;
                // The derived names are raised before CardInfo itself; listeners that read
                // CardInfo on that last event already see the new icon and text.
                this.RaisePropertyChanged(nameof(this.ImagePath));
                this.RaisePropertyChanged(nameof(this.UnblockText));
                this.RaisePropertyChanged(nameof(this.CardInfo));
            }
        }

        /// <summary>
        /// The Pin info.
        /// </summary>
        private PinInfo pinInfo;

        /// <summary>
        /// Gets or sets the Pin info.
        /// </summary>
        /// <value>
        /// The Pin info.
        /// </value>
        public PinInfo PinInfo
        {
            get
            {
                return this.pinInfo;
            }

            set
            {
                if (Equals(this.pinInfo, value))
                {
                    return;
                }

                // The icon and the context menu text both depend on PinInfo, so both derived names
                // are raised here as well as PinInfo.
                this.pinInfo = value;
                this.RaisePropertyChanged(nameof(this.ImagePath));
                this.RaisePropertyChanged(nameof(this.UnblockText));
                this.RaisePropertyChanged(nameof(this.PinInfo));
            }
        }

        /// <summary>
        /// The is expanded.
        /// </summary>
        private bool isExpanded = true;

        /// <summary>
        /// Gets or sets a value whether the item is expanded in the navigation tab.
        /// </summary>
        public bool IsExpanded
        {
            get
            {
                return this.isExpanded;
            }

            set
            {
                if (this.isExpanded == value)
                {
                    return;
                }

                this.isExpanded = value;
                this.RaisePropertyChanged(nameof(this.IsExpanded));
            }
        }

        /// <summary>
        /// The name.
        /// </summary>
        private string name;

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        public string Name
        {
            get
            {
                return this.name;
            }

            set
            {
                if (string.Equals(this.name, value, StringComparison.Ordinal))
                {
                    return;
                }

                this.name = value;
                this.RaisePropertyChanged(nameof(this.Name));
            }
        }

        /// <summary>
        /// Gets the navigation tree parent element.
        /// </summary>
        public INavigationTreeViewModel Parent => this.Card;

        /// <summary>
        /// Gets the navigation tree children.
        /// </summary>
        public IEnumerable<INavigationTreeViewModel> Children => null;

        /// <summary>
        /// Gets the image path.
        /// </summary>
        public string ImagePath => this.GetImagePath();

        /// <summary>
        /// Gets the overlay image key for the node icon in the navigation tree.
        /// </summary>
        public string OverlayImageKey => null;

        /// <summary>
        /// Refreshes the image for elements that changes their icon depending on view model state.
        /// </summary>
        public void RefreshImage()
        {
            this.RaisePropertyChanged(nameof(this.ImagePath));
        }

        /// <summary>
        /// The id.
        /// </summary>
        private string id;

        /// <summary>
        /// Gets or sets the id.
        /// </summary>
        public string Id
        {
            get
            {
                return this.id;
            }

            set
            {
                if (string.Equals(this.id, value, StringComparison.Ordinal))
                {
                    return;
                }

                this.id = value;
                this.RaisePropertyChanged(nameof(this.Id));
            }
        }

        /// <summary>
        /// The type.
        /// </summary>
        private string type;

        /// <summary>
        /// Gets or sets the type.
        /// </summary>
        public string Type
        {
            get
            {
                return this.type;
            }

            set
            {
                if (string.Equals(this.type, value, StringComparison.Ordinal))
                {
                    return;
                }

                this.type = value;
                this.RaisePropertyChanged(nameof(this.Type));
            }
        }

        /// <summary>
        /// The try limit.
        /// </summary>
        private int? tryLimit;

        /// <summary>
        /// Gets the try limit.
        /// </summary>
        public int? TryLimit
        {
            get
            {
                return this.tryLimit;
            }

            internal set
            {
                // Equals on the boxed int? values treats two nulls as equal and null against a
                // number as a change.
                if (Equals(this.tryLimit, value))
                {
                    return;
                }

                this.tryLimit = value;
                this.RaisePropertyChanged(nameof(this.TryLimit));
            }
        }

        /// <summary>
        /// The max try limit.
        /// </summary>
        private int? maxTryLimit;

        /// <summary>
        /// Gets the max try limit.
        /// </summary>
        public int? MaxTryLimit
        {
            get
            {
                return this.maxTryLimit;
            }

            internal set
            {
                if (Equals(this.maxTryLimit, value))
                {
                    return;
                }

                this.maxTryLimit = value;
                this.RaisePropertyChanged(nameof(this.MaxTryLimit));
            }
        }

        /// <summary>
        /// The min Pin length.
        /// </summary>
        private int? minPinLength;

        /// <summary>
        /// Gets the min Pin length.
        /// </summary>
        public int? MinPinLength
        {
            get
            {
                return this.minPinLength;
            }

            internal set
            {
                if (Equals(this.minPinLength, value))
                {
                    return;
                }

                this.minPinLength = value;
                this.RaisePropertyChanged(nameof(this.MinPinLength));
            }
        }

        /// <summary>
        /// The max Pin length.
        /// </summary>
        private int? maxPinLength;

        /// <summary>
        /// Gets the max Pin length.
        /// </summary>
        public int? MaxPinLength
        {
            get
            {
                return this.maxPinLength;
            }

            internal set
            {
                if (Equals(this.maxPinLength, value))
                {
                    return;
                }

                this.maxPinLength = value;
                this.RaisePropertyChanged(nameof(this.MaxPinLength));
            }
        }

        /// <summary>
        /// The is initialized.
        /// </summary>
        private bool? isInitialized;

        /// <summary>
        /// Gets whether this Pin is initialized.
        /// </summary>
        public bool? IsInitialized
        {
            get
            {
                return this.isInitialized;
            }

            internal set
            {
                // The nullable bool keeps three states: null means unknown, and each change among
                // null, true and false is raised.
                if (Equals(this.isInitialized, value))
                {
                    return;
                }

                this.isInitialized = value;
                this.RaisePropertyChanged(nameof(this.IsInitialized));
            }
        }

        /// <summary>
        /// The is blocked.
        /// </summary>
        private bool? isBlocked;

        /// <summary>
        /// Gets whether the Pin is blocked.
        /// </summary>
        public bool? IsBlocked
        {
            get
            {
                return this.isBlocked;
            }

            internal set
            {
                if (Equals(this.isBlocked, value))
                {
                    return;
                }

                this.isBlocked = value;
                this.RaisePropertyChanged(nameof(this.IsBlocked));
            }
        }

        /// <summary>
        /// The reader.
        /// </summary>
        private ReaderInfoViewModel reader;

        /// <summary>
        /// Gets or sets the reader.
        /// </summary>
        public ReaderInfoViewModel Reader
        {
            get
            {
                return this.reader;
            }

            set
            {
                if (Equals(this.reader, value))
                {
                    return;
                }

                this.reader = value;
                this.RaisePropertyChanged(nameof(this.Reader));
            }
        }

        /// <summary>
        /// The card.
        /// </summary>
        private CardInfoViewModel card;

        /// <summary>
        /// Gets or sets the card.
        /// </summary>
        public CardInfoViewModel Card
        {
            get
            {
                return this.card;
            }

            set
            {
                if (Equals(this.card, value))
                {
                    return;
                }

                this.card = value;
                // Parent is computed from Card, so the tree binding on Parent is told of the
                // change as well.
                this.RaisePropertyChanged(nameof(this.Parent));
                this.RaisePropertyChanged(nameof(this.Card));
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is a Pin object.
        /// </summary>
        public bool IsPinObject => true;

        /// <summary>
        /// Gets the unblock text.
        /// </summary>
        public string UnblockText =>
            this.PinInfo != null && this.CardInfo.GetIsPinInitialized(this.PinInfo)
                ? StringResources.MainWindow_ContextMenu_PinObject_Unblock
                : StringResources.MainWindow_ContextMenu_PinObject_Initialize;

        /// <summary>
        /// Gets the image path.
        /// </summary>
        /// <returns>
        /// The image path.
        /// </returns>
        private string GetImagePath()
        {
            // The state checks on CardInfo run only when PinInfo is set, and each one reads
            // CardInfo without a null check, so CardInfo must also be set by then.
            if (this.PinInfo != null)
            {
                var isInitialized = this.CardInfo.GetIsPinInitialized(this.PinInfo);
                var isBlocked = this.CardInfo.GetIsPinBlocked(this.PinInfo);
                var isTemporary = this.CardInfo.GetIsPinTemporary(this.PinInfo);
                var isValid = this.CardInfo.GetIsPinValid(this.PinInfo);

                // Order decides the icon when several states hold: not initialized comes first,
                // then blocked, then invalid. A PIN that is blocked and not initialized shows as
                // not initialized.
                if (!isInitialized)
                {
                    return "PinObjectNotInitialized";
                }

                if (isBlocked)
                {
                    return "PinObjectBlocked";
                }

                // An initialized, unblocked PIN that is not valid shares the not-initialized icon.
                if (!isValid)
                {
                    return "PinObjectNotInitialized";
                }

                return "PinObject";
            }

            // With no PinInfo the node shows the not-initialized icon.
            return "PinObjectNotInitialized";
        }
    }
}
