/*
 * Turns the readers, cards and certificates held by the main window context into diagnostics
 * sections, one DiagnosticsInfo per reader, per card and per certificate. Readers are read from
 * the context first. Each reader's cards are then expanded, and each card's certificates are
 * expanded from the card entries. Three internal row classes hold the intermediate values.
 * Registry card info is loaded once per call and matched to cards by name. Serial numbers,
 * subjects and alternative names are masked for OTP-family cards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using Castle.Core;
using Castle.Core.Logging;
using Welmeno.Castle.Extensions.Aspects;
using Welmeno.CardManager.Card.Info;
using Welmeno.CardManager.Infrastructure;
using Welmeno.CardManager.Security.Cryptography.X509Certificates;
using Welmeno.CardManager.Services;
using Welmeno.CardManager.ViewModels;

namespace Welmeno.CardManager.Services.Diagnostics;

/// <summary>
/// One row per reader in the context. It keeps the source view model so its cards can be expanded
/// later.
/// </summary>
internal class ReaderDiagnosticsInfo
{
	public ReaderInfoViewModel Reader { get; set; }

	public string Name { get; set; }

	public string Vendor { get; set; }

	public string TestConnectionResult { get; set; }

	public string Port { get; set; }

	public string CardAtr { get; set; }

	public string CardName { get; set; }
}

/// <summary>
/// One row per card. PinInfos and KeyInfos hold preformatted lines, and the card section joins them
/// into a multi-line value.
/// </summary>
internal class CardDiagnosticsInfo
{
	public CardInfoViewModel Card { get; set; }

	public string ReaderName { get; set; }

	public string CardName { get; set; }

	public string CardLogicalNumber { get; set; }

	public string DriverDll { get; set; }

	public string CryptoProvider { get; set; }

	public string ScKeyStorageProvider { get; set; }

	public List<string> PinInfos { get; set; }

	public List<string> KeyInfos { get; set; }
}

/// <summary>
/// One row per certificate on a card, already flattened to display strings, with masking applied.
/// </summary>
internal class CertificateDiagnosticsInfo
{
	public string Container { get; set; }

	public string SerialNumber { get; set; }

	public string Issuer { get; set; }

	public string Subject { get; set; }

	public string Validity { get; set; }

	public string State { get; set; }

	public string ExtKeyUsage { get; set; }

	public string SubjectAltName { get; set; }

	public string Template { get; set; }

	public string CertHash { get; set; }

	public string Registered { get; set; }

	public string HostedOnCard { get; set; }
}

[LoggingAspect]
public class ReadersAndCardsDiagnosticsTask : IDiagnosticsTask
{
	private readonly IMainWindowContext mainWindowContext;
	private readonly IPinActionsService pinActionsService;
	private readonly IOidTranslatorService oidTranslatorService;
	private readonly ICertificateTextService certificateTextService;
	private readonly IPinTextService pinTextService;
	private readonly IRegCardsInfoService regCardsInfoService;
	private readonly ICertificateService certificateService;

	public ILogger Logger { get; set; }

	/// <summary>
	/// Every dependency is guarded against null before assignment. Logger defaults to the null
	/// logger until a real one is injected.
	/// </summary>
	public ReadersAndCardsDiagnosticsTask(
		IMainWindowContext mainWindowContext,
		IPinActionsService pinActionsService,
		IOidTranslatorService oidTranslatorService,
		ICertificateTextService certificateTextService,
		IPinTextService pinTextService,
		IRegCardsInfoService regCardsInfoService,
		ICertificateService certificateService)
	{
		Guard.ThrowIfNull(mainWindowContext, nameof(mainWindowContext));
		Guard.ThrowIfNull(pinActionsService, nameof(pinActionsService));
		Guard.ThrowIfNull(oidTranslatorService, nameof(oidTranslatorService));
		Guard.ThrowIfNull(certificateTextService, nameof(certificateTextService));
		Guard.ThrowIfNull(pinTextService, nameof(pinTextService));
		Guard.ThrowIfNull(regCardsInfoService, nameof(regCardsInfoService));
		Guard.ThrowIfNull(certificateService, nameof(certificateService));

		this.mainWindowContext = mainWindowContext;
		this.pinActionsService = pinActionsService;
		this.oidTranslatorService = oidTranslatorService;
		this.certificateTextService = certificateTextService;
		this.pinTextService = pinTextService;
		this.regCardsInfoService = regCardsInfoService;
		this.certificateService = certificateService;
		Logger = NullLogger.Instance;
	}

	/// <summary>
	/// The result is ordered readers first, then cards, then certificates, so each section type
	/// appears as a contiguous block.
	/// </summary>
	public IEnumerable<DiagnosticsInfo> GetDiagnostics(CancellationToken cancellationToken)
	{
		var list = new List<DiagnosticsInfo>();

		// The registry card list is loaded once and shared by every GetCardInfoList call instead
		// of being reread per reader.
		var regCardInfoList = regCardsInfoService.GetCardInfo(false);
		var readerDiagnosticsInfoList = GetReaderInfoList(mainWindowContext, cancellationToken).ToList();

		// The calls to ToList force each stage immediately. Card rows are derived from the reader
		// rows' view models, and certificate rows from the card rows' view models.
		var cardInfoList = readerDiagnosticsInfoList.SelectMany(r => GetCardInfoList(r.Reader, regCardInfoList, cancellationToken)).ToList();
		var certificateInfoList = cardInfoList.SelectMany(c => GetCertificateInfoList(c.Card, cancellationToken)).ToList();

		// With no readers there can be no cards or certificates either, so an empty list is
		// returned.
		if (!readerDiagnosticsInfoList.Any())
		{
			return list;
		}

		// Union concatenates in order and drops elements equal under DiagnosticsInfo's default
		// equality.
		list.AddRange(readerDiagnosticsInfoList.Select(r => new DiagnosticsInfo()
		{
			Type = DiagnosticsType.Reader,
			Items = new List<DiagnosticsItem>()
			{
				new DiagnosticsItem { Name = "Reader name", Value = r.Name },
				new DiagnosticsItem { Name = "Reader vendor", Value = r.Vendor },
				new DiagnosticsItem { Name = "Reader test connection", Value = r.TestConnectionResult },
				new DiagnosticsItem { Name = "Reader port", Value = r.Port },
				new DiagnosticsItem { Name = "Card ATR", Value =  r.CardAtr },
				new DiagnosticsItem { Name = "Card name", Value = r.CardName },
			},
		})
		.Union(cardInfoList.Select(c => new DiagnosticsInfo()
		{
			Type = DiagnosticsType.Card,
			Items = new List<DiagnosticsItem>()
			{
				new DiagnosticsItem { Name = "Reader name", Value = c.ReaderName },
				new DiagnosticsItem { Name = "Card name", Value = c.CardName },
				new DiagnosticsItem { Name = "Card logical number", Value = c.CardLogicalNumber },
				new DiagnosticsItem { Name = "Minidriver DLL", Value = c.DriverDll },
				new DiagnosticsItem { Name = "Crypto Provider", Value = c.CryptoProvider },
				new DiagnosticsItem { Name = "Smart Card Key Storage Provider", Value = c.ScKeyStorageProvider },
				new DiagnosticsItem { Name = "PIN objects", Value = (c.PinInfos.Any() ? Environment.NewLine : string.Empty) + string.Join(Environment.NewLine, c.PinInfos) },
				new DiagnosticsItem { Name = "Container", Value = (c.KeyInfos.Any() ? Environment.NewLine : string.Empty) + string.Join(Environment.NewLine, c.KeyInfos) },
			},
		}))
		.Union(certificateInfoList.Select(c => new DiagnosticsInfo()
		{
			Type = DiagnosticsType.Certificate,
			Items = new List<DiagnosticsItem>()
			{
				new DiagnosticsItem { Name = "Container", Value = c.Container },
				new DiagnosticsItem { Name = "Serial number", Value = c.SerialNumber },
				new DiagnosticsItem { Name = "Issuer", Value = c.Issuer },
				new DiagnosticsItem { Name = "Subject", Value = c.Subject },
				new DiagnosticsItem { Name = "Validity", Value = c.Validity },
				new DiagnosticsItem { Name = "State", Value = c.State },
				new DiagnosticsItem { Name = "Extended key usage", Value = c.ExtKeyUsage },
				new DiagnosticsItem { Name = "Subject Alt Name", Value = c.SubjectAltName },
				new DiagnosticsItem { Name = "Template", Value = c.Template },
				new DiagnosticsItem { Name = "Certificate hash", Value = c.CertHash },
				new DiagnosticsItem { Name = "Registered", Value = c.Registered },
				new DiagnosticsItem { Name = "Hosted on the card", Value = c.HostedOnCard },
			},
		})));

		return list;
	}

	/// <summary>
	/// A null context or a null reader collection yields an empty list, not an exception.
	/// </summary>
	private IEnumerable<ReaderDiagnosticsInfo> GetReaderInfoList(
		IMainWindowContext context,
		CancellationToken cancellationToken)
	{
		var list = new List<ReaderDiagnosticsInfo>();

		if (context?.CardReaders == null)
		{
			return list;
		}

		foreach (var readerInfoViewModel in context.CardReaders)
		{
			// The conditional applies to the whole name expression. An unsupported card gives
			// "can't resolve the card name". A supported card with a null name gives "no card
			// detected". A missing ATR also gives "no card detected".
			var readerDiagnosticsInfo = new ReaderDiagnosticsInfo()
			{
				Reader = readerInfoViewModel,
				Name = readerInfoViewModel.ReaderInfo.Name,
				Vendor = readerInfoViewModel.ReaderInfo.VendorName,
				TestConnectionResult = readerInfoViewModel.ReaderInfo.PcscDiagMessage,
				Port = readerInfoViewModel.ReaderInfo.ChannelId,
				CardAtr = readerInfoViewModel.ReaderInfo.CardAtr?.Value ?? "no card detected",
				CardName = !readerInfoViewModel.ReaderInfo.IsCardSupported ? "can't resolve the card name" : readerInfoViewModel.ReaderInfo.CardName ?? "no card detected",
			};

			list.Add(readerDiagnosticsInfo);
		}

		return list;
	}

	/// <summary>
	/// Each PIN becomes one line. For example, a PIN named "User" with TryLimit 2 and MaxTryLimit 3
	/// shows "attempts: 1/3". When both limits are null, both default to 0 and the line reads
	/// "0/0".
	/// </summary>
	private List<string> GetPinInfoList(IEnumerable<PinInfoViewModel> pinInfoViewModels)
	{
		var pinInfoList = new List<string>();

		if (pinInfoViewModels is null)
		{
			return pinInfoList;
		}

		foreach (var pinInfoViewModel in pinInfoViewModels)
		{
			var minLength = pinActionsService.GetMinLength(pinInfoViewModel.PinInfo);
			var maxLength = pinActionsService.GetMaxLength(pinInfoViewModel.PinInfo);
			var tryLimit = pinInfoViewModel.TryLimit ?? 0;
			var maxTryLimit = pinInfoViewModel.MaxTryLimit ?? 0;
			var pinState = pinTextService.GetPinState(pinInfoViewModel, true);

			var data = $"{pinInfoViewModel.PinInfo.Name}; state: {pinState}; length: {minLength}-{maxLength}; attempts: {maxTryLimit - tryLimit}/{maxTryLimit}";
			pinInfoList.Add(data);
		}

		return pinInfoList;
	}

	/// <summary>
	/// Each key container becomes one line. A container with no associated key is labelled "empty",
	/// and its algorithm text collapses to " 0 b". A 2048-bit RSA key gives "RSA 2048 b".
	/// </summary>
	private List<string> GetKeyInfoList(IEnumerable<KeyContainerInfo> keyContainerInfos)
	{
		var keyInfoList = new List<string>();

		if (keyContainerInfos is null)
		{
			return keyInfoList;
		}

		foreach (var keyInfo in keyContainerInfos)
		{
			var key = keyInfo.AssociatedKey;
			var containerName = key?.Name ?? "empty";
			var algorithm = $"{key?.Algorithm ?? string.Empty} {key?.Length ?? 0} b";
			// The flag checks print as True or False through the default bool formatting in the
			// interpolated string.
			var signature = keyInfo.Flags.HasFlag(KeyContainerFlags.SignAllowed);
			var decrypt = keyInfo.Flags.HasFlag(KeyContainerFlags.DecryptAllowed);
			var keyGen = keyInfo.Flags.HasFlag(KeyContainerFlags.MachineKeyset);
			var keyImp = keyInfo.Flags.HasFlag(KeyContainerFlags.Exportable);

			var data = $"Container {containerName}; {algorithm}; sign: {signature}; decrypt: {decrypt}; keygen: {keyGen}; keyimp: {keyImp}";
			keyInfoList.Add(data);
		}

		return keyInfoList;
	}

	private IEnumerable<CardDiagnosticsInfo> GetCardInfoList(
		ReaderInfoViewModel readerInfoViewModel,
		List<RegCardInfo> regCardInfoList,
		CancellationToken cancellationToken)
	{
		var cardInfoList = new List<CardDiagnosticsInfo>();

		if (readerInfoViewModel?.Cards is null)
		{
			return cardInfoList;
		}

		foreach (var card in readerInfoViewModel.Cards)
		{
			// The containers are sorted by algorithm descending. Within the same algorithm,
			// containers without the KeyExchange flag come before those with it, because false
			// sorts before true. The same rule then applies to KeySignature. The ordering is lazy
			// and runs only when GetKeyInfoList enumerates it.
			var keyContainerInfos = card.CardInfo.KeyContainers
				.OrderByDescending(k => k.Algorithm)
				.ThenBy(o => o.Flags.HasFlag(KeyContainerFlags.KeyExchange))
				.ThenBy(o => o.Flags.HasFlag(KeyContainerFlags.KeySignature));

			// The first registry entry whose name equals the card name is used. With no match,
			// both provider fields fall back to "not found".
			var regCardInfo = regCardInfoList.FirstOrDefault(x => x.Name == card.CardName);

			var cardDiagnosticsInfo = new CardDiagnosticsInfo()
			{
				Card = card,
				ReaderName = card.ReaderInfo.Name,
				CardName = card.CardName,
				CardLogicalNumber = card.CardInfo.Family == CardFamily.OTP ? "*****" : card.SerialNumber,
				DriverDll = string.IsNullOrEmpty(card.ReaderInfo.CardModuleName)
					? "not found"
					: card.ReaderInfo.CardModuleName + " " + card.ReaderInfo.CardModuleVersion,
				CryptoProvider = regCardInfo?.CryptoProvider ?? "not found",
				ScKeyStorageProvider = regCardInfo?.ScKeyStorageProvider ?? "not found",
				PinInfos = GetPinInfoList(card.Pins),
				KeyInfos = GetKeyInfoList(keyContainerInfos),
			};

			cardInfoList.Add(cardDiagnosticsInfo);
		}

		return cardInfoList;
	}

	private IEnumerable<CertificateDiagnosticsInfo> GetCertificateInfoList(
		CardInfoViewModel cardInfoViewModel,
		CancellationToken cancellationToken)
	{
		var certificateInfoList = new List<CertificateDiagnosticsInfo>();

		// A null card or a null key collection yields null here, which returns an empty list.
		// Otherwise the certificates of all keys are flattened into one sequence.
		var certificateInfos = cardInfoViewModel?.Keys?.SelectMany(k => k.Certificates);
		if (certificateInfos == null)
		{
			return certificateInfoList;
		}

		foreach (var certificateInfoViewModel in certificateInfos)
		{
			// The raw bytes are parsed into an X509Certificate2 so the state, extended key usage,
			// alternative names, template and thumbprint can be read from the certificate itself.
			// The other fields come from the view model.
			var certificate = new X509Certificate2(certificateInfoViewModel.RawCertificate);
			var certificateVerificationResult = certificateInfoViewModel.CertificateVerificationResult;

			var diagnosticsInfo = new CertificateDiagnosticsInfo()
			{
				Container = certificateInfoViewModel.KeyInfo.Name,
				SerialNumber = certificateInfoViewModel.CardInfo.Family == CardFamily.OTP ? "*****" : certificateInfoViewModel.SerialNumber,
				Issuer = certificateInfoViewModel.Issuer,
				Subject = certificateInfoViewModel.CardInfo.Family == CardFamily.OTP ? "*****" : certificateInfoViewModel.Subject,
				Validity = certificateInfoViewModel.Validity,
				State = certificateTextService.GetCertificateState(certificate, certificateVerificationResult, true),
				ExtKeyUsage = certificate.GetExtendedKeyUsage(),
				SubjectAltName = certificateInfoViewModel.CardInfo.Family == CardFamily.OTP
					? "*****"
					: certificateService.GetSubjectAlternativeNames(certificate),
				Template = oidTranslatorService.ToFriendlyName(certificate.GetTemplateName()),
				CertHash = certificate.Thumbprint,
				Registered = certificateInfoViewModel.IsRegisteredInWindows ? "yes" : "no",
				HostedOnCard = certificateInfoViewModel.IsImportedOnCard ? "yes" : "no"
			};

			certificateInfoList.Add(diagnosticsInfo);
		}

		return certificateInfoList;
	}
}
