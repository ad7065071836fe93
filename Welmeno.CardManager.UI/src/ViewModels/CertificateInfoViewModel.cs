using System;
using System.Collections.Generic;
using Welmeno.CardManager.Card.Info;
using Welmeno.CardManager.Services;

namespace Welmeno.CardManager.ViewModels
{
    /// <summary>
    /// The certificate info view model.
    /// </summary>
    public class CertificateInfoViewModel : ReadOnlyViewModelBase, INavigationTreeViewModel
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

                this.keyInfo = value;
                this.RaisePropertyChanged(nameof(this.KeyInfo));
            }
        }

        /// <summary>
        /// The certificate info.
        /// </summary>
        private CertificateInfo certificateInfo;

        /// <summary>
        /// Gets or sets the certificate info.
        /// </summary>
        public CertificateInfo CertificateInfo
        {
            get
            {
                return this.certificateInfo;
            }

            set
            {
                if (Equals(this.certificateInfo, value))
                {
                    return;
                }

                this.certificateInfo = value;
                this.RaisePropertyChanged(nameof(this.CertificateInfo));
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
        public INavigationTreeViewModel Parent => this.Key;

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
        /// The serial number.
        /// </summary>
        private string serialNumber;

        /// <summary>
        /// Gets or sets the serial number.
        /// </summary>
        public string SerialNumber
        {
            get
            {
                return this.serialNumber;
            }

            set
            {
                if (string.Equals(this.serialNumber, value, StringComparison.Ordinal))
                {
                    return;
                }

                this.serialNumber = value;
                this.RaisePropertyChanged(nameof(this.SerialNumber));
            }
        }

        /// <summary>
        /// The issuer.
        /// </summary>
        private string issuer;

        /// <summary>
        /// Gets or sets the issuer.
        /// </summary>
        public string Issuer
        {
            get
            {
                return this.issuer;
            }

            set
            {
                if (string.Equals(this.issuer, value, StringComparison.Ordinal))
                {
                    return;
                }

                this.issuer = value;
                this.RaisePropertyChanged(nameof(this.Issuer));
            }
        }

        /// <summary>
        /// The subject.
        /// </summary>
        private string subject;

        /// <summary>
        /// Gets or sets the subject.
        /// </summary>
        public string Subject
        {
            get
            {
                return this.subject;
            }

            set
            {
                if (string.Equals(this.subject, value, StringComparison.Ordinal))
                {
                    return;
                }

                this.subject = value;
                this.RaisePropertyChanged(nameof(this.Subject));
            }
        }

        /// <summary>
        /// The valid from.
        /// </summary>
        private DateTime validFrom;

        /// <summary>
        /// Gets or sets the valid from.
        /// </summary>
        public DateTime ValidFrom
        {
            get
            {
                return this.validFrom;
            }

            set
            {
                // Equals on boxed DateTime values compares the values, not the boxes, so setting
                // an equal time raises nothing.
                if (Equals(this.validFrom, value))
                {
                    return;
                }

                this.validFrom = value;
                // Validity is formatted from ValidFrom and ValidTo, so both setters raise it.
                this.RaisePropertyChanged(nameof(this.Validity));
                this.RaisePropertyChanged(nameof(this.ValidFrom));
            }
        }

        /// <summary>
        /// The valid to.
        /// </summary>
        private DateTime validTo;

        /// <summary>
        /// Gets or sets the valid to.
        /// </summary>
        public DateTime ValidTo
        {
            get
            {
                return this.validTo;
            }

            set
            {
                if (Equals(this.validTo, value))
                {
                    return;
                }

                this.validTo = value;
                this.RaisePropertyChanged(nameof(this.Validity));
                this.RaisePropertyChanged(nameof(this.ValidTo));
            }
        }

        /// <summary>
        /// Gets the validity.
        /// </summary>
        public string Validity => $"{this.ValidFrom} - {this.ValidTo}";

        /// <summary>
        /// The is imported on card.
        /// </summary>
        private bool isImportedOnCard;

        /// <summary>
        /// Gets or sets the is imported on card.
        /// </summary>
        public bool IsImportedOnCard
        {
            get
            {
                return this.isImportedOnCard;
            }

            set
            {
                if (this.isImportedOnCard == value)
                {
                    return;
                }

                this.isImportedOnCard = value;
                this.RaisePropertyChanged(nameof(this.IsImportedOnCard));
                // ImagePath is raised here though the icon is computed from IsValid alone; raising
                // it makes bindings re-read it, and the value stays the same.
                this.RaisePropertyChanged(nameof(this.ImagePath));
            }
        }

        /// <summary>
        /// The is present in windows.
        /// </summary>
        private bool isPresentInWindows;

        /// <summary>
        /// Gets or sets the is present in windows.
        /// </summary>
        public bool IsPresentInWindows
        {
            get
            {
                return this.isPresentInWindows;
            }

            set
            {
                if (this.isPresentInWindows == value)
                {
                    return;
                }

                this.isPresentInWindows = value;
                this.RaisePropertyChanged(nameof(this.IsPresentInWindows));
                this.RaisePropertyChanged(nameof(this.ImagePath));
            }
        }

        /// <summary>
        /// The is registered in windows.
        /// </summary>
        private bool isRegisteredInWindows;

        /// <summary>
        /// Gets or sets the is registered in windows.
        /// </summary>
        public bool IsRegisteredInWindows
        {
            get
            {
                return this.isRegisteredInWindows;
            }

            set
            {
                if (this.isRegisteredInWindows == value)
                {
                    return;
                }

                this.isRegisteredInWindows = value;
                this.RaisePropertyChanged(nameof(this.IsRegisteredInWindows));
                this.RaisePropertyChanged(nameof(this.ImagePath));
            }
        }

        /// <summary>
        /// The fingerprint.
        /// </summary>
        private string fingerprint;

        /// <summary>
        /// Gets or sets the fingerprint.
        /// </summary>
        public string Fingerprint
        {
            get
            {
                return this.fingerprint;
            }

            set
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
        /// The raw certificate.
        /// </summary>
        private byte[] rawCertificate;

        /// <summary>
        /// Gets or sets the raw certificate.
        /// </summary>
        public byte[] RawCertificate
        {
            get
            {
                return this.rawCertificate;
            }

            set
            {
                // Equals on arrays compares references, so a new array with the same bytes counts
                // as a change, and editing the array in place raises nothing.
                if (Equals(this.rawCertificate, value))
                {
                    return;
                }

                this.rawCertificate = value;
                this.RaisePropertyChanged(nameof(this.RawCertificate));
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
                this.RaisePropertyChanged(nameof(this.Card));
            }
        }

        /// <summary>
        /// The key.
        /// </summary>
        private KeyInfoViewModel key;

        /// <summary>
        /// Gets or sets the key.
        /// </summary>
        public KeyInfoViewModel Key
        {
            get
            {
                return this.key;
            }

            set
            {
                if (Equals(this.key, value))
                {
                    return;
                }

                this.key = value;
                // Parent is computed from Key, so the tree binding on Parent is told of the change
                // too.
                this.RaisePropertyChanged(nameof(this.Parent));
                this.RaisePropertyChanged(nameof(this.Key));
            }
        }

        /// <summary>
        /// The is valid.
        /// </summary>
        private bool? isValid;

        /// <summary>
        /// Gets or sets the is valid.
        /// </summary>
        public bool? IsValid
        {
            get
            {
                return this.isValid;
            }

            // Null means validity has not been determined, and the node then shows the unknown
            // icon.
            set
            {
                if (Equals(this.isValid, value))
                {
                    return;
                }

                this.isValid = value;
                // The icon depends only on this value, so ImagePath is raised with every change.
                this.RaisePropertyChanged(nameof(this.ImagePath));
                this.RaisePropertyChanged(nameof(this.IsValid));
            }
        }

        /// <summary>
        /// The certificate verification result.
        /// </summary>
        private CertificateVerificationResult certificateVerificationResult;

        /// <summary>
        /// Gets or sets the certificate verification result.
        /// </summary>
        public CertificateVerificationResult CertificateVerificationResult
        {
            get
            {
                return this.certificateVerificationResult;
            }

            set
            {
                if (Equals(this.certificateVerificationResult, value))
                {
                    return;
                }

                this.certificateVerificationResult = value;
                this.RaisePropertyChanged(nameof(this.CertificateVerificationResult));
            }
        }

        /// <summary>
        /// The certificate verification exception.
        /// </summary>
        private Exception certificateVerificationException;

        /// <summary>
        /// Gets or sets the certificate verification exception.
        /// </summary>
        public Exception CertificateVerificationException
        {
            get
            {
                return this.certificateVerificationException;
            }

            set
            {
                // Equals on exceptions compares references, so each new exception instance counts
                // as a change.
                if (Equals(this.certificateVerificationException, value))
                {
                    return;
                }

                this.certificateVerificationException = value;
                this.RaisePropertyChanged(nameof(this.CertificateVerificationException));
            }
        }

        /// <summary>
        /// Gets the image path.
        /// </summary>
        /// <returns>
        /// The image path.
        /// </returns>
        private string GetImagePath()
        {
            // Only a known validity chooses between the valid and error icons. The verification
            // result and exception are not consulted.
            if (this.IsValid.HasValue)
            {
                return this.IsValid.Value ? "Certificate" : "CertificateError";
            }

            return "CertificateUnknown";
        }
    }
}
