/*
 * Runs a one-click synchronization of smart cards with a CCM web service. The sync handler finds
 * readers holding a present and supported card, reads each card's serial number and keys, turns
 * the keys into Container records and sends them in one CardSynchronized call per card. Each card
 * succeeds or fails on its own: failures are logged and skipped, and the final message compares
 * the number of synchronized cards with the number of readers found. A new SOAP client is built
 * for every card from App.AppSettings.
 */
using Welmeno.CardManager.Card;
using Welmeno.CardManager.Card.Info;
using NLog;
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using CcmSoapServiceReference;
using System.Net;
using System.Xml;
using SyncCCM.Services;
using SyncCCM.Properties;
using CardInfo = Welmeno.CardManager.Card.Info.CardInfo;
using KeyInfo = Welmeno.CardManager.Card.Info.KeyInfo;

namespace SyncCCM
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow
    {
        private static readonly ILogger _logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// CancellationToken.None means reader and card queries cannot be canceled from this
        /// window.
        /// </summary>
        private readonly CancellationToken _cancellationToken = CancellationToken.None;

        public MainWindow()
        {
            InitializeComponent();
        }
 
        private void Window_Initialized(object sender, EventArgs ev)
        {
        }


        private void SyncButton_Click(object sender, RoutedEventArgs ev)
        {
            _logger.Info("Sync started...");
            // The previous override is kept so the finally block restores it even when reading the
            // readers throws.
            var cursor = Mouse.OverrideCursor;
            Mouse.OverrideCursor = Cursors.Wait;
            try
            {
                // Each returned reader holds one card, so readers.Count is the total reported to
                // the user.
                var readers = GetReadersWithSupportedCard();
                var syncCards = ProcessCards(readers);
                
                _logger.Info($"Sync complete - number of cards: {syncCards} / {readers.Count}");
                ShowStatistics(syncCards, readers.Count);
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Sync failed.");
                ShowError(ex.Message);
            }
            finally
            {
                Mouse.OverrideCursor = cursor;
            }
        }

        private void CloseButton_Click(object sender, RoutedEventArgs ev)
        {
            Close();
        }


        /// <summary>
        /// Queries every reader name and keeps only those with a card present and supported; with
        /// no readers or no usable cards the list is empty and the sync reports zero of zero.
        /// </summary>
        List<ReaderInfo> GetReadersWithSupportedCard()
        {
            var readers = new List<ReaderInfo>();
            var reader = new ReaderService();
            var names = reader.GetReaderNames(_cancellationToken);
            foreach (var name in names)
            {
                var readerInfo = reader.GetReaderInfo(name, _cancellationToken);
                if (readerInfo.IsCardPresent && readerInfo.IsCardSupported)
                {
                    readers.Add(readerInfo);
                }
            }
            return readers;
        }

        /// <summary>
        /// Each card gets its own try block, so one failing read or web-service call does not stop
        /// the rest; the count includes only cards whose call returned 0.
        /// </summary>
        private int ProcessCards(List<ReaderInfo> readers)
        {
            int syncCards = 0;
            foreach (var readerInfo in readers)
            {
                // Declared outside the try so the catch can log it; it stays null when ReadCard
                // itself fails.
                string card = null;
                try
                {
                    var cardInfo = ReadCard(readerInfo);
                    card = cardInfo.SerialNumber;
                    SynchronizeCard(cardInfo);

                    syncCards++;
                }
                catch (Exception ex)
                {
                    _logger.Error(ex, $"Process card failed (card: {card}, reader: {readerInfo.Name}).");
                    continue;
                }
            }

            return syncCards;
        }

        private void ShowStatistics(int syncCards, int totalCards)
        {
            ShowStatistics(syncCards, totalCards, Resources);
        }

        /// <summary>
        /// Chooses the message from the two counts: 0 of 0 gives the ErrorMessage2 info box, 0 of 2
        /// the ErrorMessage1 error, 1 of 3 the ErrorMessage3 error with 1 and 3 as format
        /// arguments, and 3 of 3 the OkMessage1 info followed by 3.
        /// </summary>
        private void ShowStatistics(int syncCards, int totalCards, ResourceDictionary resources)
        {
            if (syncCards < 1)
            {
                if (syncCards < totalCards)
                {
                    ShowError(Properties.Resources.ErrorMessage1);
                }
                else
                {
                    ShowInfo(Properties.Resources.ErrorMessage2);
                }
            }
            else
            {
                if (syncCards < totalCards)
                {
                    ShowError(string.Format(Properties.Resources.ErrorMessage3, syncCards, totalCards));
                }
                else
                {
                    ShowInfo($"{Properties.Resources.OkMessage1} {syncCards}");
                }
            }
        }

        private void ShowError(string message)
        {
            MessageBox.Show(message, Title, MessageBoxButton.OK, MessageBoxImage.Error);
        }

        private void ShowInfo(string message)
        {
            MessageBox.Show(this, message, Title, MessageBoxButton.OK, MessageBoxImage.Information);
        }

        private Welmeno.CardManager.Card.Info.CardInfo ReadCard(ReaderInfo reader)
        {
            return new CardService(reader).GetCardInfo(_cancellationToken);
        }

        /// <summary>
        /// Builds one Container per key with its index and name, and attaches the raw certificate
        /// only when the key's certificate exists and is marked as imported on the card.
        /// </summary>
        private void SynchronizeCard(Welmeno.CardManager.Card.Info.CardInfo card)
        {
            var containers = new List<Container>();
            foreach (KeyInfo key in card.Keys)
            {
                var container = new Container
                {
                    ContainerNumber = key.ContainerIndex,
                    ContainerName = key.Name
                };

                if (key.Certificate != null && key.Certificate.IsImportedOnCard)
                {
                    container.CMSCertificate = key.Certificate.RawCertificate;
                }

                containers.Add(container);
            }

            // The card serial number is sent as CLN, together with all containers, including those
            // without a certificate.
            var ccmCard = new CCM_Card()
            {
                CLN = card.SerialNumber,
                Containers = containers.ToArray()
            };

            _logger.Info($"Card synchronization: {GetSyncCardInfo(ccmCard)}");

            // The client is disposed after each card, so every card uses a freshly built client
            // and binding.
            using (var client = GetCcmSoapClient())
            {
                var result = client.CardSynchronized(ccmCard, out string error);
                // A result of 0 means success; any other value is thrown as
                // CcmSoapClientException, so ProcessCards logs the card and leaves it out of the
                // count.
                if (result == 0)
                {
                    _logger.Info($"WS CardSynchronized method was successful ({result} - {error}).");
                }
                else
                {
                    _logger.Error($"WS CardSynchronized method failed ({result} - {error}).");
                    throw new CcmSoapClientException(result, error);
                }
            }
        }

        /// <summary>
        /// Produces the serial number followed by one line per container, e.g. containers 0 'Auth'
        /// with a certificate and 1 'Sign' without one give the serial, then '  0: Auth [cert]' and
        /// '  1: Sign'.
        /// </summary>
        private string GetSyncCardInfo(CCM_Card card)
        {
            var text = new StringBuilder(card.CLN);
            foreach (var container in card.Containers)
            {
                text.AppendLine();
                text.Append($"  {container.ContainerNumber}: {container.ContainerName}");
                if (container.CMSCertificate != null)
                {
                    text.Append(" [cert]");
                }
            }
            return text.ToString();
        }

        private CCMSoapClient GetCcmSoapClient()
        {
            var url = App.AppSettings.WsCcmUrl;
            // AuthType 1 selects Windows authentication; explicit credentials are built only when
            // both User and Password are non-empty, otherwise null is passed on.
            var auth = App.AppSettings.AuthType == 1;
            NetworkCredential credentials = null;
            if (!string.IsNullOrEmpty(App.AppSettings.User) && !string.IsNullOrEmpty(App.AppSettings.Password))
            {
                credentials = new NetworkCredential(App.AppSettings.User, App.AppSettings.Password);
            }

            return GetCcmSoapClient(url, auth, credentials);
        }

        private CCMSoapClient GetCcmSoapClient(string url, bool winAuth, NetworkCredential credentials = null)
        {
            var security = url.StartsWith("https:", StringComparison.OrdinalIgnoreCase) ? BasicHttpSecurityMode.Transport
                         : winAuth ? BasicHttpSecurityMode.TransportCredentialOnly : BasicHttpSecurityMode.None;

            // Size limits and reader quotas are raised to their maximums so large SOAP messages
            // are not rejected; receiving is allowed three minutes, the other phases one minute.
            var binding = new BasicHttpBinding(security)
            {
                MaxBufferSize = int.MaxValue,
                ReaderQuotas = XmlDictionaryReaderQuotas.Max,
                MaxReceivedMessageSize = int.MaxValue,
                AllowCookies = true,
                OpenTimeout = TimeSpan.FromMinutes(1),
                CloseTimeout = TimeSpan.FromMinutes(1),
                SendTimeout = TimeSpan.FromMinutes(1),
                ReceiveTimeout = TimeSpan.FromMinutes(3),
                Security = { Transport = { ClientCredentialType = winAuth ? HttpClientCredentialType.Windows : HttpClientCredentialType.None } }
            };

            var address = new EndpointAddress(url);

            var client = new CCMSoapClient(binding, address);

            if (winAuth)
            {
                // Without explicit credentials the process's default network credentials are used;
                // when winAuth is false no client credential is set.
                client.ClientCredentials.Windows.ClientCredential = credentials ?? CredentialCache.DefaultNetworkCredentials;
            }

            return client;
        }
    }
}
