/*
 * Wraps one smart card in one named reader: it builds a model of the card's PINs, key containers,
 * keys and certificates, and runs PIN, key and certificate operations on it. Data comes through
 * two channels. A minidriver context from the wrapped MinidriverCard supplies PIN state, free
 * space, the container map and CA roots. The Windows smart card key storage provider, bound to the
 * reader by name, supplies keys, signatures and certificates, and EopV3_ZP008 cards also consult a
 * system applet. Each mutating operation refreshes PIN state afterwards through a fresh minidriver
 * context, and transaction-based methods reuse the caller's context.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Security;
using System.Security.Cryptography.X509Certificates;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using Welmeno.CardManager.Card.Logging;
using Welmeno.CardManager.Card.Info;
using Welmeno.CardManager.Card.Util;
using Welmeno.CardManager.Card.SPE;
using Welmeno.CardManager.Card.Win32.MD;
using Welmeno.CardManager.Card.Win32.KSP;
using Welmeno.CardManager.Card.SA;
using Welmeno.CardManager.Card.Win32;

namespace Welmeno.CardManager.Card
{
	/// <summary>
	/// Card service.
	/// </summary>
	public class CardService : ICardService
	{
		#region Private fields

		/// <summary>
		/// Shared logger; each public operation logs an entry and an exit line, and the Log*
		/// helpers pass their multi-line dumps as lambdas to Debug.
		/// </summary>
		private readonly ILog _log = LogManager.GetLogger<CardService>();

		/// <summary>
		/// Set by Dispose before the card is released. ThrowIfDisposed checks it at the start of
		/// each public operation, so a disposed service fails with ObjectDisposedException instead
		/// of reaching a null _card.
		/// </summary>
		private bool _isDisposed;

		/// <summary>
		/// Every provider handle is bound to this reader through NCRYPT_SMART_CARD_READER_PROPERTY
		/// before any key is enumerated, opened or created, and the system applets are created with
		/// the same name.
		/// </summary>
		private readonly string _readerName;

		/// <summary>
		/// Card identity captured once at construction. GetCardInfo copies these values into each
		/// new CardInfo, and _cardType and _cardFamily choose the card-specific branches in PIN
		/// classification, container flags and unblock handling.
		/// </summary>
		private readonly ATR _cardAtr;
		private readonly string _cardName;
		private readonly CardFamily _cardFamily;
		private readonly CardType _cardType;
		private readonly string _cardModuleName;

		/// <summary>
		/// Stays null when the single-argument constructor is used. It is handed to every applet
		/// that ChangePin and UnblockPin create.
		/// </summary>
		private readonly SpeEventDelegate _speEventDelegate;

		/// <summary>
		/// Owned by this service: created in the constructor, disposed and set to null in Dispose.
		/// Every minidriver context and transaction is created from it.
		/// </summary>
		private MinidriverCard _card;

		/// <summary>
		/// Id of the most recently created MinidriverTransaction.
		/// ThrowIfInvalidMinidriverTransaction rejects every other id, so only the latest
		/// transaction can be used.
		/// </summary>
		private int _minidriverTransactionId;

		/// <summary>
		/// True means certificates are registered in Windows only against the key storage provider
		/// with key spec 0. False lets RSA keys with legacy key spec 1 or 2 be registered against
		/// the CSP named below. The constructor may clear it, and both
		/// RegisterCertificateIntoWindows and FindCertificateRegisteredInWindows branch on it.
		/// </summary>
		private readonly bool _disableCapiOverrideForRSA = true;

		/// <summary>
		/// Legacy RSA public key BLOB.
		/// </summary>
		private const string LEGACY_RSAPUBLIC_BLOB = "CAPIPUBLICBLOB";
		/// <summary>
		/// Provider name and type that are written into a certificate's key-provider property, and
		/// matched against it, when the RSA override is active.
		/// </summary>
		private const string CSP_PROV_NAME = "Microsoft Base Smart Card Crypto Provider";
		private const uint CSP_PROV_TYPE = 1;

		private const uint CARD_EOP_V1_ROLE_3_SPUK = 3;
		private const uint CARD_EOP_V3_ZP008_ROLE_5_IOK = 5;

		/// <summary>
		/// Asks the provider to show no UI. Read-only paths pass it, while mutating operations pass
		/// 0, so PIN prompts and consent dialogs can appear there.
		/// </summary>
		private const uint NCRYPT_SILENT_FLAG = 0x00000040;

		/// <summary>
		/// These HRESULTs are compared with NCryptException.HResult, which is an int. The unchecked
		/// casts are needed because the unsigned values exceed int.MaxValue.
		/// </summary>
		private const int NTE_BAD_KEYSET = unchecked((int)0x80090016);
		private const int NTE_BAD_SIGNATURE = unchecked((int)0x80090006);
		private const int SCARD_E_CANCELLED = unchecked((int)0x80100002);
		private const int SCARD_E_TIMEOUT = unchecked((int)0x8010000A);
		private const int SCARD_W_CANCELLED_BY_USER = unchecked((int)0x8010006E);
		private const int SCARD_E_NO_KEY_CONTAINER = unchecked((int)0x80100030);
		private const int SCARD_E_NO_SUCH_CERTIFICATE = unchecked((int)0x8010002C);
		private const int CRYPT_E_EXISTS = unchecked((int)0x80092005);
		private const int CRYPT_E_NOT_FOUND = unchecked((int)0x80092004);

		#endregion

		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="CardService"/> class.
		/// </summary>
		/// <param name="readerInfo">The reader info.</param>
		public CardService(ReaderInfo readerInfo)
		{
			// Validates the reader info, copies the card identity, resolves the RSA override
			// setting and then opens the card.
			_log.EntryFormat(".ctor() <= {0}: {1}", nameof(readerInfo), readerInfo);

			// Checks run in this order: null, card presence, card support, then each identity
			// field. An empty string counts as missing, and each failure names readerInfo in an
			// ArgumentOutOfRangeException.
			if (readerInfo == null)
			{
				throw new ArgumentNullException(nameof(readerInfo));
			}

			if (!readerInfo.IsCardPresent)
			{
				throw new ArgumentOutOfRangeException(nameof(readerInfo), "Card not present.");
			}
			if (!readerInfo.IsCardSupported)
			{
				throw new ArgumentOutOfRangeException(nameof(readerInfo), "Card not supported.");
			}
			if (string.IsNullOrEmpty(readerInfo.Name))
			{
				throw new ArgumentOutOfRangeException(nameof(readerInfo), "Reader name not specified.");
			}
			if (readerInfo.CardAtr == null)
			{
				throw new ArgumentOutOfRangeException(nameof(readerInfo), "Card ATR not specified.");
			}
			if (string.IsNullOrEmpty(readerInfo.CardName))
			{
				throw new ArgumentOutOfRangeException(nameof(readerInfo), "Card name not specified.");
			}
			if (string.IsNullOrEmpty(readerInfo.CardModuleName))
			{
				throw new ArgumentOutOfRangeException(nameof(readerInfo), "Card module name not specified.");
			}

			_readerName = readerInfo.Name;

			_cardAtr = readerInfo.CardAtr;
			_cardName = readerInfo.CardName;
			_cardFamily = readerInfo.CardFamily;
			_cardType = readerInfo.CardType;
			_cardModuleName = readerInfo.CardModuleName;

			// Get 'DisableCapiOverrideForRSA' value.
			string envDisableCapiOverrideForRSA = Environment.GetEnvironmentVariable("WELMENO_DISABLE_CAPI_OVERRIDE_FOR_RSA", EnvironmentVariableTarget.Process);
			// Resolution order: the process variable "0" clears the flag and "1" sets it. Any
			// other value, or no variable, falls through to the registry, where only an integer 0
			// clears it. Example: variable unset and registry value 0 gives false; variable "1"
			// gives true whatever the registry holds; variable "yes" with no registry value leaves
			// the default true.
			if (envDisableCapiOverrideForRSA == "0")
			{
				_disableCapiOverrideForRSA = false;
			}
			else if (envDisableCapiOverrideForRSA == "1")
			{
				_disableCapiOverrideForRSA = true;
			}
			else
			{
				// A missing key or value, or a value that is not an int, yields null through the
				// as-cast, so the default is kept.
				int? value = Microsoft.Win32.Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Cryptography\Calais", "DisableCapiOverrideForRSA", null) as int?;
				if (value.HasValue && (value == 0))
				{
					_disableCapiOverrideForRSA = false;
				}
			}

			_log.DebugFormat("{0}: {1}", nameof(_disableCapiOverrideForRSA), _disableCapiOverrideForRSA);

			// Card.
			_card = new MinidriverCard(_readerName, _cardAtr.RawValue, _cardName, _cardModuleName, _cardFamily, _cardType);

			_log.Exit(".ctor() =>");
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="CardService"/> class.
		/// </summary>
		/// <param name="readerInfo">The reader info.</param>
		/// <param name="speEventDelegate">The SPE event delegate.</param>
		public CardService(ReaderInfo readerInfo, SpeEventDelegate speEventDelegate) : this(readerInfo)
		{
			// The chained constructor has already run, so the card is open by the time the
			// delegate is checked. Unlike the single-argument constructor, this overload requires
			// a non-null delegate.
			_speEventDelegate = speEventDelegate ?? throw new ArgumentNullException(nameof(speEventDelegate));
		}

		#endregion

		#region Dispose pattern

		/// <summary>
		/// Releases unmanaged and - optionally - managed resources.
		/// </summary>
		public void Dispose()
		{
			// The flag is set before the card is released, so later calls fail in ThrowIfDisposed.
			// Because _card is set to null after disposal, a second Dispose does not dispose the
			// card again.
			_log.Entry("Dispose() <=");

			_isDisposed = true;

			if (_card != null)
			{
				_card.Dispose();
				_card = null;
			}

			_log.Exit("Dispose() =>");

			GC.SuppressFinalize(this);
		}

		private void ThrowIfDisposed()
		{
			if (_isDisposed)
			{
				throw new ObjectDisposedException(nameof(CardService));
			}
		}

		#endregion

		#region Card info

		/// <summary>
		/// Full read including certificates; same as passing excludeCertificates false.
		/// </summary>
		public CardInfo GetCardInfo(CancellationToken cancellationToken)
		{
			return GetCardInfo(false, cancellationToken);
		}

		/// <summary>
		/// Builds a fresh CardInfo in dependency order: applet PINs (EopV3_ZP008 only); then
		/// minidriver data (serial, PINs, free space, pinpad, containers, container map); then one
		/// key record per provider key; then the default container, key-to-container links and CA
		/// certificates. Keys need the PIN list to resolve their associated PIN and the container
		/// map to find their index, so the minidriver phase must come first. Cancellation is
		/// checked between phases and before each key.
		/// </summary>
		public CardInfo GetCardInfo(bool excludeCertificates, CancellationToken cancellationToken)
		{
			ThrowIfDisposed();

			_log.EntryFormat("GetCardInfo() <= {0}: {1}, {2}: {3}, {4}: {5}", nameof(_readerName), _readerName, nameof(_cardName), _cardName, nameof(excludeCertificates), excludeCertificates);

			CardInfo cardInfo = new CardInfo();

			try
			{
				cardInfo.ReaderName = _readerName;
				cardInfo.Atr = _cardAtr;
				cardInfo.Name = _cardName;
				cardInfo.Family = _cardFamily;
				cardInfo.Type = _cardType;
				cardInfo.ModuleName = _cardModuleName;

				List<PinInfo> eopV3Pins = null;

				// The applet PINs are read first because GetCardPins appends them to the
				// minidriver PINs and synchronises the IOK counters with them. This applet is
				// created without a pinpad and without an event delegate.
				if (_cardType == CardType.EopV3_ZP008)
				{
					using (EopSystemApplet systemApplet = EopSystemApplet.Create(_readerName, false, null))
					{
						systemApplet.SelectApplet();

						eopV3Pins = GetCardSystemAppletPins(cardInfo, systemApplet);
					}

					cancellationToken.ThrowIfCancellationRequested();
				}

				CONTAINER_MAP_RECORD[] containerMapRecords;
				string defaultContainer;

				// One minidriver context serves all card-level reads. The container map and
				// default container name are kept for the key phase, which runs after this context
				// is closed.
				using (Minidriver md = _card.CreateMinidriverContext(false))
				{
					GetCardSerialNumber(cardInfo, md);

					cardInfo.Pins = GetCardPins(cardInfo, md, eopV3Pins);

					UpdateCardFreeSpace(cardInfo, md);

					cardInfo.IsPinpadSupported = md.IsPinpadSupported();

					GetCardKeyContainers(cardInfo, md);

					containerMapRecords = md.GetContainers();
					defaultContainer = md.GetDefaultContainer(containerMapRecords);
				}

				cancellationToken.ThrowIfCancellationRequested();

				using (SafeNCryptProviderHandle provider = NCrypt.NCryptOpenStorageProvider(CngProvider.MicrosoftSmartCardKeyStorageProvider.Provider, 0))
				{
					// Binding the provider to this reader makes enumeration and NCryptOpenKey
					// address this card only. The silent flag keeps enumeration from prompting.
					NCrypt.NCryptSetProperty(provider, KSP.NCRYPT_SMART_CARD_READER_PROPERTY, _readerName, NCRYPT_SILENT_FLAG);

					List<NCryptKeyName> keyNameList = GetKeyNameList(provider);

					foreach (NCryptKeyName keyName in keyNameList)
					{
						cancellationToken.ThrowIfCancellationRequested();

						try
						{
							KeyInfo keyInfo = GetKeyInfo(cardInfo, provider, keyName, containerMapRecords, excludeCertificates, cancellationToken);
							cardInfo.Keys.Add(keyInfo);
						}
						catch (NCryptException ex)
						{
							// A key that is enumerated but cannot be opened as a keyset is logged
							// and left out. Any other provider error aborts the whole read.
							if (ex.HResult == NTE_BAD_KEYSET)
							{
								// NTE_BAD_KEYSET: Keyset does not exist.
								_log.Warn(ex.ToString());
								continue;
							}

							throw;
						}
					}

					// Runs only after all keys are collected, because both steps look up KeyInfo
					// objects by name.
					UpdateDefaultContainerInfo(cardInfo, defaultContainer);

					AssignKeysToContainers(cardInfo);

					if (!excludeCertificates)
					{
						cancellationToken.ThrowIfCancellationRequested();

						GetCaCertificates(cardInfo, provider);
					}
				}
			}
			finally
			{
				// Log: Card.
				LogCardInfo(cardInfo);

				// The finally block logs whatever was collected, so a failed or cancelled read
				// still leaves a partial dump of PINs, containers, keys and certificates.
				foreach (PinInfo pinInfo in cardInfo.Pins)
				{
					LogPinInfo(pinInfo);
				}

				LogKeyContainers(cardInfo);

				foreach (KeyInfo keyInfo in cardInfo.Keys)
				{
					LogKeyInfo(keyInfo);
				}

				// Log: Certificate (on card).
				foreach (KeyInfo keyInfo in cardInfo.Keys)
				{
					if (keyInfo.Certificate != null)
					{
						LogCertificateInfo(keyInfo.Certificate);
					}
				}

				// Log: Certificate (from Windows) and CA certificate (from card).
				foreach (CaCertificateInfo caCertificateInfo in cardInfo.CaCertificates)
				{
					LogCaCertificateInfo(caCertificateInfo);
				}
			}

			// Checked again after logging, so a cancellation requested during the last phase ends
			// in OperationCanceledException instead of returning the model.
			cancellationToken.ThrowIfCancellationRequested();

			_log.Exit("GetCardInfo() =>");

			return cardInfo;
		}

		/// <summary>
		/// Refreshes only certificates on an existing model. Each key's certificate and the CA list
		/// are cleared first, then re-read key by key and from the card's root store. If a read
		/// fails midway, keys not yet reached keep a null certificate rather than a stale one.
		/// </summary>
		public void ReloadCertificates(CardInfo cardInfo, CancellationToken cancellationToken)
		{
			ThrowIfDisposed();

			_log.EntryFormat("ReloadCertificates() <= {0}: {1}", nameof(cardInfo), cardInfo);

			if (cardInfo == null)
			{
				throw new ArgumentNullException(nameof(cardInfo));
			}

			foreach (KeyInfo keyInfo in cardInfo.Keys)
			{
				keyInfo.Certificate = null;
			}

			cardInfo.CaCertificates.Clear();

			try
			{
				using (SafeNCryptProviderHandle provider = NCrypt.NCryptOpenStorageProvider(CngProvider.MicrosoftSmartCardKeyStorageProvider.Provider, 0))
				{
					NCrypt.NCryptSetProperty(provider, KSP.NCRYPT_SMART_CARD_READER_PROPERTY, _readerName, NCRYPT_SILENT_FLAG);

					foreach (KeyInfo keyInfo in cardInfo.Keys)
					{
						// Keys are reopened by name and legacy key spec. A key removed from the
						// card since the model was built makes NCryptOpenKey throw, which aborts
						// the reload.
						using (SafeNCryptKeyHandle key = NCrypt.NCryptOpenKey(provider, keyInfo.Name, keyInfo.LegacyKeySpec, NCRYPT_SILENT_FLAG))
						{
							cancellationToken.ThrowIfCancellationRequested();

							GetCertificate(keyInfo, key);
						}
					}

					cancellationToken.ThrowIfCancellationRequested();

					GetCaCertificates(cardInfo, provider);
				}
			}
			finally
			{
				// Log: Certificate (on card).
				foreach (KeyInfo keyInfo in cardInfo.Keys)
				{
					if (keyInfo.Certificate != null)
					{
						LogCertificateInfo(keyInfo.Certificate);
					}
				}

				// Log: Certificate (from Windows) and CA certificate (from card).
				foreach (CaCertificateInfo caCertificateInfo in cardInfo.CaCertificates)
				{
					LogCaCertificateInfo(caCertificateInfo);
				}
			}

			cancellationToken.ThrowIfCancellationRequested();

			_log.Exit("ReloadCertificates() =>");
		}

		/// <summary>
		/// Builds a one-entry-per-line summary of the card model; the certificate count covers only
		/// keys that currently hold a certificate from either source.
		/// </summary>
		private void LogCardInfo(CardInfo cardInfo)
		{
			_log.Debug(() =>
			{
				StringBuilder msg = new StringBuilder("CardInfo: ");
				msg.Append(cardInfo);
				msg.AppendFormat("{0}  Family:               {1}", Environment.NewLine, cardInfo.Family);
				msg.AppendFormat("{0}  Type:                 {1}", Environment.NewLine, cardInfo.Type);
				msg.AppendFormat("{0}  Pins.Count:           {1}", Environment.NewLine, cardInfo.Pins.Count);
				msg.AppendFormat("{0}  KeyContainers.Count:  {1}", Environment.NewLine, cardInfo.KeyContainers.Count);
				msg.AppendFormat("{0}  Keys.Count:           {1}", Environment.NewLine, cardInfo.Keys.Count);
				msg.AppendFormat("{0}  Certificates.Count:   {1}", Environment.NewLine, cardInfo.Keys.LongCount(x => x.Certificate != null));
				msg.AppendFormat("{0}  CaCertificates.Count: {1}", Environment.NewLine, cardInfo.CaCertificates.Count);
				msg.AppendFormat("{0}  FreeSpace:            {1}", Environment.NewLine, cardInfo.FreeSpace);
				msg.AppendFormat("{0}  FreeKeyContainers:    {1}", Environment.NewLine, cardInfo.FreeKeyContainers);
				msg.AppendFormat("{0}  TotalKeyContainers:   {1}", Environment.NewLine, cardInfo.TotalKeyContainers);
				msg.AppendFormat("{0}  IsPinpadSupported:    {1}", Environment.NewLine, cardInfo.IsPinpadSupported);
				msg.AppendFormat("{0}  ReaderName:           {1}", Environment.NewLine, cardInfo.ReaderName);
				msg.AppendFormat("{0}  Atr:                  {1}", Environment.NewLine, cardInfo.Atr);
				msg.AppendFormat("{0}  Name:                 {1}", Environment.NewLine, cardInfo.Name);
				msg.AppendFormat("{0}  ModuleName:           {1}", Environment.NewLine, cardInfo.ModuleName);
				return msg.ToString();
			});
		}

		private void LogPinInfo(PinInfo pinInfo)
		{
			_log.Debug(() =>
			{
				// Starts as "(none)" and is cleared before the first name is appended. So an empty
				// list prints "(none)" and a list [A, B] prints "A, B"; the unblock list below
				// follows the same rule.
				StringBuilder changePermission = new StringBuilder("(none)");
				for (int i = 0; i < pinInfo.ChangePermission.Count; i++)
				{
					if (i > 0)
					{
						changePermission.Append(", ");
					}
					else
					{
						changePermission.Clear();
					}

					changePermission.Append(pinInfo.ChangePermission[i]);
				}

				StringBuilder unblockPermission = new StringBuilder("(none)");
				for (int i = 0; i < pinInfo.UnblockPermission.Count; i++)
				{
					if (i > 0)
					{
						unblockPermission.Append(", ");
					}
					else
					{
						unblockPermission.Clear();
					}

					unblockPermission.Append(pinInfo.UnblockPermission[i]);
				}

				StringBuilder msg = new StringBuilder("PinInfo: ");
				msg.Append(pinInfo);
				msg.AppendFormat("{0}  IsSystemAppletPin: {1}", Environment.NewLine, pinInfo.IsSystemAppletPin);
				msg.AppendFormat("{0}  Id:                {1}", Environment.NewLine, pinInfo.Id);
				msg.AppendFormat("{0}  Type:              {1}", Environment.NewLine, pinInfo.Type);
				msg.AppendFormat("{0}  Name:              {1}", Environment.NewLine, pinInfo.Name);
				msg.AppendFormat("{0}  ChangePermission:  {1}", Environment.NewLine, changePermission.ToString());
				msg.AppendFormat("{0}  UnblockPermission: {1}", Environment.NewLine, unblockPermission.ToString());
				msg.AppendFormat("{0}  TryLimit:          {1}", Environment.NewLine, pinInfo.TryLimit);
				msg.AppendFormat("{0}  MaxTryLimit:       {1}", Environment.NewLine, pinInfo.MaxTryLimit);
				msg.AppendFormat("{0}  SetMaxTryLimit:    {1}", Environment.NewLine, pinInfo.SetMaxTryLimit);
				msg.AppendFormat("{0}  IsInitialized:     {1}", Environment.NewLine, pinInfo.IsInitialized);
				msg.AppendFormat("{0}  IsChanged:         {1}", Environment.NewLine, pinInfo.IsChanged);
				msg.AppendFormat("{0}  IsBlocked:         {1}", Environment.NewLine, pinInfo.IsBlocked);
				msg.AppendFormat("{0}  MinPinLength:      {1}", Environment.NewLine, pinInfo.MinPinLength);
				msg.AppendFormat("{0}  MaxPinLength:      {1}", Environment.NewLine, pinInfo.MaxPinLength);
				return msg.ToString();
			});
		}

		/// <summary>
		/// One line per container: number, algorithm, length, flags and the linked key.
		/// </summary>
		private void LogKeyContainers(CardInfo cardInfo)
		{
			_log.Debug(() =>
			{
				StringBuilder msg = new StringBuilder("KeyContainerInfo:");
				foreach (KeyContainerInfo containerInfo in cardInfo.KeyContainers)
				{
					msg.AppendLine();
					msg.AppendFormat("  #{0}", containerInfo.Number);
					msg.AppendFormat(" {0}", containerInfo.Algorithm);
					msg.AppendFormat(" {0}", containerInfo.Length);
					msg.AppendFormat(" [{0}]", containerInfo.Flags);
					msg.AppendFormat(" [{0}]", containerInfo.AssociatedKey);
				}
				return msg.ToString();
			});
		}

		private void LogKeyInfo(KeyInfo keyInfo)
		{
			_log.Debug(() =>
			{
				StringBuilder msg = new StringBuilder("KeyInfo:");
				msg.AppendFormat("{0}  Name:               {1}", Environment.NewLine, keyInfo.Name);
				msg.AppendFormat("{0}  LegacyKeySpec:      {1}", Environment.NewLine, keyInfo.LegacyKeySpec);
				msg.AppendFormat("{0}  AlgorithmGroup:     {1}", Environment.NewLine, keyInfo.AlgorithmGroup);
				msg.AppendFormat("{0}  Algorithm:          {1}", Environment.NewLine, keyInfo.Algorithm);
				msg.AppendFormat("{0}  KeySpec:            {1}", Environment.NewLine, keyInfo.KeySpec);
				msg.AppendFormat("{0}  Length:             {1}", Environment.NewLine, keyInfo.Length);
				msg.AppendFormat("{0}  AssociatedPin:      {1}", Environment.NewLine, keyInfo.AssociatedPin);
				msg.AppendFormat("{0}  IsQualified:        {1}", Environment.NewLine, keyInfo.IsQualified);
				msg.AppendFormat("{0}  IsDefaultContainer: {1}", Environment.NewLine, keyInfo.IsDefaultContainer);
				msg.AppendFormat("{0}  ContainerIndex:     {1}", Environment.NewLine, keyInfo.ContainerIndex);
				msg.AppendFormat("{0}  HasCertificate:     {1}", Environment.NewLine, keyInfo.Certificate != null);
				return msg.ToString();
			});
		}

		private void LogCertificateInfo(CertificateInfo certificateInfo)
		{
			_log.Debug(() =>
			{
				StringBuilder msg = new StringBuilder($"{nameof(CertificateInfo)} [{certificateInfo.Key}]:");
				msg.AppendFormat("{0}  Issuer:                {1}", Environment.NewLine, certificateInfo.Issuer);
				msg.AppendFormat("{0}  ValidFrom:             {1}", Environment.NewLine, certificateInfo.ValidFrom);
				msg.AppendFormat("{0}  ValidTo:               {1}", Environment.NewLine, certificateInfo.ValidTo);
				msg.AppendFormat("{0}  IsImportedOnCard:      {1}", Environment.NewLine, certificateInfo.IsImportedOnCard);
				msg.AppendFormat("{0}  IsRegisteredInWindows: {1}", Environment.NewLine, certificateInfo.IsRegisteredInWindows);
				msg.AppendFormat("{0}  IsPresentInWindows:    {1}", Environment.NewLine, certificateInfo.IsPresentInWindows);
				msg.AppendFormat("{0}  PublicKeyMatch:        {1}", Environment.NewLine, certificateInfo.PublicKeyMatch);
				msg.AppendFormat("{0}  Fingerprint:           {1}", Environment.NewLine, certificateInfo.Fingerprint);
				return msg.ToString();
			});
		}

		private void LogCaCertificateInfo(CaCertificateInfo caCertificateInfo)
		{
			_log.Debug(() =>
			{
				StringBuilder msg = new StringBuilder("CaCertificateInfo:");
				msg.AppendFormat("{0}  SerialNumber: {1}", Environment.NewLine, caCertificateInfo.SerialNumber);
				msg.AppendFormat("{0}  Subject:      {1}", Environment.NewLine, caCertificateInfo.Subject);
				msg.AppendFormat("{0}  Issuer:       {1}", Environment.NewLine, caCertificateInfo.Issuer);
				msg.AppendFormat("{0}  ValidFrom:    {1}", Environment.NewLine, caCertificateInfo.ValidFrom);
				msg.AppendFormat("{0}  ValidTo:      {1}", Environment.NewLine, caCertificateInfo.ValidTo);
				msg.AppendFormat("{0}  Fingerprint:  {1}", Environment.NewLine, caCertificateInfo.Fingerprint);
				return msg.ToString();
			});
		}

		#endregion

		#region Retrieve card info

		/// <summary>
		/// Returns every key the reader-bound provider enumerates, without prompting.
		/// </summary>
		private List<NCryptKeyName> GetKeyNameList(SafeNCryptProviderHandle provider)
		{
			_log.Entry("GetKeyNameList() <=");

			var keyNameList = NCrypt.NCryptEnumKeys(provider, NCRYPT_SILENT_FLAG);

			_log.ExitFormat("GetKeyNameList() => count: {0}", keyNameList.Count);

			return keyNameList;
		}

		/// <summary>
		/// Clears the flag on every key, then sets it on the first key whose name equals the
		/// default container name. A null name, or a name that matches no key, leaves no key
		/// marked.
		/// </summary>
		private void UpdateDefaultContainerInfo(CardInfo cardInfo, string containerName)
		{
			foreach (KeyInfo keyInfo in cardInfo.Keys)
			{
				keyInfo.IsDefaultContainer = false;
			}

			if (containerName != null)
			{
				KeyInfo defaultKeyInfo = cardInfo.Keys.FirstOrDefault(x => x.Name == containerName);
				if (defaultKeyInfo != null)
				{
					defaultKeyInfo.IsDefaultContainer = true;
				}
			}
		}

		/// <summary>
		/// Linear search of the container map for the first record that has bit 0 of bFlags set
		/// (the valid bit) and the given GUID name; its position is the container index. Example:
		/// records [invalid "k1", valid "k1", valid "k2"] with name "k1" give 1. A name with no
		/// valid record throws NCryptException SCARD_E_NO_KEY_CONTAINER, which GetCardInfo does not
		/// catch.
		/// </summary>
		private byte FindContainerIndex(CONTAINER_MAP_RECORD[] containers, string containerName)
		{
			int containerIndex = -1;

			for (int i = 0; i < containers.Length; i++)
			{
				if (((containers[i].bFlags & 1) != 0) // flags = VALID_CONTAINER
					&& (containers[i].wszGuid == containerName)) // name = containerName
				{
					containerIndex = i;
					break;
				}
			}

			if (containerIndex == -1)
			{
				throw new NCryptException(SCARD_E_NO_KEY_CONTAINER); // SCARD_E_NO_KEY_CONTAINER: The requested key container does not exist on the smart card.
			}

			return (byte)containerIndex;
		}

		/// <summary>
		/// Opens the key silently, fills its properties, resolves its container index and, unless
		/// excluded, reads its certificate. The key handle is closed before returning.
		/// </summary>
		private KeyInfo GetKeyInfo(CardInfo cardInfo, SafeNCryptProviderHandle provider, NCryptKeyName keyName, CONTAINER_MAP_RECORD[] containers, bool excludeCertificates, CancellationToken cancellationToken)
		{
			_log.EntryFormat("GetKeyInfo() <= {0}: {1}, {2}: {3}, {4}: {5}", nameof(keyName.Name), keyName.Name, nameof(keyName.LegacyKeySpec), keyName.LegacyKeySpec, nameof(keyName.Algid), keyName.Algid);

			KeyInfo keyInfo;

			using (SafeNCryptKeyHandle key = NCrypt.NCryptOpenKey(provider, keyName.Name, keyName.LegacyKeySpec, NCRYPT_SILENT_FLAG))
			{
				keyInfo = new KeyInfo(cardInfo);
				GetKeyInfo(keyInfo, key, keyName.Name, keyName.LegacyKeySpec);

				keyInfo.ContainerIndex = FindContainerIndex(containers, keyName.Name);

				if (!excludeCertificates)
				{
					cancellationToken.ThrowIfCancellationRequested();

					GetCertificate(keyInfo, key);
				}
			}

			_log.Exit("GetKeyInfo() =>");

			return keyInfo;
		}

		/// <summary>
		/// Reads algorithm group, algorithm and length, derives KeySpec, and imports the public
		/// key. It then resolves the associated PIN against keyInfo.Card.Pins, so the card's PIN
		/// list must already be filled. Used both for enumerated keys and for keys just created or
		/// imported.
		/// </summary>
		private void GetKeyInfo(KeyInfo keyInfo, SafeNCryptKeyHandle key, string keyName, uint legacyKeySpec)
		{
			keyInfo.Name = keyName;
			keyInfo.LegacyKeySpec = legacyKeySpec;

			keyInfo.AlgorithmGroup = NCrypt.NCryptGetPropertyAsString(key, NCryptPropertyIdentifiers.NCRYPT_ALGORITHM_GROUP_PROPERTY, NCRYPT_SILENT_FLAG);
			keyInfo.Algorithm = NCrypt.NCryptGetPropertyAsString(key, NCryptPropertyIdentifiers.NCRYPT_ALGORITHM_PROPERTY, NCRYPT_SILENT_FLAG);
			keyInfo.Length = NCrypt.NCryptGetPropertyAsDword(key, NCryptPropertyIdentifiers.NCRYPT_LENGTH_PROPERTY, NCRYPT_SILENT_FLAG);

			keyInfo.KeySpec = GetKeySpec(keyInfo.Algorithm, legacyKeySpec);

			PublicKeyValue publicKey = new PublicKeyValue();
			publicKey.Import(key);

			keyInfo.RawPublicKey = publicKey.RawPublicKey;
			keyInfo.PublicKeyInfo = publicKey.PublicKeyInfo;

			// A null property value is looked up as PIN_ID 0 through GetValueOrDefault.
			// FindPinInfo runs with its default isSystemAppletPin false, so only minidriver PINs
			// can be associated, and no match leaves AssociatedPin null.
			uint? associatedPinId = NCrypt.NCryptGetPropertyAsDword(key, "SmartCardPinId", NCRYPT_SILENT_FLAG);

			keyInfo.AssociatedPin = FindPinInfo(keyInfo.Card.Pins, (PIN_ID)associatedPinId.GetValueOrDefault());

			// A key is qualified exactly when its associated PIN is a QPIN; no PIN means not
			// qualified.
			keyInfo.IsQualified = keyInfo.AssociatedPin != null && keyInfo.AssociatedPin.Type == PinType.QPIN;
		}

		/// <summary>
		/// Prefers the card certificate, falls back to a Windows certificate for the key, and
		/// records where each was found. When the card has a certificate, the Windows search
		/// accepts only byte-identical certificates, so the Windows flags describe that same
		/// certificate. With neither source, keyInfo.Certificate is left as it was, which
		/// ReloadCertificates relies on having cleared.
		/// </summary>
		private void GetCertificate(KeyInfo keyInfo, SafeNCryptKeyHandle key)
		{
			byte[] cardCertificate = NCrypt.NCryptGetPropertyAsBytes(key, NCryptPropertyIdentifiers.NCRYPT_SMART_CARD_CERTIFICATE_PROPERTY, NCRYPT_SILENT_FLAG);
			bool isImportedOnCard = cardCertificate != null;

			bool isRegisteredInWindows;
			byte[] windowsCertificate = FindCertificateInWindows(keyInfo, out isRegisteredInWindows, cardCertificate);
			bool isPresentInWindows = windowsCertificate != null;

			if ((cardCertificate != null) || (windowsCertificate != null))
			{
				byte[] certificate = cardCertificate ?? windowsCertificate;

				// Certificate on card has higher priority than certificate in OS.

				CertificateInfo certificateInfo = GetCertificateInfo(keyInfo, certificate, isImportedOnCard, isRegisteredInWindows, isPresentInWindows);
				// Note: Do not register the certificate from the OS into the card.

				// Associate the certificate with the key.
				keyInfo.Certificate = certificateInfo;
			}
		}

		/// <summary>
		/// Rejects null or empty bytes with ArgumentNullException, then fills a new CertificateInfo
		/// bound to the key.
		/// </summary>
		private CertificateInfo GetCertificateInfo(KeyInfo keyInfo, byte[] certificate, bool isImportedOnCard, bool isRegisteredInWindows, bool isPresentInWindows)
		{
			_log.Entry("GetCertificateInfo() <=");

			if ((certificate == null) || (certificate.Length == 0))
			{
				throw new ArgumentNullException(nameof(certificate));
			}

			CertificateInfo certificateInfo = new CertificateInfo(keyInfo);

			GetCertificateInfo(certificateInfo, certificate, isImportedOnCard, isRegisteredInWindows, isPresentInWindows);

			_log.Exit("GetCertificateInfo() =>");

			return certificateInfo;
		}

		/// <summary>
		/// Overwrites every field of an existing CertificateInfo, which lets ImportCertificate
		/// refresh the object in place. Construction of X509Certificate2 throws for bytes that do
		/// not parse as a certificate.
		/// </summary>
		private void GetCertificateInfo(CertificateInfo certificateInfo, byte[] certificate, bool isImportedOnCard, bool isRegisteredInWindows, bool isPresentInWindows)
		{
			certificateInfo.RawCertificate = certificate;

			using (var x509 = new X509Certificate2(certificate))
			{
				certificateInfo.SerialNumber = x509.SerialNumber;
				certificateInfo.Issuer = x509.Issuer;
				certificateInfo.Subject = x509.Subject;
				certificateInfo.ValidFrom = x509.NotBefore;
				certificateInfo.ValidTo = x509.NotAfter;
				certificateInfo.IsImportedOnCard = isImportedOnCard;
				certificateInfo.IsRegisteredInWindows = isRegisteredInWindows;
				certificateInfo.IsPresentInWindows = isPresentInWindows;
				// Compares the public key of the key this info belongs to with the certificate's
				// key. ImportCertificateFromWindows later refuses to proceed unless this is true.
				certificateInfo.PublicKeyMatch = ComparePublicKey(certificateInfo.Key, x509);
				certificateInfo.Fingerprint = GetCertificateFingerprint(certificate);
			}
		}

		/// <summary>
		/// PART 5.8 - Comparing Certificate in the Smart Card to Certificate in the Node.
		/// </summary>
		private byte[] FindCertificateInWindows(KeyInfo keyInfo, out bool isRegisteredInWindows, byte[] cardCertificate = null)
		{
			// Searches CurrentUser\My opened read-only. It first tries certificates whose
			// key-provider property points at this key, which sets isRegisteredInWindows; if none
			// is found, it tries any certificate with the same public key. OpenExistingOnly makes
			// Open fail instead of creating a missing store.
			byte[] certificate = null;
			isRegisteredInWindows = false;

			using (var store = new X509Store(StoreName.My, StoreLocation.CurrentUser))
			{
				store.Open(OpenFlags.OpenExistingOnly);

				certificate = FindCertificateRegisteredInWindows(store, keyInfo, cardCertificate);
				if (certificate != null)
				{
					isRegisteredInWindows = true;
				}
				else
				{
					certificate = FindCertificateInWindowsByPublicKey(store, keyInfo, cardCertificate);
				}
			}

			return certificate;
		}

		/// <summary>
		/// Search for the certificate in the user certificate store that is registered in Windows 
		/// against the KeyInfo.
		/// </summary>
		/// <param name="store"></param>
		/// <param name="keyInfo"></param>
		/// <param name="cardCertificate">(Optional) The certificate located on the card.</param>
		/// <returns>A certificate if present; otherwise null.</returns>
		private byte[] FindCertificateRegisteredInWindows(X509Store store, KeyInfo keyInfo, byte[] cardCertificate = null)
		{
			// Walks the store and returns the first certificate whose key-provider property names
			// this key; certificates without that property are skipped.
			byte[] certificate = null;

			foreach (var c in store.Certificates)
			{
				var keyProvInfo = c.GetKeyProvInfoProperty();
				if (keyProvInfo != null)
				{
					// With the override disabled, only an entry for the key storage provider with
					// provider type 0 and key spec 0 that names this container counts. This
					// matches what RegisterCertificateIntoWindows writes in that mode.
					if (_disableCapiOverrideForRSA)
					{
						if ((keyProvInfo.Value.pwszProvName != CngProvider.MicrosoftSmartCardKeyStorageProvider.Provider)
							|| (keyProvInfo.Value.dwProvType != 0)
							|| (keyProvInfo.Value.pwszContainerName != keyInfo.Name))
						{
							continue;
						}
						else if (keyProvInfo.Value.dwKeySpec != 0)
						{
							continue;
						}
					}
					else
					{
						// With the override enabled, the inner if is the body of the outer one, so
						// an entry is skipped only when it is neither the key storage provider
						// with type 0 nor the CSP with CSP_PROV_TYPE. Container name and key spec
						// must then equal the key's name and legacy spec. Example: an RSA key with
						// legacy spec 2, registered as CSP, type 1, spec 2, is found.
						if ((keyProvInfo.Value.pwszProvName != CngProvider.MicrosoftSmartCardKeyStorageProvider.Provider)
							|| (keyProvInfo.Value.dwProvType != 0))

							if ((keyProvInfo.Value.pwszProvName != CSP_PROV_NAME)
							|| (keyProvInfo.Value.dwProvType != CSP_PROV_TYPE))
							{
								continue;
							}
						if ((keyProvInfo.Value.pwszContainerName != keyInfo.Name)
							|| (keyProvInfo.Value.dwKeySpec != keyInfo.LegacyKeySpec))
						{
							continue;
						}
					}
					// Without a card certificate the first matching entry wins. With one, only an
					// entry with identical bytes is accepted, and the loop continues past the
					// others.
					if ((cardCertificate == null) || cardCertificate.SequenceEqual(c.RawData))
					{
						certificate = c.RawData;
						break;
					}
				}
			}

			return certificate;
		}

		/// <summary>
		/// Search for the certificate in the user certificate store that has the same RSA public key or ECC public key 
		/// as the one in the key info. There is no relation with the stored CRYPT_KEY_PROV_INFO.
		/// </summary>
		/// <param name="store"></param>
		/// <param name="keyInfo"></param>
		/// <param name="cardCertificate">(Optional) The certificate located on the card.</param>
		/// <returns>A certificate if present; otherwise null.</returns>
		private byte[] FindCertificateInWindowsByPublicKey(X509Store store, KeyInfo keyInfo, byte[] cardCertificate = null)
		{
			// Returns the first store certificate whose public key equals the key's, whatever its
			// key-provider property says, optionally restricted to the card certificate's exact
			// bytes.
			byte[] certificate = null;

			foreach (var c in store.Certificates)
			{
				if (ComparePublicKey(keyInfo, c))
				{
					if ((cardCertificate == null) || cardCertificate.SequenceEqual(c.RawData))
					{
						certificate = c.RawData;
						break;
					}
				}
			}

			return certificate;
		}

		/// <summary>
		/// Byte-for-byte comparison of the encoded public key info from the certificate with the
		/// one stored on the key; two different encodings of the same key count as different.
		/// </summary>
		private bool ComparePublicKey(KeyInfo keyInfo, X509Certificate2 x509)
		{
			var pkv = x509.GetPublicKeyValue();
			return pkv.PublicKeyInfo.SequenceEqual(keyInfo.PublicKeyInfo);
		}

		/// <summary>
		/// SHA1.
		/// </summary>
		private string GetCertificateFingerprint(byte[] certificate)
		{
			// Hex form of the hash with lowercase pairs separated by spaces. BitConverter produces
			// "AB-01", which becomes "ab 01".
			return BitConverter.ToString(Crypt.ComputeHashSha1(certificate)).Replace('-', ' ').ToLowerInvariant();
		}

		private void GetCardSerialNumber(CardInfo cardInfo, Minidriver md)
		{
			_log.Entry("GetCardSerialNumber() <=");

			string fullSerialNumber;

			// The card returns both a serial number and a full serial number; both are stored on
			// the model.
			cardInfo.SerialNumber = _card.GetCardSerialNumber(md, out fullSerialNumber);
			cardInfo.FullSerialNumber = fullSerialNumber;

			_log.ExitFormat("GetCardSerialNumber() => {0}, {1}: {2}", cardInfo.SerialNumber, nameof(fullSerialNumber), fullSerialNumber);
		}

		/// <summary>
		/// Builds the two applet PINs. IOK can be changed by itself and unblocked by DOK; DOK can
		/// be changed by itself. IsChanged is forced true and SetMaxTryLimit set to -1, so
		/// ChangePin and UnblockPin accept only a retryCount of 0 for them. The returned order is
		/// IOK, then DOK.
		/// </summary>
		private List<PinInfo> GetCardSystemAppletPins(CardInfo cardInfo, EopSystemApplet sa)
		{
			_log.Entry("GetCardSystemAppletPins() <=");

			List<PinInfo> pinInfos = new List<PinInfo>();

			PinInfo dokPinInfo = new PinInfo(cardInfo);
			dokPinInfo.Id = PIN_ID.SA_ROLE_DOK;
			dokPinInfo.Type = PinType.DOK;
			dokPinInfo.Name = PinName.DOK;
			dokPinInfo.ChangePermission.Add(dokPinInfo);

			DokState dokState = sa.GetDokState();
			dokPinInfo.TryLimit = sa.GetDokTryLimit();
			dokPinInfo.MaxTryLimit = sa.GetDokMaxTryLimit();
			dokPinInfo.SetMaxTryLimit = -1;
			dokPinInfo.IsInitialized = dokState.IsInitialized;
			dokPinInfo.IsChanged = true;
			dokPinInfo.IsBlocked = dokState.IsBlocked;
			dokPinInfo.MinPinLength = sa.GetDokMinLength();
			dokPinInfo.MaxPinLength = sa.GetDokMaxLength();

			PinInfo eopV3Iok = new PinInfo(cardInfo);
			eopV3Iok.Id = PIN_ID.SA_ROLE_IOK;
			eopV3Iok.Type = PinType.IOK;
			eopV3Iok.Name = PinName.IOK;
			eopV3Iok.ChangePermission.Add(eopV3Iok);
			eopV3Iok.UnblockPermission.Add(dokPinInfo);

			IokState iokState = sa.GetIokState();
			eopV3Iok.TryLimit = sa.GetIokTryLimit();
			eopV3Iok.MaxTryLimit = sa.GetIokMaxTryLimit();
			eopV3Iok.SetMaxTryLimit = -1;
			eopV3Iok.IsInitialized = iokState.IsInitialized;
			eopV3Iok.IsChanged = true;
			eopV3Iok.IsBlocked = iokState.IsBlocked;
			eopV3Iok.MinPinLength = sa.GetIokMinLength();
			eopV3Iok.MaxPinLength = sa.GetIokMaxLength();

			pinInfos.Add(eopV3Iok);

			pinInfos.Add(dokPinInfo);

			_log.ExitFormat("GetCardSystemAppletPins() => count: {0}", pinInfos.Count);

			return pinInfos;
		}

		/// <summary>
		/// Synchronization of PIN attributes.
		/// </summary>
		private void IokSync(List<PinInfo> pinInfos, bool fromSystemApplet)
		{
			// Runs for EopV3_ZP008 cards only. It keeps the minidriver IOK (ROLE_5, not an applet
			// PIN) and the applet IOK (SA_ROLE_IOK, flagged as an applet PIN) consistent, but only
			// when both exist and both have a non-null IsInitialized. Initialised and changed
			// state always come from the applet. Try counters and blocked state flow from the
			// applet when fromSystemApplet is true, and towards it otherwise.
			if (_cardType == CardType.EopV3_ZP008)
			{
				PinInfo iok = FindPinInfo(pinInfos, PIN_ID.ROLE_5, false);
				PinInfo iokSystemApplet = FindPinInfo(pinInfos, PIN_ID.SA_ROLE_IOK, true);

				if (iok != null && iokSystemApplet != null)
				{
					if ((iok.IsInitialized != null) && (iokSystemApplet.IsInitialized != null))
					{
						iok.IsInitialized = iokSystemApplet.IsInitialized;
						iok.IsChanged = iokSystemApplet.IsChanged;

						if (fromSystemApplet)
						{
							iok.TryLimit = iokSystemApplet.TryLimit;
							iok.MaxTryLimit = iokSystemApplet.MaxTryLimit;
							iok.IsBlocked = iokSystemApplet.IsBlocked;
						}
						else
						{
							iokSystemApplet.TryLimit = iok.TryLimit;
							iokSystemApplet.MaxTryLimit = iok.MaxTryLimit;
							iokSystemApplet.IsBlocked = iok.IsBlocked;
						}
					}
				}
			}
		}

		/// <summary>
		/// Builds one PinInfo per minidriver PIN, appends the applet PINs if any, then fills
		/// permissions and counters.
		/// </summary>
		private List<PinInfo> GetCardPins(CardInfo cardInfo, Minidriver md, List<PinInfo> saPins)
		{
			_log.Entry("GetCardPins() <=");

			List<PinInfo> pinInfos = new List<PinInfo>();

			PIN_ID_INFO[] pins = md.GetPins();

			// Card with MD.DLL 6.1
			if (_cardType == CardType.EopV1)
			{
				var pinList = new List<PIN_ID_INFO>(pins);
				pinList.RemoveAll(x => x.Id == PIN_ID.ROLE_3);
				pins = pinList.ToArray();
			}

			CUSTOM_PIN_INFO[] pinsEx = md.GetPinsEx();

			foreach (PIN_ID_INFO pin in pins)
			{
				PinInfo pinInfo = new PinInfo(cardInfo);
				pinInfo.Id = pin.Id;

				RecognizePin(pinInfo, pin);

				pinInfos.Add(pinInfo);
			}

			if ((saPins != null) && (saPins.Count > 0))
			{
				pinInfos.AddRange(saPins);
			}

			// Permissions come only from the minidriver PIN records, so applet PINs keep the
			// permissions set when they were built. Counters apply to every PIN with a matching
			// id, and IokSync then pushes the minidriver IOK counters to the applet IOK.
			RecognizePinPermission(pinInfos, pins);
			UpdateCardPinsState(pinInfos, pinsEx);

			_log.ExitFormat("GetCardPins() => count: {0}", pinInfos.Count);

			return pinInfos;
		}

		private void RecognizePin(PinInfo pinInfo, PIN_ID_INFO pin)
		{
			// Classification precedence: challenge-response secret gives AdminKey; ROLE_5 on
			// EopV3_ZP008 gives IOK; an administrator or unblock-only purpose gives PUK; on Eop or
			// ProIdPlus families a digital-signature purpose gives QPIN; anything else gives PIN,
			// named by casting its id to PinName. Example: a digital-signature PIN on a card of
			// another family becomes a plain PIN.
			if (pin.Info.PinType == SECRET_TYPE.ChallengeResponsePinType)
			{
				pinInfo.Type = PinType.AdminKey;
				pinInfo.Name = PinName.AdminKey;
			}
			// eopV3 IOK
			else if ((_cardType == CardType.EopV3_ZP008) && (pin.Id == PIN_ID.ROLE_5))
			{
				pinInfo.Type = PinType.IOK;
				pinInfo.Name = PinName.IOK;
			}
			else if ((pin.Info.PinPurpose == SECRET_PURPOSE.AdministratorPin) || (pin.Info.PinPurpose == SECRET_PURPOSE.UnblockOnlyPin))
			{
				pinInfo.Type = PinType.PUK;
				pinInfo.Name = PinName.PUK;
			}
			else if ((_cardFamily == CardFamily.Eop) || (_cardFamily == CardFamily.ProIdPlus))
			{
				if (pin.Info.PinPurpose == SECRET_PURPOSE.DigitalSignaturePin)
				{
					pinInfo.Type = PinType.QPIN;
					pinInfo.Name = PinName.QPIN;
				}
				else
				{
					pinInfo.Type = PinType.PIN;
					pinInfo.Name = (PinName)pin.Id;
				}
			}
			else
			{
				pinInfo.Type = PinType.PIN;
				pinInfo.Name = (PinName)pin.Id;
			}
		}

		/// <summary>
		/// Check permission (changeable / unlocking by other PIN).
		/// </summary>
		private void RecognizePinPermission(List<PinInfo> pinInfos, PIN_ID_INFO[] pins)
		{
			// For each minidriver PIN, rebuilds its change and unblock lists from scratch. Every
			// minidriver PIN whose id bit is set in the respective mask, as tested by
			// MdUtil.IsPinSet, is added, including the PIN itself when its own bit is set. The
			// cost grows with the square of the PIN count.
			foreach (PIN_ID_INFO pin1 in pins)
			{
				PIN_ID_INFO entryPin = pin1;
				PinInfo entryPinInfo = FindPinInfo(pinInfos, entryPin.Id);
				if (entryPinInfo != null)
				{
					entryPinInfo.ChangePermission.Clear();
					entryPinInfo.UnblockPermission.Clear();

					foreach (PIN_ID_INFO pin in pins)
					{
						PinInfo pinInfo = FindPinInfo(pinInfos, pin.Id);
						if (pinInfo != null)
						{
							if (MdUtil.IsPinSet(entryPin.Info.dwChangePermission, pin.Id))
							{
								entryPinInfo.ChangePermission.Add(pinInfo);
							}
							if (MdUtil.IsPinSet(entryPin.Info.dwUnblockPermission, pin.Id))
							{
								entryPinInfo.UnblockPermission.Add(pinInfo);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Copies counters from the minidriver's extended info onto each PinInfo with the same id;
		/// PINs without a record keep their previous values. Blocked is derived, not read: TryLimit
		/// 3 means not blocked, TryLimit 0 means blocked.
		/// </summary>
		private void UpdateCardPinsState(List<PinInfo> pinInfos, CUSTOM_PIN_INFO[] pinsEx)
		{
			foreach (PinInfo pinInfo in pinInfos)
			{
				foreach (CUSTOM_PIN_INFO cpi in pinsEx)
				{
					if (cpi.PinId == pinInfo.Id)
					{
						pinInfo.TryLimit = (int)cpi.TryLimit;
						pinInfo.MaxTryLimit = (int)cpi.MaxTryLimit;
						pinInfo.SetMaxTryLimit = (int)cpi.SetMaxTryLimit;
						pinInfo.IsInitialized = cpi.IsInitialized;
						pinInfo.IsChanged = cpi.IsChanged;
						pinInfo.IsBlocked = (pinInfo.TryLimit == 0);
						pinInfo.MinPinLength = (int)cpi.MinPinLength;
						pinInfo.MaxPinLength = (int)cpi.MaxPinLength;
					}
				}
			}

			IokSync(pinInfos, false);
		}

		/// <summary>
		/// Refresh used after minidriver-side operations: reads fresh extended PIN info and applies
		/// it to the model.
		/// </summary>
		private void UpdateCardPinsState(CardInfo cardInfo, Minidriver md)
		{
			CUSTOM_PIN_INFO[] pinsEx = md.GetPinsEx();
			UpdateCardPinsState(cardInfo.Pins, pinsEx);
		}

		/// <summary>
		/// Refresh after an applet operation. It rebuilds the applet PINs from the card and copies
		/// their values onto model PINs with the same Id, without comparing the IsSystemAppletPin
		/// flag. It then pushes the applet IOK counters onto the minidriver IOK.
		/// </summary>
		private void UpdateCardPinsState(CardInfo cardInfo, EopSystemApplet sa)
		{
			List<PinInfo> saPins = GetCardSystemAppletPins(cardInfo, sa);

			foreach (PinInfo pinInfo in cardInfo.Pins)
			{
				foreach (PinInfo saPin in saPins)
				{
					if (saPin.Id == pinInfo.Id)
					{
						pinInfo.TryLimit = saPin.TryLimit;
						pinInfo.MaxTryLimit = saPin.MaxTryLimit;
						pinInfo.SetMaxTryLimit = saPin.SetMaxTryLimit;
						pinInfo.IsInitialized = saPin.IsInitialized;
						pinInfo.IsChanged = saPin.IsChanged;
						pinInfo.IsBlocked = saPin.IsBlocked;
						pinInfo.MinPinLength = saPin.MinPinLength;
						pinInfo.MaxPinLength = saPin.MaxPinLength;
					}
				}
			}

			IokSync(cardInfo.Pins, true);
		}

		/// <summary>
		/// Free bytes, free containers and total containers as reported by the card. Operations
		/// that write to the card refresh them only on success.
		/// </summary>
		private void UpdateCardFreeSpace(CardInfo cardInfo, Minidriver md)
		{
			CARD_FREE_SPACE_INFO cardFreeSpaceInfo = md.GetFreeSpace();
			cardInfo.FreeSpace = cardFreeSpaceInfo.dwBytesAvailable;
			cardInfo.FreeKeyContainers = cardFreeSpaceInfo.dwKeyContainersAvailable;
			cardInfo.TotalKeyContainers = cardFreeSpaceInfo.dwMaxKeyContainers;
		}

		/// <summary>
		/// Creates one KeyContainerInfo per container with 1-based numbers, then fills them.
		/// Entries are appended, so an empty KeyContainers list is expected, as in a fresh
		/// CardInfo. Example: three containers become numbers 1, 2, 3 at list positions 0, 1, 2.
		/// </summary>
		private void GetCardKeyContainers(CardInfo cardInfo, Minidriver md)
		{
			_log.Entry("GetCardKeyContainers() <=");

			CUSTOM_CONTAINER_INFO[] containers = md.GetContainersEx();

			for (int i = 1; i <= containers.Length; i++)
			{
				KeyContainerInfo containerInfo = new KeyContainerInfo(cardInfo, i);

				cardInfo.KeyContainers.Add(containerInfo);
			}

			UpdateKeyContainerInfoData(cardInfo, containers);

			_log.ExitFormat("GetCardKeyContainers() => count: {0}", containers.Length);
		}

		private void UpdateKeyContainerInfoData(CardInfo cardInfo, CUSTOM_CONTAINER_INFO[] containers)
		{
			// Pairs model entry i with card container i, so both lists must be in the same order
			// and the card list at least as long. Flags and AssociatedKey are reset on every call,
			// which is why callers follow it with AssignKeysToContainers.
			for (int i = 0; i < cardInfo.KeyContainers.Count; i++)
			{
				// Every key type other than RSA is shown as "ECC".
				cardInfo.KeyContainers[i].Algorithm = containers[i].KeyType == CUSTOM_CARD_CONTAINER_INFO_KEY_TYPE.CUSTOM_CARD_CONTAINER_INFO_KEY_TYPE_RSA ? "RSA" : "ECC";
				cardInfo.KeyContainers[i].Length = containers[i].KeySize;
				cardInfo.KeyContainers[i].Flags = 0;
				cardInfo.KeyContainers[i].AssociatedKey = null;
				cardInfo.KeyContainers[i].Name = containers[i].GetName();

				// An invalid container is marked empty; the capability flags below are still taken
				// from the card record.
				if (!containers[i].IsValid)
				{
					cardInfo.KeyContainers[i].Flags |= KeyContainerFlags.IsEmpty;
				}
				if (containers[i].AllowKeyGen)
				{
					cardInfo.KeyContainers[i].Flags |= KeyContainerFlags.AllowKeyGenerate;
				}
				if (containers[i].AllowKeyImp)
				{
					cardInfo.KeyContainers[i].Flags |= KeyContainerFlags.AllowKeyImport;
				}
				if (containers[i].AllowSign)
				{
					cardInfo.KeyContainers[i].Flags |= KeyContainerFlags.AllowSign;
				}
				if (containers[i].AllowDecrypt)
				{
					cardInfo.KeyContainers[i].Flags |= KeyContainerFlags.AllowDecrypt;
				}

				// Comment #MD-58
				if ((_cardType == CardType.EopV3_ZP008) || (_cardType == CardType.ProIdPlusQ) || (_cardType == CardType.ProIdPlusQSeal) || (_cardType == CardType.ProIdPlusNG) || (_cardType == CardType.KbQscdV1))
				{
					cardInfo.KeyContainers[i].Flags |= KeyContainerFlags.IsDynamic;
				}

				// Comment #MD-58
				if ((_cardType == CardType.EopV3_ZP008) || (_cardType == CardType.ProIdPlusQ) || (_cardType == CardType.ProIdPlusQSeal) || (_cardType == CardType.KbQscdV1))
				{
					if (containers[i].AllowSign && !containers[i].AllowDecrypt)
					{
						cardInfo.KeyContainers[i].Flags |= KeyContainerFlags.IsQualified;
					}
				}
			}
		}

		/// <summary>
		/// Links each named container to the first key with the same name, or null when there is
		/// none; unnamed containers are always unlinked.
		/// </summary>
		private void AssignKeysToContainers(CardInfo cardInfo)
		{
			foreach (KeyContainerInfo containerInfo in cardInfo.KeyContainers)
			{
				if (containerInfo.Name != null)
				{
					containerInfo.AssociatedKey = cardInfo.Keys.Find(keyInfo => keyInfo.Name == containerInfo.Name);
				}
				else
				{
					containerInfo.AssociatedKey = null;
				}
			}
		}

		/// <summary>
		/// Re-reads container data and relinks keys after a key is created or deleted.
		/// </summary>
		private void UpdateCardKeyContainers(CardInfo cardInfo, Minidriver md)
		{
			CUSTOM_CONTAINER_INFO[] containers = md.GetContainersEx();

			UpdateKeyContainerInfoData(cardInfo, containers);

			AssignKeysToContainers(cardInfo);
		}

		/// <summary>
		/// Reads CA certificates through the provider's root-certificate store and turns each into
		/// a CaCertificateInfo appended to the model. When the provider reports NTE_BAD_DATA, it
		/// reads the minidriver's root file instead.
		/// </summary>
		private void GetCaCertificates(CardInfo cardInfo, SafeNCryptProviderHandle provider)
		{
			_log.Entry("GetCaCertificates() <=");

			X509Certificate2Collection certificates;

			try
			{
				certificates = GetCardCaCertificates(provider);
			}
			catch (NCryptException ex) when (ex.HResult == KSP.NTE_BAD_DATA) // NTE_BAD_DATA: The data was invalid.
			{
				_log.Warn(ex.ToString());

				_log.Warn("Fallback reading of CA certificates using MD.");

				// The fallback opens its own minidriver context, because GetCardInfo's context is
				// already closed at this point.
				using (Minidriver md = _card.CreateMinidriverContext(false))
				{
					certificates = md.ReadMsroots();
				}
			}

			foreach (X509Certificate2 certificate in certificates)
			{
				CaCertificateInfo certificateInfo = GetCaCertificateInfo(cardInfo, certificate);

				cardInfo.CaCertificates.Add(certificateInfo);
			}

			_log.ExitFormat("GetCaCertificates() => count: {0}", certificates.Count);
		}

		/// <summary>
		/// Gets the provider's root store handle, copies its certificates and closes the handle in
		/// finally. SCARD_E_NO_SUCH_CERTIFICATE means the card holds none and yields an empty
		/// collection.
		/// </summary>
		private X509Certificate2Collection GetCardCaCertificates(SafeNCryptProviderHandle provider)
		{
			X509Certificate2Collection certificates;
			IntPtr storeHandle = IntPtr.Zero;

			try
			{
				// IMPORTANT: The PropertyToGet parameter must be set to SmartcardRootCertStore, and the Flags parameter must be set to NCRYPT_SILENT_FLAG.
				// https://docs.microsoft.com/windows/desktop/SecCNG/cng-property-identifiers
				storeHandle = NCrypt.NCryptGetPropertyAsIntPtr(provider, KSP.NCRYPT_SMARTCARD_ROOT_CERT_STORE_PROPERTY, NCRYPT_SILENT_FLAG);
				using (X509Store store = new X509Store(storeHandle))
				{
					// The certificates are copied into a new collection before the X509Store is
					// disposed and the native handle closed.
					certificates = new X509Certificate2Collection(store.Certificates);
				}
			}
			catch (NCryptException ex) when (ex.HResult == SCARD_E_NO_SUCH_CERTIFICATE) // SCARD_E_NO_SUCH_CERTIFICATE: The requested certificate does not exist.
			{
				certificates = new X509Certificate2Collection();
			}
			finally
			{
				if (storeHandle != IntPtr.Zero)
				{
					Win32Native.CertCloseStore(storeHandle, 0x00000000);
				}
			}

			return certificates;
		}

		/// <summary>
		/// Builds a CA model entry from the certificate's fields, with the same fingerprint format
		/// used for key certificates.
		/// </summary>
		private CaCertificateInfo GetCaCertificateInfo(CardInfo cardInfo, X509Certificate2 x509)
		{
			CaCertificateInfo certificateInfo = new CaCertificateInfo(cardInfo);
			certificateInfo.RawCertificate = x509.RawData;
			certificateInfo.SerialNumber = x509.SerialNumber;
			certificateInfo.Issuer = x509.Issuer;
			certificateInfo.Subject = x509.Subject;
			certificateInfo.ValidFrom = x509.NotBefore;
			certificateInfo.ValidTo = x509.NotAfter;
			certificateInfo.Fingerprint = GetCertificateFingerprint(x509.RawData);
			return certificateInfo;
		}

		/// <summary>
		/// Linear search for the first PinInfo matching both id and applet flag; the flag keeps
		/// minidriver and applet PINs apart when they share an id. Returns null when nothing
		/// matches.
		/// </summary>
		private PinInfo FindPinInfo(List<PinInfo> pinInfos, PIN_ID id, bool isSystemAppletPin = false)
		{
			PinInfo pinInfo = null;

			foreach (PinInfo pi in pinInfos)
			{
				if (pi.Id == id && pi.IsSystemAppletPin == isSystemAppletPin)
				{
					pinInfo = pi;
					break;
				}
			}

			return pinInfo;
		}

		/// <summary>
		/// RSA with legacy spec 1 maps to AT_KEYEXCHANGE and with spec 2 to AT_SIGNATURE; each
		/// ECDSA and ECDH curve maps to its own value. RSA with any other spec, or any other
		/// algorithm, yields null.
		/// </summary>
		private KeySpecs? GetKeySpec(string algorithm, uint legacyKeySpec)
		{
			KeySpecs? keySpec;

			if (algorithm == CngAlgorithm.Rsa.Algorithm && legacyKeySpec == 1)
			{
				keySpec = KeySpecs.AT_KEYEXCHANGE;
			}
			else if (algorithm == CngAlgorithm.Rsa.Algorithm && legacyKeySpec == 2)
			{
				keySpec = KeySpecs.AT_SIGNATURE;
			}
			else if (algorithm == CngAlgorithm.ECDsaP256.Algorithm)
			{
				keySpec = KeySpecs.AT_ECDSA_P256;
			}
			else if (algorithm == CngAlgorithm.ECDsaP384.Algorithm)
			{
				keySpec = KeySpecs.AT_ECDSA_P384;
			}
			else if (algorithm == CngAlgorithm.ECDsaP521.Algorithm)
			{
				keySpec = KeySpecs.AT_ECDSA_P521;
			}
			else if (algorithm == CngAlgorithm.ECDiffieHellmanP256.Algorithm)
			{
				keySpec = KeySpecs.AT_ECDHE_P256;
			}
			else if (algorithm == CngAlgorithm.ECDiffieHellmanP384.Algorithm)
			{
				keySpec = KeySpecs.AT_ECDHE_P384;
			}
			else if (algorithm == CngAlgorithm.ECDiffieHellmanP521.Algorithm)
			{
				keySpec = KeySpecs.AT_ECDHE_P521;
			}
			else
			{
				keySpec = null;
			}

			return keySpec;
		}

		#endregion

		#region Card management

		/// <summary>
		/// Authenticates a key by setting the provider's PIN property, turning wrong-PIN and
		/// blocked HRESULTs into statuses; other errors propagate. Only keys protected by
		/// ROLE_USER, or with no associated PIN, are accepted. PIN state is refreshed afterwards
		/// whatever the outcome.
		/// </summary>
		public CardAuthStatus SetPinProperty(KeyInfo keyInfo, string pin)
		{
			ThrowIfDisposed();

			_log.EntryFormat("SetPinProperty() <= {0}: {1}", nameof(keyInfo), keyInfo);

			if (keyInfo == null)
			{
				throw new ArgumentNullException(nameof(keyInfo));
			}
			if (string.IsNullOrEmpty(pin))
			{
				throw new ArgumentNullException(nameof(pin));
			}
			// A key without an associated PIN counts as ROLE_USER and is allowed.
			if ((keyInfo.AssociatedPin?.Id ?? PIN_ID.ROLE_USER) != PIN_ID.ROLE_USER)
			{
				throw new NotSupportedException($"Setting the PIN property for a key '{keyInfo}' protected by '{keyInfo.AssociatedPin}' is not supported.");
			}

			CardAuthStatus status = CardAuthStatus.OK;

			using (SafeNCryptProviderHandle provider = NCrypt.NCryptOpenStorageProvider(CngProvider.MicrosoftSmartCardKeyStorageProvider.Provider, 0))
			{
				NCrypt.NCryptSetProperty(provider, NCryptPropertyIdentifiers.NCRYPT_SMART_CARD_READER_PROPERTY, _readerName, 0);

				using (SafeNCryptKeyHandle key = NCrypt.NCryptOpenKey(provider, keyInfo.Name, keyInfo.LegacyKeySpec, 0))
				{
					try
					{
						NCrypt.NCryptSetProperty(key, NCryptPropertyIdentifiers.NCRYPT_PIN_PROPERTY, pin, 0);
					}
					catch (NCryptException ex) when (ex.HResult == KSP.SCARD_W_WRONG_CHV) // SCARD_W_WRONG_CHV: The card cannot be accessed because of an incorrect PIN.
					{
						status = CardAuthStatus.WrongEntry;
					}
					catch (NCryptException ex) when (ex.HResult == KSP.SCARD_W_CHV_BLOCKED) // SCARD_W_CHV_BLOCKED: The card cannot be accessed because the maximum number of PIN entry attempts has been reached.
					{
						status = CardAuthStatus.Blocked;
					}
				}
			}

			using (Minidriver md = _card.CreateMinidriverContext(false))
			{
				// PIN information update
				UpdateCardPinsState(keyInfo.Card, md);
			}

			if ((status == CardAuthStatus.WrongEntry) || (status == CardAuthStatus.Blocked))
			{
				// Remaining tries come from the refreshed ROLE_USER PinInfo, or -1 if there is
				// none. A wrong entry that used up the last try is reported as Blocked: TryLimit 0
				// with WrongEntry becomes Blocked, while TryLimit 2 stays WrongEntry.
				int attemptsRemaining = keyInfo.Card.Pins.FirstOrDefault(x => x.Id == PIN_ID.ROLE_USER)?.TryLimit ?? -1;

				if ((attemptsRemaining == 0) && (status == CardAuthStatus.WrongEntry))
				{
					status = CardAuthStatus.Blocked;
				}

				_log.ErrorFormat("SetPinProperty() => {0}, {1}: {2}", status, nameof(attemptsRemaining), attemptsRemaining);
			}
			else
			{
				_log.ExitFormat("SetPinProperty() => {0}", status);
			}

			return status;
		}

		/// <summary>
		/// Changes a PIN through the minidriver or, for applet PINs, through the system applet,
		/// then refreshes PIN state over the same channel.
		/// </summary>
		public CardAuthStatus ChangePin(PinInfo pinInfo, byte[] oldPinData, byte[] newPinData, int retryCount, out int attemptsRemaining, IntPtr hwndParent)
		{
			ThrowIfDisposed();

			_log.EntryFormat("ChangePin() <= {0}: {1}", nameof(pinInfo), pinInfo);

			if (pinInfo == null)
			{
				throw new ArgumentNullException(nameof(pinInfo));
			}

			// The pinpad is used only when the reader supports it and both data arrays are null;
			// supplying just one of them makes both required.
			bool useDirectPinPad = (pinInfo.Card.IsPinpadSupported == true) && (oldPinData == null) && (newPinData == null);
			if (!useDirectPinPad)
			{
				if ((oldPinData == null) || (oldPinData.Length == 0))
				{
					throw new ArgumentNullException(nameof(oldPinData));
				}
				if ((newPinData == null) || (newPinData.Length == 0))
				{
					throw new ArgumentNullException(nameof(newPinData));
				}
			}

			// retryCount 0 always passes. A nonzero value must lie between 1 and SetMaxTryLimit.
			// Example: with SetMaxTryLimit 5, 3 is accepted while 6 and -1 are rejected; applet
			// PINs, whose SetMaxTryLimit is -1, accept only 0.
			if ((retryCount != 0) && ((pinInfo.SetMaxTryLimit == null) || (pinInfo.SetMaxTryLimit <= 0) || (retryCount < 0) || (retryCount > pinInfo.SetMaxTryLimit)))
			{
				throw new ArgumentOutOfRangeException(nameof(retryCount), "Value not allowed.");
			}

			CardAuthStatus status;

			if (!pinInfo.IsSystemAppletPin)
			{
				// Smart card
				using (Minidriver md = _card.CreateMinidriverContext(false))
				{
					md.SetParentWindow(hwndParent);

					status = md.ChangePin(pinInfo.Id, pinInfo.Type, oldPinData, newPinData, retryCount, out attemptsRemaining);

					// PIN information update
					UpdateCardPinsState(pinInfo.Card, md);
				}
			}
			else
			{
				// Applet
				using (EopSystemApplet systemApplet = EopSystemApplet.Create(_readerName, useDirectPinPad, _speEventDelegate))
				{
					systemApplet.SelectApplet();

					status = systemApplet.ChangePin(pinInfo, oldPinData, newPinData, out attemptsRemaining, hwndParent);

					// PIN information update
					UpdateCardPinsState(pinInfo.Card, systemApplet);
				}
			}

			// User cancel and timeout are logged as normal exits; any other non-OK status is
			// logged as an error with the remaining tries.
			if ((status == CardAuthStatus.OK) || (status == CardAuthStatus.CancelByUser) || (status == CardAuthStatus.CancelByTimeout))
			{
				_log.ExitFormat("ChangePin() => {0}", status);
			}
			else
			{
				_log.ErrorFormat("ChangePin() => {0}, {1}: {2}", status, nameof(attemptsRemaining), attemptsRemaining);
			}

			return status;
		}

		/// <summary>
		/// Unblocks newPinInfo with unblockPinInfo and sets its new value. Routing: on EopV3_ZP008
		/// a pinpad IOK-to-PUK unblock goes to the SSCD applet, other minidriver PINs go to the
		/// minidriver, and applet PINs go to the system applet.
		/// </summary>
		public CardAuthStatus UnblockPin(PinInfo unblockPinInfo, byte[] unblockPinData, PinInfo newPinInfo, byte[] newPinData, int retryCount, out int attemptsRemaining, IntPtr hwndParent)
		{
			ThrowIfDisposed();

			_log.EntryFormat("UnblockPin() <= {0}: {1}, {2}: {3}", nameof(unblockPinInfo), unblockPinInfo, nameof(newPinInfo), newPinInfo);

			if (unblockPinInfo == null)
			{
				throw new ArgumentNullException(nameof(unblockPinInfo));
			}
			if (newPinInfo == null)
			{
				throw new ArgumentNullException(nameof(newPinInfo));
			}

			// The middle condition reduces to: the unblock PIN is an AdminKey, or no unblock data
			// was given. So an AdminKey unblock can use the pinpad even with unblock data
			// supplied, while other types need both arrays null.
			bool useDirectPinPad = (unblockPinInfo.Card.IsPinpadSupported == true) && ((unblockPinInfo.Type == PinType.AdminKey) || ((unblockPinInfo.Type != PinType.AdminKey) && (unblockPinData == null))) && (newPinData == null);
			if (!useDirectPinPad)
			{
				if ((unblockPinData == null) || (unblockPinData.Length == 0))
				{
					throw new ArgumentNullException(nameof(unblockPinData));
				}
				if ((newPinData == null) || (newPinData.Length == 0))
				{
					throw new ArgumentNullException(nameof(newPinData));
				}
			}

			// Both PINs must be on the same side; an applet PIN cannot unblock a minidriver PIN or
			// the reverse.
			if (unblockPinInfo.IsSystemAppletPin != newPinInfo.IsSystemAppletPin)
			{
				throw new ArgumentOutOfRangeException(nameof(newPinInfo), "Combination of PINs not allowed.");
			}

			// Same retryCount rule as ChangePin, checked against the PIN being set.
			if ((retryCount != 0) && ((newPinInfo.SetMaxTryLimit == null) || (newPinInfo.SetMaxTryLimit <= 0) || (retryCount < 0) || (retryCount > newPinInfo.SetMaxTryLimit)))
			{
				throw new ArgumentOutOfRangeException(nameof(retryCount), "Value not allowed.");
			}

			CardAuthStatus status;

			if ((_cardType == CardType.EopV3_ZP008) && (useDirectPinPad == true) && !unblockPinInfo.IsSystemAppletPin && (unblockPinInfo.Type == PinType.IOK && newPinInfo.Type == PinType.PUK))
			{
				// Smart card
				using (EopSscdApplet systemApplet = EopSscdApplet.Create(_readerName, useDirectPinPad, _speEventDelegate))
				{
					systemApplet.SelectApplet();

					status = systemApplet.UnblockPukByIokSpe(unblockPinInfo, newPinInfo, out attemptsRemaining, hwndParent);
					// After a successful IOK-to-PUK unblock on this card type, the IOK is removed
					// from the PUK's unblock list and from the card's PIN list, so the model no
					// longer offers it. The minidriver path below does the same.
					if (status == CardAuthStatus.OK)
					{
						newPinInfo.UnblockPermission.Remove(unblockPinInfo);
						newPinInfo.Card.Pins.Remove(unblockPinInfo);
					}
				}

				// PIN information update
				using (Minidriver md = _card.CreateMinidriverContext(false))
				{
					// The SSCD applet path does not refresh the model itself, so a separate
					// minidriver context reads the new counters.
					UpdateCardPinsState(unblockPinInfo.Card, md);
				}
			}
			else if (!unblockPinInfo.IsSystemAppletPin)
			{
				// Smart card
				using (Minidriver md = _card.CreateMinidriverContext(false))
				{
					md.SetParentWindow(hwndParent);

					status = md.UnblockPin(unblockPinInfo.Id, unblockPinInfo.Type, unblockPinData, newPinInfo.Id, newPinData, retryCount, out attemptsRemaining);
					if (_cardType == CardType.EopV3_ZP008)
					{
						if (status == CardAuthStatus.OK && unblockPinInfo.Type == PinType.IOK && newPinInfo.Type == PinType.PUK)
						{
							newPinInfo.UnblockPermission.Remove(unblockPinInfo);
							newPinInfo.Card.Pins.Remove(unblockPinInfo);
						}
					}
					// PIN information update
					UpdateCardPinsState(unblockPinInfo.Card, md);
				}
			}
			else
			{
				// Applet
				using (EopSystemApplet systemApplet = EopSystemApplet.Create(_readerName, useDirectPinPad, _speEventDelegate))
				{
					systemApplet.SelectApplet();

					status = systemApplet.UnblockPin(unblockPinInfo, unblockPinData, newPinInfo, newPinData, out attemptsRemaining, hwndParent);

					// PIN information update
					UpdateCardPinsState(unblockPinInfo.Card, systemApplet);
				}
			}

			if ((status == CardAuthStatus.OK) || (status == CardAuthStatus.CancelByUser) || (status == CardAuthStatus.CancelByTimeout))
			{
				_log.ExitFormat("UnblockPin() => {0}", status);
			}
			else
			{
				_log.ErrorFormat("UnblockPin() => {0}, {1}: {2}", status, nameof(attemptsRemaining), attemptsRemaining);
			}

			return status;
		}

		/// <summary>
		/// Adds the certificate to CurrentUser\My with a key-provider property that names this
		/// key's container. By default the property names the key storage provider with type 0 and
		/// key spec 0. With the RSA override active and legacy spec 1 or 2, it names the CSP with
		/// type 1 and that spec. FindCertificateRegisteredInWindows matches exactly these shapes.
		/// </summary>
		public void RegisterCertificateIntoWindows(CertificateInfo certificateInfo)
		{
			ThrowIfDisposed();

			_log.EntryFormat("RegisterCertificateIntoWindows() <= {0}: {1}", nameof(certificateInfo), certificateInfo);

			if (certificateInfo == null)
			{
				throw new ArgumentNullException(nameof(certificateInfo));
			}

			using (var store = new X509Store(StoreName.My, StoreLocation.CurrentUser))
			{
				store.Open(OpenFlags.ReadWrite | OpenFlags.OpenExistingOnly);

				using (var x509 = new X509Certificate2(certificateInfo.RawCertificate, (string)null, X509KeyStorageFlags.PersistKeySet))
				{
					CRYPT_KEY_PROV_INFO keyProvInfo = default(CRYPT_KEY_PROV_INFO);
					keyProvInfo.pwszProvName = CngProvider.MicrosoftSmartCardKeyStorageProvider.Provider;
					keyProvInfo.dwProvType = 0;
					keyProvInfo.pwszContainerName = certificateInfo.Key.Name;
					keyProvInfo.dwKeySpec = 0;

					if ((!_disableCapiOverrideForRSA) && (certificateInfo.Key.Algorithm == CngAlgorithm.Rsa.Algorithm))
					{
						if ((certificateInfo.Key.LegacyKeySpec == 1) || (certificateInfo.Key.LegacyKeySpec == 2))
						{
							keyProvInfo.pwszProvName = CSP_PROV_NAME;
							keyProvInfo.dwProvType = 1;
							keyProvInfo.dwKeySpec = certificateInfo.Key.LegacyKeySpec;
						}
					}
					// The property is set on this instance before store.Add, so it is stored
					// together with the certificate.
					x509.SetKeyProvInfoProperty(keyProvInfo);

					store.Add(x509);

					certificateInfo.IsRegisteredInWindows = true;
				}
			}

			_log.Exit("RegisterCertificateIntoWindows() =>");
		}

		/// <summary>
		/// Removes the certificate from CurrentUser\My and clears the registration flag. If the
		/// certificate is not also on the card, the key loses it in the model, because no source is
		/// left.
		/// </summary>
		public void UnregisterCertificateFromWindows(CertificateInfo certificateInfo)
		{
			ThrowIfDisposed();

			_log.EntryFormat("UnregisterCertificateFromWindows() <= {0}: {1}", nameof(certificateInfo), certificateInfo);

			if (certificateInfo == null)
			{
				throw new ArgumentNullException(nameof(certificateInfo));
			}

			using (var store = new X509Store(StoreName.My, StoreLocation.CurrentUser))
			{
				store.Open(OpenFlags.ReadWrite | OpenFlags.OpenExistingOnly);

				using (var x509 = new X509Certificate2(certificateInfo.RawCertificate))
				{
					store.Remove(x509);

					certificateInfo.IsRegisteredInWindows = false;

					if (!certificateInfo.IsImportedOnCard)
					{
						certificateInfo.Key.Certificate = null;
					}
				}
			}

			_log.Exit("UnregisterCertificateFromWindows() =>");
		}

		/// <summary>
		/// Removes the certificate from the key on the card by writing a null certificate property;
		/// it is only allowed for certificates imported on the card. On success the key keeps its
		/// CertificateInfo only while a Windows registration remains. PIN state is refreshed on
		/// every path that reaches it and free space only on success, and a cancelled status
		/// becomes an exception after logging.
		/// </summary>
		public void DeleteCertificate(CertificateInfo certificateInfo, IntPtr hwndParent, string useContextMessage = null)
		{
			ThrowIfDisposed();

			_log.EntryFormat("DeleteCertificate() <= {0}: {1}", nameof(certificateInfo), certificateInfo);

			if (certificateInfo == null)
			{
				throw new ArgumentNullException(nameof(certificateInfo));
			}

			if (!certificateInfo.IsImportedOnCard)
			{
				throw new ArgumentOutOfRangeException(nameof(certificateInfo), "Certificate not exists.");
			}

			CardStatus status;

			using (SafeNCryptProviderHandle provider = NCrypt.NCryptOpenStorageProvider(CngProvider.MicrosoftSmartCardKeyStorageProvider.Provider, 0))
			{
				NCrypt.NCryptSetProperty(provider, KSP.NCRYPT_SMART_CARD_READER_PROPERTY, _readerName, 0);

				using (SafeNCryptKeyHandle key = NCrypt.NCryptOpenKey(provider, certificateInfo.Key.Name, certificateInfo.Key.LegacyKeySpec, 0))
				{
					if (hwndParent != IntPtr.Zero)
					{
						NCrypt.NCryptSetProperty(key, KSP.NCRYPT_HWND_PROPERTY, hwndParent, 0);
					}
					if (useContextMessage != null)
					{
						NCrypt.NCryptSetProperty(key, KSP.NCRYPT_USE_CONTEXT_PROPERTY, useContextMessage, 0);
					}

					status = UpdateCertificate(key, null);
					if (status == CardStatus.OK)
					{
						certificateInfo.IsImportedOnCard = false;

						if (!certificateInfo.IsRegisteredInWindows)
						{
							certificateInfo.Key.Certificate = null;
						}
					}
				}
			}

			using (Minidriver md = _card.CreateMinidriverContext(false))
			{
				// PIN information update
				UpdateCardPinsState(certificateInfo.Key.Card, md);
				if (status == CardStatus.OK)
				{
					UpdateCardFreeSpace(certificateInfo.Key.Card, md);
				}
			}

			_log.ExitFormat("DeleteCertificate() => {0}", status);

			ThrowIfCardStatusNotOk(status);
		}

		/// <summary>
		/// Maps a CardStatus to the caller's outcome: user cancel or timeout throws CardException
		/// with the matching reason, OK returns, and anything else throws
		/// InvalidOperationException.
		/// </summary>
		private void ThrowIfCardStatusNotOk(CardStatus cardStatus)
		{
			switch (cardStatus)
			{
				case CardStatus.CancelByUser:
					throw new CardException(CardExceptionReason.CancelByUser);
				case CardStatus.CancelByTimeout:
					throw new CardException(CardExceptionReason.CancelByTimeout);
				case CardStatus.OK:
					// ok
					break;
				default:
					throw new InvalidOperationException($"Unrecognized status '{cardStatus}'.");
			}
		}

		/// <summary>
		/// Maps a CardAuthStatus back to exceptions: wrong entry and blocked become NCryptException
		/// with the matching HRESULT, cancellations become CardException, and unknown values become
		/// InvalidOperationException.
		/// </summary>
		private void ThrowIfCardAuthStatusNotOk(CardAuthStatus status)
		{
			switch (status)
			{
				case CardAuthStatus.WrongEntry:
					throw new NCryptException(KSP.SCARD_W_WRONG_CHV); // SCARD_W_WRONG_CHV: The card cannot be accessed because of an incorrect PIN.
				case CardAuthStatus.Blocked:
					throw new NCryptException(KSP.SCARD_W_CHV_BLOCKED); // SCARD_W_CHV_BLOCKED: The card cannot be accessed because the maximum number of PIN entry attempts has been reached.
				case CardAuthStatus.CancelByUser:
					throw new CardException(CardExceptionReason.CancelByUser);
				case CardAuthStatus.CancelByTimeout:
					throw new CardException(CardExceptionReason.CancelByTimeout);
				case CardAuthStatus.OK:
					// ok
					break;
				default:
					throw new InvalidOperationException($"Unrecognized status '{status}'.");
			}
		}

		/// <summary>
		/// Writes the card certificate property; DeleteCertificate calls it with null. User cancel
		/// and timeout become statuses, and any other error propagates.
		/// </summary>
		private CardStatus UpdateCertificate(SafeNCryptKeyHandle key, byte[] certificate)
		{
			CardStatus status = CardStatus.OK;

			try
			{
				NCrypt.NCryptSetProperty(key, NCryptPropertyIdentifiers.NCRYPT_SMART_CARD_CERTIFICATE_PROPERTY, certificate, 0);
			}
			catch (NCryptException ex)
			{
				if ((ex.HResult == SCARD_E_CANCELLED) || (ex.HResult == SCARD_W_CANCELLED_BY_USER)) // The action was cancelled.
				{
					status = CardStatus.CancelByUser;
				}
				else if (ex.HResult == SCARD_E_TIMEOUT) // SCARD_E_TIMEOUT: The user specified timeout value has expired.
				{
					status = CardStatus.CancelByTimeout;
				}
				else
				{
					// Unspecified error
					throw;
				}
			}

			return status;
		}

		/// <summary>
		/// Copies a certificate found in Windows onto the card. It requires the certificate to be
		/// present in Windows and its public key to match, then writes its bytes. A window handle
		/// and context message, when given, are set on the key before the write so any prompt has a
		/// parent and text.
		/// </summary>
		public void ImportCertificateFromWindows(CertificateInfo certificateInfo, IntPtr hwndParent, string useContextMessage = null)
		{
			ThrowIfDisposed();

			_log.EntryFormat("ImportCertificateFromWindows() <= {0}: {1}", nameof(certificateInfo), certificateInfo);

			if (certificateInfo == null)
			{
				throw new ArgumentNullException(nameof(certificateInfo));
			}

			if (!certificateInfo.IsPresentInWindows)
			{
				throw new ArgumentOutOfRangeException(nameof(certificateInfo), "Certificate not exists.");
			}

			if (!certificateInfo.PublicKeyMatch)
			{
				throw new CardException(CardExceptionReason.PublicKeyNotMatch);
			}

			CardStatus status;

			using (SafeNCryptProviderHandle provider = NCrypt.NCryptOpenStorageProvider(CngProvider.MicrosoftSmartCardKeyStorageProvider.Provider, 0))
			{
				NCrypt.NCryptSetProperty(provider, KSP.NCRYPT_SMART_CARD_READER_PROPERTY, _readerName, 0);

				using (SafeNCryptKeyHandle key = NCrypt.NCryptOpenKey(provider, certificateInfo.Key.Name, certificateInfo.Key.LegacyKeySpec, 0))
				{
					if (hwndParent != IntPtr.Zero)
					{
						NCrypt.NCryptSetProperty(key, KSP.NCRYPT_HWND_PROPERTY, hwndParent, 0);
					}
					if (useContextMessage != null)
					{
						NCrypt.NCryptSetProperty(key, KSP.NCRYPT_USE_CONTEXT_PROPERTY, useContextMessage, 0);
					}

					status = UpdateCertificate(key, certificateInfo.RawCertificate);
					if (status == CardStatus.OK)
					{
						certificateInfo.IsImportedOnCard = true;
					}
				}
			}

			using (Minidriver md = _card.CreateMinidriverContext(false))
			{
				// PIN information update
				UpdateCardPinsState(certificateInfo.Key.Card, md);
				if (status == CardStatus.OK)
				{
					UpdateCardFreeSpace(certificateInfo.Key.Card, md);
				}
			}

			if (status == CardStatus.OK)
			{
				LogCertificateInfo(certificateInfo);
			}

			_log.ExitFormat("ImportCertificateFromWindows() => {0}", status);

			ThrowIfCardStatusNotOk(status);
		}

		/// <summary>
		/// Validates the certificate, checks its public key against the key, writes it to the card,
		/// then reconciles Windows. A different certificate previously registered for the key is
		/// unregistered, the store is searched again for the new one, and the existing
		/// CertificateInfo is reused when present.
		/// </summary>
		public void ImportCertificate(KeyInfo keyInfo, byte[] data, IntPtr hwndParent, string useContextMessage = null)
		{
			ThrowIfDisposed();

			_log.EntryFormat("ImportCertificate() <= {0}: {1}", nameof(keyInfo), keyInfo);

			if (keyInfo == null)
			{
				throw new ArgumentNullException(nameof(keyInfo));
			}
			if ((data == null) || (data.Length == 0))
			{
				throw new ArgumentNullException(nameof(data));
			}

			// PIN.ctr #521145
			byte[] certificate = ValidateCertificateFormat(data);
			// The card receives the parsed certificate's DER bytes from ValidateCertificateFormat,
			// and the public key check uses the same bytes.
			ValidateCertificatePublicKeyMatch(keyInfo, certificate);

			CardStatus status;

			using (SafeNCryptProviderHandle provider = NCrypt.NCryptOpenStorageProvider(CngProvider.MicrosoftSmartCardKeyStorageProvider.Provider, 0))
			{
				NCrypt.NCryptSetProperty(provider, KSP.NCRYPT_SMART_CARD_READER_PROPERTY, _readerName, 0);

				using (SafeNCryptKeyHandle key = NCrypt.NCryptOpenKey(provider, keyInfo.Name, keyInfo.LegacyKeySpec, 0))
				{
					if (hwndParent != IntPtr.Zero)
					{
						NCrypt.NCryptSetProperty(key, KSP.NCRYPT_HWND_PROPERTY, hwndParent, 0);
					}
					if (useContextMessage != null)
					{
						NCrypt.NCryptSetProperty(key, KSP.NCRYPT_USE_CONTEXT_PROPERTY, useContextMessage, 0);
					}

					status = UpdateCertificate(key, certificate);
					if (status == CardStatus.OK)
					{
						// Only a registered certificate with different bytes is removed;
						// re-importing the same certificate keeps its registration.
						if ((keyInfo.Certificate != null) && keyInfo.Certificate.IsRegisteredInWindows && !keyInfo.Certificate.RawCertificate.SequenceEqual(certificate))
						{
							UnregisterCertificateFromWindows(keyInfo.Certificate);
						}

						bool isRegisteredInWindows;
						// The new bytes filter the search, so both flags refer to the certificate
						// just written.
						bool isPresentInWindows = FindCertificateInWindows(keyInfo, out isRegisteredInWindows, certificate) != null;

						if (keyInfo.Certificate == null)
						{
							keyInfo.Certificate = new CertificateInfo(keyInfo);
						}

						GetCertificateInfo(keyInfo.Certificate, certificate, true, isRegisteredInWindows, isPresentInWindows);
					}
				}
			}

			using (Minidriver md = _card.CreateMinidriverContext(false))
			{
				// PIN information update
				UpdateCardPinsState(keyInfo.Card, md);
				if (status == CardStatus.OK)
				{
					UpdateCardFreeSpace(keyInfo.Card, md);
				}
			}

			if (status == CardStatus.OK)
			{
				LogCertificateInfo(keyInfo.Certificate);
			}

			_log.ExitFormat("ImportCertificate() => {0}", status);

			ThrowIfCardStatusNotOk(status);
		}

		/// <summary>
		/// Parses the bytes as an X.509 certificate and returns its DER encoding. Any parse failure
		/// becomes CardException CertificateInvalidFormat, with the original exception as the inner
		/// one.
		/// </summary>
		private byte[] ValidateCertificateFormat(byte[] certificate)
		{
			byte[] rawData;

			try
			{
				using (var x509 = new X509Certificate2(certificate))
				{
					rawData = x509.RawData;
				}
			}
			catch (Exception ex)
			{
				throw new CardException(CardExceptionReason.CertificateInvalidFormat, ex);
			}

			return rawData;
		}

		/// <summary>
		/// A parse error and a real mismatch both surface as CardException PublicKeyNotMatch.
		/// </summary>
		private void ValidateCertificatePublicKeyMatch(KeyInfo keyInfo, byte[] certificate)
		{
			bool publicKeyMatch;

			try
			{
				using (var x509 = new X509Certificate2(certificate))
				{
					publicKeyMatch = ComparePublicKey(keyInfo, x509);
				}
			}
			catch (Exception ex)
			{
				throw new CardException(CardExceptionReason.PublicKeyNotMatch, ex);
			}

			if (!publicKeyMatch)
			{
				throw new CardException(CardExceptionReason.PublicKeyNotMatch);
			}
		}

		/// <summary>
		/// Returns a copy of the stored bytes, so the caller cannot alter the model's certificate.
		/// </summary>
		public byte[] ExportCertificate(CertificateInfo certificateInfo)
		{
			ThrowIfDisposed();

			_log.EntryFormat("ExportCertificate() <= {0}: {1}", nameof(certificateInfo), certificateInfo);

			if (certificateInfo == null)
			{
				throw new ArgumentNullException(nameof(certificateInfo));
			}

			byte[] certificate = (byte[])certificateInfo.RawCertificate.Clone();

			_log.Exit("ExportCertificate() =>");

			return certificate;
		}

		/// <summary>
		/// Same as ExportCertificate, for a CA certificate.
		/// </summary>
		public byte[] ExportCaCertificate(CaCertificateInfo caCertificateInfo)
		{
			ThrowIfDisposed();

			_log.EntryFormat("ExportCaCertificate() <= {0}: {1}", nameof(caCertificateInfo), caCertificateInfo);

			if (caCertificateInfo == null)
			{
				throw new ArgumentNullException(nameof(caCertificateInfo));
			}

			byte[] certificate = (byte[])caCertificateInfo.RawCertificate.Clone();

			_log.Exit("ExportCaCertificate() =>");

			return certificate;
		}

		/// <summary>
		/// Returns the public key as ASCII-encoded PEM text.
		/// </summary>
		public byte[] ExportPublicKey(KeyInfo keyInfo)
		{
			ThrowIfDisposed();

			_log.EntryFormat("ExportPublicKey() <= {0}: {1}", nameof(keyInfo), keyInfo);

			if (keyInfo == null)
			{
				throw new ArgumentNullException(nameof(keyInfo));
			}

			string publicKey = GetPublicKeyPem(keyInfo);
			byte[] data = Encoding.ASCII.GetBytes(publicKey);

			_log.Exit("ExportPublicKey() =>");

			return data;
		}

		/// <summary>
		/// Writes a PEM block around the encoded public key info in Base64; InsertLineBreaks wraps
		/// the Base64 at 76 characters per line.
		/// </summary>
		private string GetPublicKeyPem(KeyInfo keyInfo)
		{
			StringBuilder publicKey = new StringBuilder();
			publicKey.AppendLine("-----BEGIN PUBLIC KEY-----");
			publicKey.AppendLine(Convert.ToBase64String(keyInfo.PublicKeyInfo, Base64FormattingOptions.InsertLineBreaks));
			publicKey.AppendLine("-----END PUBLIC KEY-----");
			return publicKey.ToString();
		}

		/// <summary>
		/// Deletes the key on the card. User cancel and timeout become statuses, and other errors
		/// propagate.
		/// </summary>
		private CardStatus DeleteKey(SafeNCryptKeyHandle key)
		{
			CardStatus status = CardStatus.OK;

			try
			{
				NCrypt.NCryptDeleteKey(key, 0);
			}
			catch (NCryptException ex)
			{
				if ((ex.HResult == SCARD_E_CANCELLED) || (ex.HResult == SCARD_W_CANCELLED_BY_USER)) // The action was cancelled.
				{
					status = CardStatus.CancelByUser;
				}
				else if (ex.HResult == SCARD_E_TIMEOUT) // SCARD_E_TIMEOUT: The user specified timeout value has expired.
				{
					status = CardStatus.CancelByTimeout;
				}
				else
				{
					// Unspecified error
					throw;
				}
			}

			return status;
		}

		/// <summary>
		/// Deletes a key from the card, then tries to unregister its Windows certificate and
		/// removes the key from the model. PIN state is refreshed on every path that reaches the
		/// final step; free space and containers are refreshed only on success.
		/// </summary>
		public void DeleteKey(KeyInfo keyInfo, IntPtr hwndParent, string useContextMessage = null)
		{
			ThrowIfDisposed();

			_log.EntryFormat("DeleteKey() <= {0}: {1}", nameof(keyInfo), keyInfo);

			if (keyInfo == null)
			{
				throw new ArgumentNullException(nameof(keyInfo));
			}

			CardStatus status;

			using (SafeNCryptProviderHandle provider = NCrypt.NCryptOpenStorageProvider(CngProvider.MicrosoftSmartCardKeyStorageProvider.Provider, 0))
			{
				NCrypt.NCryptSetProperty(provider, KSP.NCRYPT_SMART_CARD_READER_PROPERTY, _readerName, 0);

				using (SafeNCryptKeyHandle key = NCrypt.NCryptOpenKey(provider, keyInfo.Name, keyInfo.LegacyKeySpec, 0))
				{
					if (hwndParent != IntPtr.Zero)
					{
						NCrypt.NCryptSetProperty(key, KSP.NCRYPT_HWND_PROPERTY, hwndParent, 0);
					}
					if (useContextMessage != null)
					{
						NCrypt.NCryptSetProperty(key, KSP.NCRYPT_USE_CONTEXT_PROPERTY, useContextMessage, 0);
					}

					status = DeleteKey(key);
					if (status == CardStatus.OK)
					{
						// Unregister.
						if (keyInfo.Certificate != null && keyInfo.Certificate.IsRegisteredInWindows)
						{
							try
							{
								// A failure here is only logged, so the model still drops the key
								// that is already gone from the card.
								UnregisterCertificateFromWindows(keyInfo.Certificate);
							}
							catch (Exception ex)
							{
								// IMPORTANT #52720: Do not break the process of deleting a key.
								_log.Warn(ex.ToString());
							}
						}

						// Remove.
						keyInfo.Card.Keys.Remove(keyInfo);
					}
				}
			}

			using (Minidriver md = _card.CreateMinidriverContext(false))
			{
				// PIN information update
				UpdateCardPinsState(keyInfo.Card, md);
				if (status == CardStatus.OK)
				{
					UpdateCardFreeSpace(keyInfo.Card, md);
					UpdateCardKeyContainers(keyInfo.Card, md);
				}
			}

			_log.ExitFormat("DeleteKey() => {0}", status);

			ThrowIfCardStatusNotOk(status);
		}

		/// <summary>
		/// With isPin true, the PIN is presented first, and a wrong or blocked PIN returns at once,
		/// so NCryptFinalizeKey never runs for that handle. Otherwise the key is finalized, with
		/// user cancel and timeout mapped to statuses. With isPin false the provider may prompt,
		/// using the window handle and message the caller set.
		/// </summary>
		private CardAuthStatus FinalizeKey(SafeNCryptKeyHandle key, bool isPin, string pin)
		{
			CardAuthStatus status = CardAuthStatus.OK;

			if (isPin)
			{
				try
				{
					NCrypt.NCryptSetProperty(key, NCryptPropertyIdentifiers.NCRYPT_PIN_PROPERTY, pin, 0);
				}
				catch (NCryptException ex) when (ex.HResult == KSP.SCARD_W_WRONG_CHV) // SCARD_W_WRONG_CHV: The card cannot be accessed because of an incorrect PIN.
				{
					status = CardAuthStatus.WrongEntry;
				}
				catch (NCryptException ex) when (ex.HResult == KSP.SCARD_W_CHV_BLOCKED) // SCARD_W_CHV_BLOCKED: The card cannot be accessed because the maximum number of PIN entry attempts has been reached.
				{
					status = CardAuthStatus.Blocked;
				}
			}

			if (status == CardAuthStatus.OK)
			{
				try
				{
					NCrypt.NCryptFinalizeKey(key, 0);
				}
				catch (NCryptException ex)
				{
					if ((ex.HResult == SCARD_E_CANCELLED) || (ex.HResult == SCARD_W_CANCELLED_BY_USER)) // The action was cancelled.
					{
						status = CardAuthStatus.CancelByUser;
					}
					else if (ex.HResult == SCARD_E_TIMEOUT) // SCARD_E_TIMEOUT: The user specified timeout value has expired.
					{
						status = CardAuthStatus.CancelByTimeout;
					}
					else
					{
						// Unspecified error
						throw;
					}
				}
			}

			return status;
		}

		/// <summary>
		/// UI variant: the provider may prompt under hwndParent, and no PIN is supplied.
		/// </summary>
		public KeyInfo ImportPfx(CardInfo cardInfo, byte[] data, SecureString password, string keyName, IntPtr hwndParent, string useContextMessage = null)
		{
			return ImportPfx(cardInfo, data, password, keyName, false, null, hwndParent, useContextMessage);
		}

		/// <summary>
		/// Silent variant: the PIN is supplied and no window is used.
		/// </summary>
		public KeyInfo ImportPfx(CardInfo cardInfo, byte[] data, SecureString password, string keyName, string pin)
		{
			return ImportPfx(cardInfo, data, password, keyName, true, pin, IntPtr.Zero, null);
		}

		/// <summary>
		/// Validates input, unpacks the PFX with the password, and imports its key and certificate.
		/// Wrong-entry and blocked results are adjusted with the ROLE_USER try count, using the
		/// same rule as SetPinProperty, and then thrown by ThrowIfCardAuthStatusNotOk.
		/// </summary>
		private KeyInfo ImportPfx(CardInfo cardInfo, byte[] data, SecureString password, string keyName, bool isPin, string pin, IntPtr hwndParent, string useContextMessage)
		{
			ThrowIfDisposed();

			_log.EntryFormat("ImportPfx() <= {0}: {1}, {2}: {3}, {4}: {5}", nameof(cardInfo), cardInfo, nameof(keyName), keyName, nameof(isPin), isPin);

			if (cardInfo == null)
			{
				throw new ArgumentNullException(nameof(cardInfo));
			}
			if ((data == null) || (data.Length == 0))
			{
				throw new ArgumentNullException(nameof(data));
			}
			if (password == null)
			{
				throw new ArgumentNullException(nameof(password));
			}
			if (string.IsNullOrEmpty(keyName))
			{
				throw new ArgumentNullException(nameof(keyName));
			}
			if (isPin && string.IsNullOrEmpty(pin))
			{
				throw new ArgumentNullException(nameof(pin));
			}

			Pfx pfx = new Pfx(data, password);

			var t = ImportKeyAndCertificate(cardInfo, keyName, isPin, pin, hwndParent, useContextMessage, pfx.Key, pfx.Certificate);

			CardAuthStatus status = t.Item1;
			KeyInfo keyInfo = t.Item2;

			if ((status == CardAuthStatus.WrongEntry) || (status == CardAuthStatus.Blocked))
			{
				int attemptsRemaining = cardInfo.Pins.FirstOrDefault(x => x.Id == PIN_ID.ROLE_USER)?.TryLimit ?? -1;

				if ((attemptsRemaining == 0) && (status == CardAuthStatus.WrongEntry))
				{
					status = CardAuthStatus.Blocked;
				}

				_log.ErrorFormat("ImportPfx() => {0}, {1}: {2}", status, nameof(attemptsRemaining), attemptsRemaining);
			}
			else
			{
				if (status == CardAuthStatus.OK)
				{
					LogKeyInfo(keyInfo);
					if (keyInfo.Certificate != null)
					{
						LogCertificateInfo(keyInfo.Certificate);
					}
				}
				_log.ExitFormat("ImportPfx() => {0}", status);
			}

			ThrowIfCardAuthStatusNotOk(status);

			return keyInfo;
		}

		/// <summary>
		/// Shared import path. It creates a persisted key under keyName, sets the private key blob,
		/// length and usage, and finalizes. On success it reads the key back into a new KeyInfo,
		/// adds it to the model and writes the certificate if one was given. Afterwards a
		/// minidriver context refreshes PIN state and, on success, the container index, free space
		/// and containers. Returns the status and the KeyInfo, which is null unless the status is
		/// OK.
		/// </summary>
		private Tuple<CardAuthStatus, KeyInfo> ImportKeyAndCertificate(CardInfo cardInfo, string keyName, bool isPin, string pin, IntPtr hwndParent, string useContextMessage, PrivateKeyBlob keyBlob, byte[] certificate = null)
		{
			CardAuthStatus status;
			KeyInfo keyInfo = null;

			using (SafeNCryptProviderHandle provider = NCrypt.NCryptOpenStorageProvider(CngProvider.MicrosoftSmartCardKeyStorageProvider.Provider, 0))
			{
				NCrypt.NCryptSetProperty(provider, KSP.NCRYPT_SMART_CARD_READER_PROPERTY, _readerName, 0);

				using (SafeNCryptKeyHandle key = NCrypt.NCryptCreatePersistedKey(provider, keyBlob.Algorithm, keyName, keyBlob.LegacyKeySpec, 0))
				{
					// Import key
					NCrypt.NCryptSetProperty(key, keyBlob.PrivateKeyBlobType, keyBlob.PrivateKeyBlobData, 0);
					// All key properties are set before finalization, which is the step that
					// creates the key on the card.
					NCrypt.NCryptSetProperty(key, KSP.NCRYPT_LENGTH_PROPERTY, keyBlob.KeyLength, 0);
					NCrypt.NCryptSetProperty(key, KSP.NCRYPT_KEY_USAGE_PROPERTY, keyBlob.KeyUsage, 0);

					if (hwndParent != IntPtr.Zero)
					{
						NCrypt.NCryptSetProperty(key, KSP.NCRYPT_HWND_PROPERTY, hwndParent, 0);
					}
					if (useContextMessage != null)
					{
						NCrypt.NCryptSetProperty(key, KSP.NCRYPT_USE_CONTEXT_PROPERTY, useContextMessage, 0);
					}

					status = FinalizeKey(key, isPin, pin);
					if (status == CardAuthStatus.OK)
					{
						// Key
						keyInfo = new KeyInfo(cardInfo);
						GetKeyInfo(keyInfo, key, keyName, keyBlob.LegacyKeySpec);
						// Add
						cardInfo.Keys.Add(keyInfo);

						// Import certificate
						if (certificate != null)
						{
							// The certificate is written only after finalization. Its info marks
							// it as imported on the card and as neither registered nor present in
							// Windows, without searching the store.
							NCrypt.NCryptSetProperty(key, KSP.NCRYPT_SMART_CARD_CERTIFICATE_PROPERTY, certificate, 0);

							// Certificate
							CertificateInfo certificateInfo = new CertificateInfo(keyInfo);
							GetCertificateInfo(certificateInfo, certificate, true, false, false);
							keyInfo.Certificate = certificateInfo;
						}
					}
				}
			}

			// PIN information update
			using (Minidriver md = _card.CreateMinidriverContext(false))
			{
				UpdateCardPinsState(cardInfo, md);
				if (status == CardAuthStatus.OK)
				{
					// keyInfo is set here, because an OK status means it was created above.
					keyInfo.ContainerIndex = md.FindContainerIndex(keyName);
					UpdateCardFreeSpace(cardInfo, md);
					UpdateCardKeyContainers(cardInfo, md);
				}
			}

			return new Tuple<CardAuthStatus, KeyInfo>(status, keyInfo);
		}

		/// <summary>
		/// Imports an existing key with provider UI allowed; onlySigning restricts the imported
		/// key's usage to signing.
		/// </summary>
		public KeyInfo ImportKey(CardInfo cardInfo, CngKey key, bool onlySigning, string keyName, IntPtr hwndParent, string useContextMessage = null)
		{
			return ImportKey(cardInfo, key, onlySigning, keyName, false, null, hwndParent, useContextMessage);
		}

		public KeyInfo ImportKey(CardInfo cardInfo, CngKey key, bool onlySigning, string keyName, string pin)
		{
			return ImportKey(cardInfo, key, onlySigning, keyName, true, pin, IntPtr.Zero, null);
		}

		/// <summary>
		/// Exports the key into a private key blob with signing-only or full usage and imports it
		/// through the shared path; no certificate is written.
		/// </summary>
		private KeyInfo ImportKey(CardInfo cardInfo, CngKey key, bool onlySigning, string keyName, bool isPin, string pin, IntPtr hwndParent, string useContextMessage)
		{
			ThrowIfDisposed();

			_log.EntryFormat("ImportKey() <= {0}: {1}, {2}: {3}, {4}: {5}, {6}: {7}", nameof(cardInfo), cardInfo, nameof(onlySigning), onlySigning, nameof(keyName), keyName, nameof(isPin), isPin);

			if (cardInfo == null)
			{
				throw new ArgumentNullException(nameof(cardInfo));
			}
			if (key == null)
			{
				throw new ArgumentNullException(nameof(key));
			}
			if (string.IsNullOrEmpty(keyName))
			{
				throw new ArgumentNullException(nameof(keyName));
			}
			if (isPin && string.IsNullOrEmpty(pin))
			{
				throw new ArgumentNullException(nameof(pin));
			}

			PrivateKeyBlob blob = new PrivateKeyBlob(key, onlySigning ? KeyUsageFlags.KEY_USAGE_SIGNING : KeyUsageFlags.KEY_USAGE_ALL);

			var t = ImportKeyAndCertificate(cardInfo, keyName, isPin, pin, hwndParent, useContextMessage, blob);

			CardAuthStatus status = t.Item1;
			KeyInfo keyInfo = t.Item2;

			if ((status == CardAuthStatus.WrongEntry) || (status == CardAuthStatus.Blocked))
			{
				int attemptsRemaining = cardInfo.Pins.FirstOrDefault(x => x.Id == PIN_ID.ROLE_USER)?.TryLimit ?? -1;

				if ((attemptsRemaining == 0) && (status == CardAuthStatus.WrongEntry))
				{
					status = CardAuthStatus.Blocked;
				}

				_log.ErrorFormat("ImportKey() => {0}, {1}: {2}", status, nameof(attemptsRemaining), attemptsRemaining);
			}
			else
			{
				if (status == CardAuthStatus.OK)
				{
					LogKeyInfo(keyInfo);
				}
				_log.ExitFormat("ImportKey() => {0}", status);
			}

			ThrowIfCardAuthStatusNotOk(status);

			return keyInfo;
		}

		/// <summary>
		/// Proves the key works with a round-trip operation on the card, refreshes PIN state and
		/// turns cancellations into exceptions.
		/// </summary>
		public void TestKey(KeyInfo keyInfo, IntPtr hwndParent, string useContextMessage = null)
		{
			ThrowIfDisposed();

			_log.EntryFormat("TestKey() <= {0}: {1}", nameof(keyInfo), keyInfo);

			if (keyInfo == null)
			{
				throw new ArgumentNullException(nameof(keyInfo));
			}

			CardStatus status;

			using (SafeNCryptProviderHandle provider = NCrypt.NCryptOpenStorageProvider(CngProvider.MicrosoftSmartCardKeyStorageProvider.Provider, 0))
			{
				NCrypt.NCryptSetProperty(provider, KSP.NCRYPT_SMART_CARD_READER_PROPERTY, _readerName, 0);

				using (SafeNCryptKeyHandle key = NCrypt.NCryptOpenKey(provider, keyInfo.Name, keyInfo.LegacyKeySpec, 0))
				{
					if (hwndParent != IntPtr.Zero)
					{
						NCrypt.NCryptSetProperty(key, KSP.NCRYPT_HWND_PROPERTY, hwndParent, 0);
					}
					if (useContextMessage != null)
					{
						NCrypt.NCryptSetProperty(key, KSP.NCRYPT_USE_CONTEXT_PROPERTY, useContextMessage, 0);
					}

					status = TestKey(key, keyInfo.Algorithm, keyInfo.LegacyKeySpec);
				}
			}

			using (Minidriver md = _card.CreateMinidriverContext(false))
			{
				// PIN information update
				UpdateCardPinsState(keyInfo.Card, md);
			}

			_log.ExitFormat("TestKey() => {0}", status);

			ThrowIfCardStatusNotOk(status);
		}

		/// <summary>
		/// RSA keys with legacy spec 1 are tested by encrypt and decrypt. RSA keys with spec 2 or
		/// any other spec, and all non-RSA keys, are tested by sign and verify. The algorithm is
		/// compared with the literal "RSA".
		/// </summary>
		private CardStatus TestKey(SafeNCryptKeyHandle key, string algorithm, uint legacyKeySpec)
		{
			CardStatus status = CardStatus.OK;

			try
			{
				if (algorithm == "RSA")
				{
					if ((legacyKeySpec == 1) || (legacyKeySpec == 2))
					{
						if (legacyKeySpec == 2)
						{
							SignVerifyTestKey(key, algorithm);
						}
						else
						{
							EncryptDecryptTestKey(key);
						}
					}
					else
					{
						SignVerifyTestKey(key, algorithm);
					}
				}
				else
				{
					SignVerifyTestKey(key, algorithm);
				}
			}
			catch (NCryptException ex)
			{
				if ((ex.HResult == SCARD_E_CANCELLED) || (ex.HResult == SCARD_W_CANCELLED_BY_USER)) // The action was cancelled.
				{
					status = CardStatus.CancelByUser;
				}
				else if (ex.HResult == SCARD_E_TIMEOUT) // SCARD_E_TIMEOUT: The user specified timeout value has expired.
				{
					status = CardStatus.CancelByTimeout;
				}
				else
				{
					// Unspecified error
					throw;
				}
			}

			return status;
		}

		private void SignVerifyTestKey(SafeNCryptKeyHandle key, string algorithm)
		{
			IntPtr paddingInfo = IntPtr.Zero;
			uint flags = 0;

			try
			{
				if (algorithm == "RSA")
				{
					paddingInfo = AllocHGlobal_BCRYPT_PKCS1_PADDING_INFO(new PaddingInfoPkcs1(CngAlgorithm.Sha256));
					flags = NCryptFlagsIdentifiers.BCRYPT_PAD_PKCS1;
				}

				byte[] hashValue = Crypt.GetRandomNonZeroBytes(32);
				byte[] signature = NCrypt.NCryptSignHash(key, paddingInfo, hashValue, flags);

				NCrypt.NCryptVerifySignature(key, paddingInfo, hashValue, signature, flags);
			}
			finally
			{
				if (paddingInfo != IntPtr.Zero)
				{
					Marshal.FreeHGlobal(paddingInfo);
				}
			}
		}

		/// <summary>
		/// Encrypts 32 random bytes with PKCS#1 padding and decrypts them. A mismatch throws
		/// NCryptException NTE_BAD_SIGNATURE, which TestKey does not map to a status, so it
		/// propagates.
		/// </summary>
		private void EncryptDecryptTestKey(SafeNCryptKeyHandle key)
		{
			byte[] data = Crypt.GetRandomNonZeroBytes(32);
			byte[] cdata = NCrypt.NCryptEncrypt(key, IntPtr.Zero, data, NCryptFlagsIdentifiers.BCRYPT_PAD_PKCS1);
			byte[] ddata = NCrypt.NCryptDecrypt(key, IntPtr.Zero, cdata, NCryptFlagsIdentifiers.BCRYPT_PAD_PKCS1);
			if (!data.SequenceEqual(ddata))
			{
				throw new NCryptException(NTE_BAD_SIGNATURE);
			}
		}

		public KeyInfo GenerateKey(CardInfo cardInfo, CngAlgorithm algorithm, uint keyLength, uint legacyKeySpec, string keyName, IntPtr hwndParent, string useContextMessage = null)
		{
			return GenerateKey(cardInfo, algorithm, keyLength, legacyKeySpec, keyName, false, null, hwndParent, useContextMessage);
		}

		public KeyInfo GenerateKey(CardInfo cardInfo, CngAlgorithm algorithm, uint keyLength, uint legacyKeySpec, string keyName, string pin)
		{
			return GenerateKey(cardInfo, algorithm, keyLength, legacyKeySpec, keyName, true, pin, IntPtr.Zero, null);
		}

		/// <summary>
		/// Creates a key on the card, reads it into a new KeyInfo and refreshes card state; the
		/// status rules match ImportKeyAndCertificate and ImportPfx.
		/// </summary>
		private KeyInfo GenerateKey(CardInfo cardInfo, CngAlgorithm algorithm, uint keyLength, uint legacyKeySpec, string keyName, bool isPin, string pin, IntPtr hwndParent, string useContextMessage)
		{
			ThrowIfDisposed();

			_log.EntryFormat("GenerateKey() <= {0}: {1}, {2}: {3}, {4}: {5}, {6}: {7}, {8}: {9}, {10}: {11}", nameof(cardInfo), cardInfo, nameof(algorithm), algorithm, nameof(keyLength), keyLength, nameof(legacyKeySpec), legacyKeySpec, nameof(keyName), keyName, nameof(isPin), isPin);

			if (cardInfo == null)
			{
				throw new ArgumentNullException(nameof(cardInfo));
			}
			if (algorithm == null)
			{
				throw new ArgumentNullException(nameof(algorithm));
			}
			if (string.IsNullOrEmpty(keyName))
			{
				throw new ArgumentNullException(nameof(keyName));
			}
			if (isPin && string.IsNullOrEmpty(pin))
			{
				throw new ArgumentNullException(nameof(pin));
			}

			CardAuthStatus status;
			KeyInfo keyInfo = null;

			using (SafeNCryptProviderHandle provider = NCrypt.NCryptOpenStorageProvider(CngProvider.MicrosoftSmartCardKeyStorageProvider.Provider, 0))
			{
				NCrypt.NCryptSetProperty(provider, KSP.NCRYPT_SMART_CARD_READER_PROPERTY, _readerName, 0);

				using (SafeNCryptKeyHandle key = NCrypt.NCryptCreatePersistedKey(provider, algorithm.Algorithm, keyName, legacyKeySpec, 0))
				{
					// Only RSA gets an explicit length; CngAlgorithm equality compares algorithm
					// names. For other algorithms keyLength is not used here.
					if (algorithm == CngAlgorithm.Rsa)
					{
						NCrypt.NCryptSetProperty(key, KSP.NCRYPT_LENGTH_PROPERTY, keyLength, 0);
					}

					if (hwndParent != IntPtr.Zero)
					{
						NCrypt.NCryptSetProperty(key, KSP.NCRYPT_HWND_PROPERTY, hwndParent, 0);
					}
					if (useContextMessage != null)
					{
						NCrypt.NCryptSetProperty(key, KSP.NCRYPT_USE_CONTEXT_PROPERTY, useContextMessage, 0);
					}

					status = FinalizeKey(key, isPin, pin);
					if (status == CardAuthStatus.OK)
					{
						keyInfo = new KeyInfo(cardInfo);
						GetKeyInfo(keyInfo, key, keyName, legacyKeySpec);
						cardInfo.Keys.Add(keyInfo);
					}
				}
			}

			using (Minidriver md = _card.CreateMinidriverContext(false))
			{
				// PIN information update
				UpdateCardPinsState(cardInfo, md);
				if (status == CardAuthStatus.OK)
				{
					keyInfo.ContainerIndex = md.FindContainerIndex(keyName);
					UpdateCardFreeSpace(cardInfo, md);
					UpdateCardKeyContainers(cardInfo, md);
				}
			}

			if ((status == CardAuthStatus.WrongEntry) || (status == CardAuthStatus.Blocked))
			{
				int attemptsRemaining = cardInfo.Pins.FirstOrDefault(x => x.Id == PIN_ID.ROLE_USER)?.TryLimit ?? -1;

				if ((attemptsRemaining == 0) && (status == CardAuthStatus.WrongEntry))
				{
					status = CardAuthStatus.Blocked;
				}

				_log.ErrorFormat("GenerateKey() => {0}, {1}: {2}", status, nameof(attemptsRemaining), attemptsRemaining);
			}
			else
			{
				_log.ExitFormat("GenerateKey() => {0}", status);
			}

			ThrowIfCardAuthStatusNotOk(status);

			return keyInfo;
		}

		public CngKey GenerateKeyForArchiving(CardInfo cardInfo, CngAlgorithm algorithm, uint keyLength, bool onlySigning, string keyName, IntPtr hwndParent, out KeyInfo keyInfo, string useContextMessage = null)
		{
			return GenerateKeyForArchiving(cardInfo, algorithm, keyLength, onlySigning, keyName, false, null, hwndParent, out keyInfo, useContextMessage);
		}

		public CngKey GenerateKeyForArchiving(CardInfo cardInfo, CngAlgorithm algorithm, uint keyLength, bool onlySigning, string keyName, string pin, out KeyInfo keyInfo)
		{
			return GenerateKeyForArchiving(cardInfo, algorithm, keyLength, onlySigning, keyName, true, pin, IntPtr.Zero, out keyInfo, null);
		}

		/// <summary>
		/// Creates an ephemeral key off the card, imports its private key blob onto the card and
		/// returns the software key, which the caller owns and must dispose.
		/// </summary>
		private CngKey GenerateKeyForArchiving(CardInfo cardInfo, CngAlgorithm algorithm, uint keyLength, bool onlySigning, string keyName, bool isPin, string pin, IntPtr hwndParent, out KeyInfo keyInfo, string useContextMessage)
		{
			ThrowIfDisposed();

			_log.EntryFormat("GenerateKeyForArchiving() <= {0}: {1}, {2}: {3}, {4}: {5}, {6}: {7}, {8}: {9}, {10}: {11}", nameof(cardInfo), cardInfo, nameof(algorithm), algorithm, nameof(keyLength), keyLength, nameof(onlySigning), onlySigning, nameof(keyName), keyName, nameof(isPin), isPin);

			if (cardInfo == null)
			{
				throw new ArgumentNullException(nameof(cardInfo));
			}
			if (algorithm == null)
			{
				throw new ArgumentNullException(nameof(algorithm));
			}
			if (string.IsNullOrEmpty(keyName))
			{
				throw new ArgumentNullException(nameof(keyName));
			}
			if (isPin && string.IsNullOrEmpty(pin))
			{
				throw new ArgumentNullException(nameof(pin));
			}

			CngKey key = EphemeralCngKey.Create(algorithm, keyLength);
			try
			{
				PrivateKeyBlob keyBlob = new PrivateKeyBlob(key, onlySigning ? KeyUsageFlags.KEY_USAGE_SIGNING : KeyUsageFlags.KEY_USAGE_ALL);

				var t = ImportKeyAndCertificate(cardInfo, keyName, isPin, pin, hwndParent, useContextMessage, keyBlob);

				CardAuthStatus status = t.Item1;
				keyInfo = t.Item2;

				if ((status == CardAuthStatus.WrongEntry) || (status == CardAuthStatus.Blocked))
				{
					int attemptsRemaining = cardInfo.Pins.FirstOrDefault(x => x.Id == PIN_ID.ROLE_USER)?.TryLimit ?? -1;

					if ((attemptsRemaining == 0) && (status == CardAuthStatus.WrongEntry))
					{
						status = CardAuthStatus.Blocked;
					}

					_log.ErrorFormat("GenerateKeyForArchiving() => {0}, {1}: {2}", status, nameof(attemptsRemaining), attemptsRemaining);
				}
				else
				{
					_log.ExitFormat("GenerateKeyForArchiving() => {0}", status);
				}

				ThrowIfCardAuthStatusNotOk(status);
			}
			catch (Exception)
			{
				// Any failure, including the exception from ThrowIfCardAuthStatusNotOk, disposes
				// the ephemeral key before rethrowing.
				key.Dispose();

				throw;
			}
			return key;
		}

		/// <summary>
		/// Exports the key's public blob, choosing the blob type by algorithm name, and passes it
		/// with 0 to the card's CardGetKOVData, returning the card's bytes. Algorithms other than
		/// RSA, ECDSA_P* and ECDH_P* throw NTE_NOT_SUPPORTED.
		/// </summary>
		[Obsolete("Use method GetKeyOriginProofEx.")]
		public byte[] GetKeyOriginProof(KeyInfo keyInfo)
		{
			ThrowIfDisposed();

			_log.EntryFormat("GetKeyOriginProof() <= {0}: {1}", nameof(keyInfo), keyInfo);

			byte[] keyData;

			using (SafeNCryptProviderHandle provider = NCrypt.NCryptOpenStorageProvider(CngProvider.MicrosoftSmartCardKeyStorageProvider.Provider, 0))
			{
				NCrypt.NCryptSetProperty(provider, KSP.NCRYPT_SMART_CARD_READER_PROPERTY, _readerName, 0);

				using (SafeNCryptKeyHandle key = NCrypt.NCryptOpenKey(provider, keyInfo.Name, keyInfo.LegacyKeySpec, 0))
				{
					string blobType;

					if (keyInfo.Algorithm == CngAlgorithm.Rsa.Algorithm)
					{
						blobType = NCryptTypeIdentifiers.NCRYPT_RSAPUBLIC_BLOB;
					}
					else if (keyInfo.Algorithm.StartsWith("ECDSA_P") || keyInfo.Algorithm.StartsWith("ECDH_P"))
					{
						blobType = NCryptTypeIdentifiers.NCRYPT_ECCPUBLIC_BLOB;
					}
					else
					{
						throw new NCryptException(NCryptStatusCode.NTE_NOT_SUPPORTED);
					}

					keyData = NCrypt.NCryptExportKey(key, blobType, NCryptFlagsIdentifiers.NO_FLAGS);
				}
			}

			byte[] keyOriginProof = _card.CardGetKOVData(keyData, 0);

			_log.ExitFormat("GetKeyOriginProof() => {0} bytes", keyOriginProof.Length);

			return keyOriginProof;
		}

		/// <summary>
		/// Wraps the same bytes in AsnEncodedData under a fixed object identifier.
		/// </summary>
		public AsnEncodedData GetKeyOriginProofEx(KeyInfo keyInfo)
		{
			byte[] kov = GetKeyOriginProof(keyInfo);

			return new AsnEncodedData("1.2.203.7064.1.1.12.20180406", kov);
		}

		/// <summary>
		/// Reads the mode from the card and passes a null result through unchanged.
		/// </summary>
		public bool? GetForceKeyOriginProofMode()
		{
			ThrowIfDisposed();

			_log.Entry("GetForceKeyOriginProofMode() <=");

			bool? state;
			using (Minidriver md = _card.CreateMinidriverContext(false))
			{
				state = md.GetForceKeyOriginProofMode();
			}

			_log.ExitFormat("GetForceKeyOriginProofMode() => {0}", state.HasValue ? state.ToString() : "null");

			return state;
		}

		public void SetForceKeyOriginProofMode(bool enable)
		{
			ThrowIfDisposed();

			_log.EntryFormat("SetForceKeyOriginProofMode() <= {0}: {1}", nameof(enable), enable);

			using (Minidriver md = _card.CreateMinidriverContext(false))
			{
				md.SetForceKeyOriginProofMode(enable);
			}

			_log.Exit("SetForceKeyOriginProofMode() =>");
		}

		/// <summary>
		/// Signs a hash with a card key. RSA requires a padding object; every other algorithm
		/// requires null. PIN state is refreshed before a cancellation is thrown, and in that case
		/// no signature is returned.
		/// </summary>
		public byte[] SignHash(KeyInfo keyInfo, byte[] hashValue, object paddingInfo, IntPtr hwndParent, string useContextMessage = null)
		{
			ThrowIfDisposed();

			_log.EntryFormat("SignHash() <= {0}: {1}", nameof(keyInfo), keyInfo);

			if (keyInfo == null)
			{
				throw new ArgumentNullException(nameof(keyInfo));
			}
			if (hashValue == null)
			{
				throw new ArgumentNullException(nameof(hashValue));
			}

			if (keyInfo.Algorithm == CngAlgorithm.Rsa.Algorithm)
			{
				if (paddingInfo == null)
				{
					throw new ArgumentNullException(nameof(paddingInfo));
				}
			}
			else
			{
				if (paddingInfo != null)
				{
					throw new ArgumentException("Value must be NULL.", nameof(paddingInfo));
				}
			}

			byte[] signature;
			CardStatus status;

			using (SafeNCryptProviderHandle provider = NCrypt.NCryptOpenStorageProvider(CngProvider.MicrosoftSmartCardKeyStorageProvider.Provider, 0))
			{
				NCrypt.NCryptSetProperty(provider, KSP.NCRYPT_SMART_CARD_READER_PROPERTY, _readerName, 0);

				using (SafeNCryptKeyHandle key = NCrypt.NCryptOpenKey(provider, keyInfo.Name, keyInfo.LegacyKeySpec, 0))
				{
					if (hwndParent != IntPtr.Zero)
					{
						NCrypt.NCryptSetProperty(key, KSP.NCRYPT_HWND_PROPERTY, hwndParent, 0);
					}
					if (useContextMessage != null)
					{
						NCrypt.NCryptSetProperty(key, KSP.NCRYPT_USE_CONTEXT_PROPERTY, useContextMessage, 0);
					}

					status = SignHash(key, hashValue, paddingInfo, out signature);
				}
			}

			using (Minidriver md = _card.CreateMinidriverContext(false))
			{
				// PIN information update
				UpdateCardPinsState(keyInfo.Card, md);
			}

			_log.ExitFormat("SignHash() => {0}", status);

			ThrowIfCardStatusNotOk(status);

			return signature;
		}

		/// <summary>
		/// Marshals the padding into native memory and sets the matching flag: PaddingInfoPkcs1
		/// gives BCRYPT_PAD_PKCS1, PaddingInfoPss gives BCRYPT_PAD_PSS. Any other padding type
		/// throws ArgumentOutOfRangeException, which is not caught here. The memory is freed in
		/// finally on every path.
		/// </summary>
		private CardStatus SignHash(SafeNCryptKeyHandle key, byte[] hashValue, object paddingInfo, out byte[] signature)
		{
			CardStatus status = CardStatus.OK;
			signature = null;

			IntPtr pPaddingInfo = IntPtr.Zero;
			uint flags = 0;

			try
			{
				if (paddingInfo != null)
				{
					if (paddingInfo is PaddingInfoPkcs1 p1)
					{
						pPaddingInfo = AllocHGlobal_BCRYPT_PKCS1_PADDING_INFO(p1);
						flags = NCryptFlagsIdentifiers.BCRYPT_PAD_PKCS1;
					}
					else if (paddingInfo is PaddingInfoPss p2)
					{
						pPaddingInfo = AllocHGlobal_BCRYPT_PSS_PADDING_INFO(p2);
						flags = NCryptFlagsIdentifiers.BCRYPT_PAD_PSS;
					}
					else
					{
						throw new ArgumentOutOfRangeException(nameof(paddingInfo));
					}
				}

				signature = NCrypt.NCryptSignHash(key, pPaddingInfo, hashValue, flags);
			}
			catch (NCryptException ex)
			{
				if ((ex.HResult == SCARD_E_CANCELLED) || (ex.HResult == SCARD_W_CANCELLED_BY_USER)) // The action was cancelled.
				{
					status = CardStatus.CancelByUser;
				}
				else if (ex.HResult == SCARD_E_TIMEOUT) // SCARD_E_TIMEOUT: The user specified timeout value has expired.
				{
					status = CardStatus.CancelByTimeout;
				}
				else
				{
					// Unspecified error
					throw;
				}
			}
			finally
			{
				if (pPaddingInfo != IntPtr.Zero)
				{
					Marshal.FreeHGlobal(pPaddingInfo);
				}
			}

			return status;
		}

		/// <summary>
		/// Verifies on the card with the key opened without a window handle or context message; the
		/// argument rules match SignHash.
		/// </summary>
		public bool VerifySignature(KeyInfo keyInfo, byte[] signature, byte[] hashValue, object paddingInfo)
		{
			ThrowIfDisposed();

			_log.EntryFormat("VerifySignature() <= {0}: {1}", nameof(keyInfo), keyInfo);

			if (keyInfo == null)
			{
				throw new ArgumentNullException(nameof(keyInfo));
			}
			if (signature == null)
			{
				throw new ArgumentNullException(nameof(signature));
			}
			if (hashValue == null)
			{
				throw new ArgumentNullException(nameof(hashValue));
			}

			if (keyInfo.Algorithm == CngAlgorithm.Rsa.Algorithm)
			{
				if (paddingInfo == null)
				{
					throw new ArgumentNullException(nameof(paddingInfo));
				}
			}
			else
			{
				if (paddingInfo != null)
				{
					throw new ArgumentException("Value must be NULL.", nameof(paddingInfo));
				}
			}

			bool result;

			using (SafeNCryptProviderHandle provider = NCrypt.NCryptOpenStorageProvider(CngProvider.MicrosoftSmartCardKeyStorageProvider.Provider, 0))
			{
				NCrypt.NCryptSetProperty(provider, KSP.NCRYPT_SMART_CARD_READER_PROPERTY, _readerName, 0);

				using (SafeNCryptKeyHandle key = NCrypt.NCryptOpenKey(provider, keyInfo.Name, keyInfo.LegacyKeySpec, 0))
				{
					result = VerifySignature(key, signature, hashValue, paddingInfo);
				}
			}

			_log.ExitFormat("VerifySignature() => {0}", result);

			return result;

		}

		private bool VerifySignature(SafeNCryptKeyHandle key, byte[] signature, byte[] hashValue, object paddingInfo)
		{
			bool result;

			IntPtr pPaddingInfo = IntPtr.Zero;
			uint flags = 0;

			try
			{
				if (paddingInfo != null)
				{
					if (paddingInfo is PaddingInfoPkcs1 p1)
					{
						pPaddingInfo = AllocHGlobal_BCRYPT_PKCS1_PADDING_INFO(p1);
						flags = NCryptFlagsIdentifiers.BCRYPT_PAD_PKCS1;
					}
					else if (paddingInfo is PaddingInfoPss p2)
					{
						pPaddingInfo = AllocHGlobal_BCRYPT_PSS_PADDING_INFO(p2);
						flags = NCryptFlagsIdentifiers.BCRYPT_PAD_PSS;
					}
					else
					{
						throw new ArgumentOutOfRangeException(nameof(paddingInfo));
					}
				}

				// Any NCryptException from verification, such as a bad signature, yields false;
				// padding type errors still throw.
				try
				{
					NCrypt.NCryptVerifySignature(key, pPaddingInfo, hashValue, signature, flags);
					result = true;
				}
				catch (NCryptException)
				{
					result = false;
				}
			}
			finally
			{
				if (pPaddingInfo != IntPtr.Zero)
				{
					Marshal.FreeHGlobal(pPaddingInfo);
				}
			}

			return result;
		}

		/// <summary>
		/// Allocates a native BCRYPT_PKCS1_PADDING_INFO holding the hash algorithm name; the caller
		/// must release it with FreeHGlobal. fDeleteOld is false because the block is freshly
		/// allocated.
		/// </summary>
		private IntPtr AllocHGlobal_BCRYPT_PKCS1_PADDING_INFO(PaddingInfoPkcs1 paddingInfo)
		{
			Win32.KSP.BCRYPT_PKCS1_PADDING_INFO info = new Win32.KSP.BCRYPT_PKCS1_PADDING_INFO();
			info.AlgId = paddingInfo.HashAlgorithm.Algorithm;

			IntPtr pPaddingInfo = Marshal.AllocHGlobal(Marshal.SizeOf(info));
			Marshal.StructureToPtr(info, pPaddingInfo, false);
			return pPaddingInfo;
		}

		/// <summary>
		/// Same as the PKCS#1 allocator, with the PSS salt size added.
		/// </summary>
		private IntPtr AllocHGlobal_BCRYPT_PSS_PADDING_INFO(PaddingInfoPss paddingInfo)
		{
			Win32.KSP.BCRYPT_PSS_PADDING_INFO info = new Win32.KSP.BCRYPT_PSS_PADDING_INFO();
			info.AlgId = paddingInfo.HashAlgorithm.Algorithm;
			info.SaltSize = paddingInfo.SaltSize;

			IntPtr pPaddingInfo = Marshal.AllocHGlobal(Marshal.SizeOf(info));
			Marshal.StructureToPtr(info, pPaddingInfo, false);
			return pPaddingInfo;
		}

		/// <summary>
		/// Uses NCryptOpenKey2 because it returns the framework's SafeNCryptKeyHandle type that
		/// CngKey.Open accepts. The returned CngKey is the caller's to dispose.
		/// </summary>
		public CngKey GetCngKey(KeyInfo keyInfo)
		{
			ThrowIfDisposed();

			_log.EntryFormat("GetCngKey() <= {0}: {1}", nameof(keyInfo), keyInfo);

			if (keyInfo == null)
			{
				throw new ArgumentNullException(nameof(keyInfo));
			}

			CngKey key;

			using (SafeNCryptProviderHandle provider = NCrypt.NCryptOpenStorageProvider(CngProvider.MicrosoftSmartCardKeyStorageProvider.Provider, 0))
			{
				NCrypt.NCryptSetProperty(provider, KSP.NCRYPT_SMART_CARD_READER_PROPERTY, _readerName, 0);

				using (Microsoft.Win32.SafeHandles.SafeNCryptKeyHandle cryptKeyHandle = NCrypt.NCryptOpenKey2(provider, keyInfo.Name, keyInfo.LegacyKeySpec, 0))
				{
					key = CngKey.Open(cryptKeyHandle, CngKeyHandleOpenOptions.None);
				}
			}

			_log.Exit("GetCngKey() =>");

			return key;
		}

		#endregion

		#region Minidriver transaction

		/// <summary>
		/// Creates a transaction over the card and records its id; only the transaction created
		/// last passes ThrowIfInvalidMinidriverTransaction. Example: create A, then B; a later call
		/// with A fails with ArgumentException whenever A's Id differs from B's.
		/// </summary>
		public MinidriverTransaction CreateMinidriverTransaction(bool keepAlive = false)
		{
			ThrowIfDisposed();

			MinidriverTransaction transaction = new MinidriverTransaction(_card, keepAlive);

			_minidriverTransactionId = transaction.Id;

			return transaction;
		}

		private void ThrowIfInvalidMinidriverTransaction(MinidriverTransaction transaction)
		{
			if (transaction == null)
			{
				throw new ArgumentNullException(nameof(transaction));
			}

			if (transaction.Id != _minidriverTransactionId)
			{
				throw new ArgumentException($"Invalid transaction id {transaction.Id}, expected id {_minidriverTransactionId}.", nameof(transaction));
			}
		}

		/// <summary>
		/// Only a minidriver AdminKey has a challenge; it is read inside the caller's transaction.
		/// </summary>
		public byte[] GetChallenge(MinidriverTransaction transaction, PinInfo pinInfo)
		{
			ThrowIfDisposed();

			_log.EntryFormat("GetChallenge() <= {0}: {1}", nameof(pinInfo), pinInfo);

			ThrowIfInvalidMinidriverTransaction(transaction);

			if (pinInfo == null)
			{
				throw new ArgumentNullException(nameof(pinInfo));
			}
			if (pinInfo.IsSystemAppletPin || (pinInfo.Type != PinType.AdminKey))
			{
				throw new ArgumentOutOfRangeException(nameof(pinInfo), "Invalid PIN type, only AdminKey is allowed.");
			}

			byte[] challenge = transaction.MD.GetChallenge(pinInfo.Id);

			_log.Exit("GetChallenge() =>");

			return challenge;
		}

		/// <summary>
		/// Changes an AdminKey inside the caller's transaction and refreshes PIN state through that
		/// same context. Applet PINs pass validation and then throw NotSupportedException.
		/// </summary>
		public CardAuthStatus RemoteChangePin(MinidriverTransaction transaction, PinInfo pinInfo, byte[] oldPinData, byte[] newPinData, int retryCount, out int attemptsRemaining, IntPtr hwndParent)
		{
			ThrowIfDisposed();

			_log.EntryFormat("RemoteChangePin() <= {0}: {1}", nameof(pinInfo), pinInfo);

			ThrowIfInvalidMinidriverTransaction(transaction);

			if (pinInfo == null)
			{
				throw new ArgumentNullException(nameof(pinInfo));
			}
			if (pinInfo.Type != PinType.AdminKey)
			{
				throw new ArgumentOutOfRangeException(nameof(pinInfo), "Invalid PIN type, only AdminKey is allowed.");
			}

			if ((oldPinData == null) || (oldPinData.Length == 0))
			{
				throw new ArgumentNullException(nameof(oldPinData));
			}
			// The old value must be the 8-byte cryptogram; for example, a 6-byte or 16-byte array
			// is rejected.
			if (oldPinData.Length != 8)
			{
				throw new ArgumentOutOfRangeException(nameof(oldPinData), "Invalid PIN data, cryptogram is expected.");
			}

			// New data may be null only on a pinpad reader.
			bool useDirectPinPad = (pinInfo.Card.IsPinpadSupported == true) && (newPinData == null);
			if (!useDirectPinPad)
			{
				if ((newPinData == null) || (newPinData.Length == 0))
				{
					throw new ArgumentNullException(nameof(newPinData));
				}
			}

			if ((retryCount != 0) && ((pinInfo.SetMaxTryLimit == null) || (pinInfo.SetMaxTryLimit <= 0) || (retryCount < 0) || (retryCount > pinInfo.SetMaxTryLimit)))
			{
				throw new ArgumentOutOfRangeException(nameof(retryCount), "Value not allowed.");
			}

			if (!pinInfo.IsSystemAppletPin)
			{
				Minidriver md = transaction.MD;

				md.SetParentWindow(hwndParent);

				var status = md.ChangePin(pinInfo.Id, pinInfo.Type, oldPinData, newPinData, retryCount, out attemptsRemaining);

				// PIN information update
				UpdateCardPinsState(pinInfo.Card, md);

				if ((status == CardAuthStatus.OK) || (status == CardAuthStatus.CancelByUser) || (status == CardAuthStatus.CancelByTimeout))
				{
					_log.ExitFormat("RemoteChangePin() => {0}", status);
				}
				else
				{
					_log.ErrorFormat("RemoteChangePin() => {0}, {1}: {2}", status, nameof(attemptsRemaining), attemptsRemaining);
				}
				return status;
			}
			else
			{
				throw new NotSupportedException();
			}
		}

		/// <summary>
		/// Unblocks a PIN with an AdminKey cryptogram inside the caller's transaction. It applies
		/// the same pinpad, side-matching and retryCount rules as UnblockPin, and applet PINs throw
		/// NotSupportedException.
		/// </summary>
		public CardAuthStatus RemoteUnblockPin(MinidriverTransaction transaction, PinInfo unblockPinInfo, byte[] unblockPinData, PinInfo newPinInfo, byte[] newPinData, int retryCount, out int attemptsRemaining, IntPtr hwndParent)
		{
			ThrowIfDisposed();

			_log.EntryFormat("RemoteUnblockPin() <= {0}: {1}, {2}: {3}", nameof(unblockPinInfo), unblockPinInfo, nameof(newPinInfo), newPinInfo);
			ThrowIfInvalidMinidriverTransaction(transaction);

			if (unblockPinInfo == null)
			{
				throw new ArgumentNullException(nameof(unblockPinInfo));
			}
			if (newPinInfo == null)
			{
				throw new ArgumentNullException(nameof(newPinInfo));
			}

			if (unblockPinInfo.Type != PinType.AdminKey)
			{
				throw new ArgumentOutOfRangeException(nameof(unblockPinInfo), "Invalid unblock PIN type, only AdminKey is allowed.");
			}
			if ((unblockPinData == null) || (unblockPinData.Length == 0))
			{
				throw new ArgumentNullException(nameof(unblockPinData));
			}
			if (unblockPinData.Length != 8)
			{
				throw new ArgumentOutOfRangeException(nameof(unblockPinData), "Invalid unblock PIN data, cryptogram is expected.");
			}

			bool useDirectPinPad = (unblockPinInfo.Card.IsPinpadSupported == true) && (newPinData == null);
			if (!useDirectPinPad)
			{
				if ((newPinData == null) || (newPinData.Length == 0))
				{
					throw new ArgumentNullException(nameof(newPinData));
				}
			}

			if (unblockPinInfo.IsSystemAppletPin != newPinInfo.IsSystemAppletPin)
			{
				throw new ArgumentOutOfRangeException(nameof(newPinInfo), "Combination of PINs not allowed.");
			}

			if ((retryCount != 0) && ((newPinInfo.SetMaxTryLimit == null) || (newPinInfo.SetMaxTryLimit <= 0) || (retryCount < 0) || (retryCount > newPinInfo.SetMaxTryLimit)))
			{
				throw new ArgumentOutOfRangeException(nameof(retryCount), "Value not allowed.");
			}

			if (!unblockPinInfo.IsSystemAppletPin)
			{
				Minidriver md = transaction.MD;

				md.SetParentWindow(hwndParent);

				var status = md.UnblockPin(unblockPinInfo.Id, unblockPinInfo.Type, unblockPinData, newPinInfo.Id, newPinData, retryCount, out attemptsRemaining);

				// PIN information update
				UpdateCardPinsState(unblockPinInfo.Card, md);

				if ((status == CardAuthStatus.OK) || (status == CardAuthStatus.CancelByUser) || (status == CardAuthStatus.CancelByTimeout))
				{
					_log.ExitFormat("RemoteUnblockPin() => {0}", status);
				}
				else
				{
					_log.ErrorFormat("RemoteUnblockPin() => {0}, {1}: {2}", status, nameof(attemptsRemaining), attemptsRemaining);
				}
				return status;
			}
			else
			{
				throw new NotSupportedException();
			}
		}

		/// <summary>
		/// Passes the flag's integer value as retryCount, so it must pass the same range check
		/// against SetMaxTryLimit.
		/// </summary>
		public CardAuthStatus RemoteUnblockPin(MinidriverTransaction transaction, PinInfo unblockPinInfo, byte[] cryptogram, PinInfo newPinInfo, byte[] newPinData, UnblockFlag flags, out int attemptsRemaining, IntPtr window)
			=> RemoteUnblockPin(transaction, unblockPinInfo, cryptogram, newPinInfo, newPinData, (int)flags, out attemptsRemaining, window);

		/// <summary>
		/// Verifies a minidriver PIN inside the caller's transaction, with the pinpad used when the
		/// data is null and the reader supports it. PIN state is refreshed afterwards, and applet
		/// PINs throw NotSupportedException.
		/// </summary>
		public CardAuthStatus VerifyPin(MinidriverTransaction transaction, PinInfo pinInfo, byte[] pinData, out int attemptsRemaining, IntPtr hwndParent)
		{
			ThrowIfDisposed();

			_log.EntryFormat("VerifyPin() <= {0}: {1}", nameof(pinInfo), pinInfo);

			ThrowIfInvalidMinidriverTransaction(transaction);

			if (pinInfo == null)
			{
				throw new ArgumentNullException(nameof(pinInfo));
			}

			bool useDirectPinPad = (pinInfo.Card.IsPinpadSupported == true) && (pinData == null);
			if (!useDirectPinPad)
			{
				if ((pinData == null) || (pinData.Length == 0))
				{
					throw new ArgumentNullException(nameof(pinData));
				}
			}

			if (!pinInfo.IsSystemAppletPin)
			{
				Minidriver md = transaction.MD;

				md.SetParentWindow(hwndParent);

				var status = md.VerifyPin(pinInfo.Id, pinInfo.Type, pinData, out attemptsRemaining);

				// PIN information update
				UpdateCardPinsState(pinInfo.Card, md);

				if ((status == CardAuthStatus.OK) || (status == CardAuthStatus.CancelByUser) || (status == CardAuthStatus.CancelByTimeout))
				{
					_log.ExitFormat("VerifyPin() => {0}", status);
				}
				else
				{
					_log.ErrorFormat("VerifyPin() => {0}, {1}: {2}", status, nameof(attemptsRemaining), attemptsRemaining);
				}
				return status;
			}
			else
			{
				throw new NotSupportedException();
			}
		}

		/// <summary>
		/// Only the current transaction is accepted, and the model's default flag is recomputed
		/// from the card's container map rather than set directly.
		/// </summary>
		public void SetDefaultContainer(MinidriverTransaction transaction, KeyInfo keyInfo, bool state)
		{
			ThrowIfDisposed();

			_log.EntryFormat("SetDefaultContainer() <= {0}: {1}, {2}: {3}", nameof(keyInfo), keyInfo, nameof(state), state);

			ThrowIfInvalidMinidriverTransaction(transaction);

			if (keyInfo == null)
			{
				throw new ArgumentNullException(nameof(keyInfo));
			}

			// The default container is changed inside the caller's transaction, and the model is
			// then updated from the card's container map.
			transaction.MD.SetDefaultContainer(keyInfo.Name, state);

			// Default container
			UpdateDefaultContainerInfo(keyInfo.Card, transaction.MD.GetDefaultContainer(transaction.MD.GetContainers()));

			_log.Exit("SetDefaultContainer() =>");
		}

		/// <summary>
		/// Validates the data, adds the certificate to the card's root list inside the transaction,
		/// and only then adds it to the model. So a duplicate or a failed write leaves the model
		/// unchanged.
		/// </summary>
		public CaCertificateInfo ImportCaCertificate(MinidriverTransaction transaction, CardInfo cardInfo, byte[] data)
		{
			ThrowIfDisposed();

			_log.Entry("ImportCaCertificate() <=");

			ThrowIfInvalidMinidriverTransaction(transaction);

			if (cardInfo == null)
			{
				throw new ArgumentNullException(nameof(cardInfo));
			}
			if ((data == null) || (data.Length == 0))
			{
				throw new ArgumentNullException(nameof(data));
			}

			// PIN.ctr #521147
			CaCertificateInfo caCertificateInfo;
			using (var x509 = new X509Certificate2(ValidateCertificateFormat(data)))
			{
				ImportOrDeleteCaCertificate(transaction, cardInfo, x509, true);

				caCertificateInfo = GetCaCertificateInfo(cardInfo, x509);

				// Add
				cardInfo.CaCertificates.Add(caCertificateInfo);
			}

			LogCaCertificateInfo(caCertificateInfo);

			_log.Exit("ImportCaCertificate() =>");

			return caCertificateInfo;
		}

		/// <summary>
		/// Removes the certificate from the card's root list inside the transaction, then from the
		/// model.
		/// </summary>
		public void DeleteCaCertificate(MinidriverTransaction transaction, CaCertificateInfo caCertificateInfo)
		{
			ThrowIfDisposed();

			_log.EntryFormat("DeleteCaCertificate() <= {0}: {1}", nameof(caCertificateInfo), caCertificateInfo);

			ThrowIfInvalidMinidriverTransaction(transaction);

			if (caCertificateInfo == null)
			{
				throw new ArgumentNullException(nameof(caCertificateInfo));
			}

			using (var x509 = new X509Certificate2(caCertificateInfo.RawCertificate))
			{
				ImportOrDeleteCaCertificate(transaction, caCertificateInfo.Card, x509, false);

				// Remove
				caCertificateInfo.Card.CaCertificates.Remove(caCertificateInfo);
			}

			_log.Exit("DeleteCaCertificate() =>");
		}

		/// <summary>
		/// Read-modify-write of the card's whole root list in the caller's transaction: it reads
		/// the list, adds or removes one certificate, writes the list back and refreshes free
		/// space. A duplicate import throws CRYPT_E_EXISTS and removing an absent certificate
		/// throws CRYPT_E_NOT_FOUND; in both cases nothing is written.
		/// </summary>
		private void ImportOrDeleteCaCertificate(MinidriverTransaction transaction, CardInfo cardInfo, X509Certificate2 certificate, bool isImport)
		{
			Minidriver md = transaction.MD;

			var certificates = md.ReadMsroots();

			// Contains uses X509Certificate equality, which compares issuer and serial number
			// rather than the full encoding.
			bool isCertificateContained = certificates.Contains(certificate);

			if (isImport)
			{
				if (isCertificateContained)
				{
					throw new NCryptException(CRYPT_E_EXISTS); // CRYPT_E_EXISTS: The object or property already exists.
				}
				else
				{
					certificates.Add(certificate);
				}
			}
			else
			{
				if (!isCertificateContained)
				{
					throw new NCryptException(CRYPT_E_NOT_FOUND); // CRYPT_E_NOT_FOUND: Cannot find object or property.
				}
				else
				{
					certificates.Remove(certificate);
				}
			}

			md.UpdateMsroots(certificates);

			// PIN.ctr #521154
			UpdateCardFreeSpace(cardInfo, md);
		}

		#endregion
	}
}
