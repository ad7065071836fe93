/*
 * Holds one CA certificate's details and state for display as a leaf node in the card navigation
 * tree, with the card view model as its parent. Each property setter ignores a value equal to the
 * current one and otherwise stores it and raises a change notification through the base class.
 * Setters that feed computed members also notify those: ValidFrom and ValidTo notify Validity,
 * IsValid notifies ImagePath, and Card notifies Parent. The tree icon key is chosen from the
 * three-state IsValid.
 */
namespace Welmeno.CardManager.ViewModels;

using System;
using Card.Info;
using Welmeno.CardManager.Services;

public class CaCertificateInfoViewModel : ReadOnlyViewModelBase, INavigationTreeViewModel
{
    private string _navigationId;
    private ReaderInfo _readerInfo;
    private CardInfo _cardInfo;
    private CaCertificateInfo _caCertificateInfo;

    public string NavigationId
    {
        get => _navigationId;
        set
        {
            // Ordinal comparison treats IDs that differ only in case as a change; two nulls are
            // equal, so repeated null assignments raise nothing.
            if (string.Equals(_navigationId, value, StringComparison.Ordinal))
            {
                return;
            }

            _navigationId = value;
            // With no argument, RaisePropertyChanged receives the caller's name, NavigationId,
            // through CallerMemberName.
            RaisePropertyChanged();
        }
    }

    public ReaderInfo ReaderInfo
    {
        get => _readerInfo;
        set
        {
            // Static object.Equals handles null on either side and otherwise defers to the type's
            // own Equals.
            if (Equals(_readerInfo, value))
            {
                return;
            }

            _readerInfo = value;
            RaisePropertyChanged();
        }
    }

    public CardInfo CardInfo
    {
        get => _cardInfo;
        set
        {
            if (Equals(_cardInfo, value))
            {
                return;
            }

            _cardInfo = value;
            RaisePropertyChanged();
        }
    }

    public CaCertificateInfo CaCertificateInfo
    {
        get => _caCertificateInfo;
        set
        {
            if (Equals(_caCertificateInfo, value))
            {
                return;
            }

            _caCertificateInfo = value;
            RaisePropertyChanged();
        }
    }

    /// <summary>
    /// Starts true, so the node is shown expanded until it is set otherwise.
    /// </summary>
    private bool _isExpanded = true;

    public bool IsExpanded
    {
        get => _isExpanded;
        set
        {
            if (_isExpanded == value)
            {
                return;
            }

            _isExpanded = value;
            RaisePropertyChanged();
        }
    }

    private string _name;

    public string Name
    {
        get => _name;
        set
        {
            if (string.Equals(_name, value, StringComparison.Ordinal))
            {
                return;
            }

            _name = value;
            RaisePropertyChanged();
        }
    }

    /// <summary>
    /// The tree parent is whatever Card holds, so assigning Card also raises a notification for
    /// Parent.
    /// </summary>
    public INavigationTreeViewModel Parent => Card;

    /// <summary>
    /// Returns null rather than an empty sequence, so code walking the tree sees null for this
    /// leaf.
    /// </summary>
    public System.Collections.Generic.IEnumerable<INavigationTreeViewModel> Children => null;

    /// <summary>
    /// Computed on each read from IsValid, not stored.
    /// </summary>
    public string ImagePath => GetImagePath();

    public string OverlayImageKey => null;

    /// <summary>
    /// Makes bindings re-read ImagePath without changing any state.
    /// </summary>
    public void RefreshImage() => RaisePropertyChanged(nameof(ImagePath));

    private string _serialNumber;

    public string SerialNumber
    {
        get => _serialNumber;
        set
        {
            if (string.Equals(_serialNumber, value, StringComparison.Ordinal))
            {
                return;
            }

            _serialNumber = value;
            RaisePropertyChanged();
        }
    }

    private string _issuer;

    public string Issuer
    {
        get => _issuer;
        set
        {
            if (string.Equals(_issuer, value, StringComparison.Ordinal))
            {
                return;
            }

            _issuer = value;
            RaisePropertyChanged();
        }
    }

    private string _subject;

    public string Subject
    {
        get => _subject;
        set
        {
            if (string.Equals(_subject, value, StringComparison.Ordinal))
            {
                return;
            }

            _subject = value;
            RaisePropertyChanged();
        }
    }

    private DateTime _validFrom;

    public DateTime ValidFrom
    {
        get => _validFrom;
        set
        {
            // DateTime equality compares ticks only; Kind is not compared.
            if (_validFrom == value)
            {
                return;
            }

            _validFrom = value;
            // Validity is built from both dates, so it is notified before the property itself.
            RaisePropertyChanged(nameof(Validity));
            RaisePropertyChanged();
        }
    }

    private DateTime _validTo;

    public DateTime ValidTo
    {
        get => _validTo;
        set
        {
            if (_validTo == value)
            {
                return;
            }

            _validTo = value;
            RaisePropertyChanged(nameof(Validity));
            RaisePropertyChanged();
        }
    }

    /// <summary>
    /// Interpolation formats both dates with the current culture's default format; unset dates show
    /// as DateTime.MinValue.
    /// </summary>
    public string Validity => $"{ValidFrom} - {ValidTo}";

    private string _fingerprint;

    public string Fingerprint
    {
        get => _fingerprint;
        set
        {
            if (string.Equals(_fingerprint, value, StringComparison.Ordinal))
            {
                return;
            }

            _fingerprint = value;
            RaisePropertyChanged();
        }
    }

    private byte[] _rawCertificate;

    public byte[] RawCertificate
    {
        get => _rawCertificate;
        set
        {
            // Compares array references, so assigning a different array with identical bytes still
            // raises a notification.
            if (_rawCertificate == value)
            {
                return;
            }

            _rawCertificate = value;
            RaisePropertyChanged();
        }
    }

    private ReaderInfoViewModel _reader;

    public ReaderInfoViewModel Reader
    {
        get => _reader;
        set
        {
            if (Equals(_reader, value))
            {
                return;
            }

            _reader = value;
            RaisePropertyChanged();
        }
    }

    private CardInfoViewModel _card;

    public CardInfoViewModel Card
    {
        get => _card;
        set
        {
            if (Equals(_card, value))
            {
                return;
            }

            _card = value;
            // Parent returns Card, so its bound value changes too.
            RaisePropertyChanged(nameof(Parent));
            RaisePropertyChanged();
        }
    }

    private bool? _isValid;

    public bool? IsValid
    {
        get => _isValid;
        set
        {
            // Lifted comparison: null equals null, but null differs from false, so moving from
            // unknown to invalid notifies.
            if (_isValid == value)
            {
                return;
            }

            _isValid = value;
            // The icon key depends on IsValid.
            RaisePropertyChanged(nameof(ImagePath));
            RaisePropertyChanged();
        }
    }

    private CertificateVerificationResult _certificateVerificationResult;

    public CertificateVerificationResult CertificateVerificationResult
    {
        get => _certificateVerificationResult;
        set
        {
            // Uses the result type's Equals, so an equal but distinct result object raises
            // nothing.
            if (Equals(_certificateVerificationResult, value))
            {
                return;
            }

            _certificateVerificationResult = value;
            RaisePropertyChanged();
        }
    }

    private Exception _certificateVerificationException;

    public Exception CertificateVerificationException
    {
        get => _certificateVerificationException;
        set
        {
            // Compares references, so a different exception instance always counts as a change.
            if (_certificateVerificationException == value)
            {
                return;
            }

            _certificateVerificationException = value;
            RaisePropertyChanged();
        }
    }

    private string GetImagePath()
    {
        // Null means not yet verified and yields CertificateUnknown; false yields
        // CertificateRootError and true yields CertificateRoot.
        if (IsValid.HasValue)
        {
            if (!IsValid.Value)
            {
                return "CertificateRootError";
            }

            return "CertificateRoot";
        }

        return "CertificateUnknown";
    }
}
