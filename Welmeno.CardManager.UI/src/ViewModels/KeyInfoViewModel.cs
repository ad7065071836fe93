using System;
using System.Collections.Generic;
using Welmeno.CardManager.Card.Info;

namespace Welmeno.CardManager.ViewModels
{
    /// <summary>
    /// The key container info view model.
    /// </summary>
    public class KeyInfoViewModel : ReadOnlyViewModelBase, INavigationTreeViewModel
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

                this.cardInfo = value;
                this.RaisePropertyChanged(nameof(this.CardInfo));
            }
        }

        /// <summary>
        /// The key info.
        /// </summary>
        private KeyInfo keyInfo;

        /// <summary>
        /// Gets or sets the key info.
        /// </summary>
        public KeyInfo KeyInfo
        {
            get
            {
                return this.keyInfo;
            }

            set
            {
                if (Equals(this.keyInfo, value))
                {
                    return;
                }

                // The icon and the default-key overlay are both computed from KeyInfo, so both
                // derived names are raised along with KeyInfo.
                this.keyInfo = value;
                this.RaisePropertyChanged(nameof(this.ImagePath));
                this.RaisePropertyChanged(nameof(this.OverlayImageKey));
                this.RaisePropertyChanged(nameof(this.KeyInfo));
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
        public INavigationTreeViewModel Parent => this.Reader;

        /// <summary>
        /// Gets the navigation tree children.
        /// </summary>
        public IEnumerable<INavigationTreeViewModel> Children => this.Certificates;

        /// <summary>
        /// Gets the image path.
        /// </summary>
        public string ImagePath => this.GetImagePath();

        /// <summary>
        /// Gets the overlay image key for the node icon in the navigation tree.
        /// </summary>
        public string OverlayImageKey => this.GetOverlayImageKey();

        /// <summary>
        /// Refreshes the image for elements that changes their icon depending on view model state.
        /// </summary>
        public void RefreshImage()
        {
            this.RaisePropertyChanged(nameof(this.ImagePath));
        }

        /// <summary>
        /// The algorithm group.
        /// </summary>
        private string algorithmGroup;

        /// <summary>
        /// Gets the algorithm group.
        /// </summary>
        public string AlgorithmGroup
        {
            get
            {
                return this.algorithmGroup;
            }

            internal set
            {
                if (string.Equals(this.algorithmGroup, value, StringComparison.Ordinal))
                {
                    return;
                }

                this.algorithmGroup = value;
                this.RaisePropertyChanged(nameof(this.AlgorithmGroup));
            }
        }

        /// <summary>
        /// The algorithm.
        /// </summary>
        private string algorithm;

        /// <summary>
        /// Gets the algorithm.
        /// </summary>
        public string Algorithm
        {
            get
            {
                return this.algorithm;
            }

            internal set
            {
                if (string.Equals(this.algorithm, value, StringComparison.Ordinal))
                {
                    return;
                }

                this.algorithm = value;
                this.RaisePropertyChanged(nameof(this.Algorithm));
            }
        }

        /// <summary>
        /// The key spec.
        /// </summary>
        private string keySpec;

        /// <summary>
        /// Gets the key spec.
        /// </summary>
        public string KeySpec
        {
            get
            {
                return this.keySpec;
            }

            internal set
            {
                if (string.Equals(this.keySpec, value, StringComparison.Ordinal))
                {
                    return;
                }

                this.keySpec = value;
                this.RaisePropertyChanged(nameof(this.KeySpec));
            }
        }

        /// <summary>
        /// The fingerprint.
        /// </summary>
        private string fingerprint;

        /// <summary>
        /// Gets the fingerprint.
        /// </summary>
        public string Fingerprint
        {
            get
            {
                return this.fingerprint;
            }

            internal set
            {
                if (string.Equals(this.fingerprint, value, StringComparison.Ordinal))
                {
                    return;
                }

                this.fingerprint = value;
                this.RaisePropertyChanged(nameof(this.Fingerprint));
            }
        }

        /// <summary>
        /// The length.
        /// </summary>
        private uint? length;

        /// <summary>
        /// Gets the length.
        /// </summary>
        public uint? Length
        {
            get
            {
                return this.length;
            }

            // Equals on the boxed uint? values treats two nulls as equal and null against a number
            // as a change.
            internal set
            {
                if (Equals(this.length, value))
                {
                    return;
                }

                this.length = value;
                this.RaisePropertyChanged(nameof(this.Length));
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
                // Parent is computed from Reader, so Parent is raised whenever the reader changes.
                this.RaisePropertyChanged(nameof(this.Parent));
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
                this.RaisePropertyChanged(nameof(this.Card));
            }
        }

        /// <summary>
        /// The certificates.
        /// </summary>
        private IEnumerable<CertificateInfoViewModel> certificates;

        /// <summary>
        /// Gets or sets the certificates.
        /// </summary>
        public IEnumerable<CertificateInfoViewModel> Certificates
        {
            get
            {
                return this.certificates;
            }

            set
            {
                // Equals on sequences compares references, so a different collection holding the
                // same items still counts as a change, and adding to the same collection raises
                // nothing.
                if (Equals(this.certificates, value))
                {
                    return;
                }

                this.certificates = value;
                // Children returns Certificates, so the tree binding on Children must be told of
                // the change too.
                this.RaisePropertyChanged(nameof(this.Children));
                this.RaisePropertyChanged(nameof(this.Certificates));
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is a Pin object.
        /// </summary>
        public bool IsPinObject => false;

        /// <summary>
        /// Gets the image path.
        /// </summary>
        /// <returns>
        /// The image path.
        /// </returns>
        private string GetImagePath()
        {
            if (this.KeyInfo != null)
            {
                // The icon follows the key's own certificate, not the Certificates child nodes, so
                // changes to a child do not change this icon.
                var certificate = this.KeyInfo.Certificate;
                if (certificate != null)
                {
                    // On-card import is checked before presence in Windows, so a certificate that
                    // is both gets the on-card icon.
                    if (certificate.IsImportedOnCard)
                    {
                        return "KeyContainerCertificate";
                    }

                    if (certificate.IsPresentInWindows)
                    {
                        return "KeyContainerWindows";
                    }
                }

                // A key with no certificate, or one neither on the card nor in Windows, gets the
                // plain container icon.
                return "KeyContainer";
            }

            // With no KeyInfo the node shows the empty-container icon.
            return "KeyContainerEmpty";
        }

        /// <summary>
        /// Gets the overlay image key.
        /// </summary>
        /// <returns>
        /// The overlay image key.
        /// </returns>
        private string GetOverlayImageKey()
        {
            if (this.KeyInfo != null && this.KeyInfo.IsDefaultContainer)
            {
                return "DefaultKeyOverlay";
            }

            return null;
        }
    }
}
