/*
 * Collects smart-card diagnostics from two sources: the cards registered under the Calais
 * SmartCards registry key, and the minidriver and PKCS#11 DLL paths that FileTypes predicts. For
 * each driver file it resolves a path, checks existence, reads the product version and runs an
 * Authenticode check, then formats the results as labelled lines. The Info methods return per-file
 * records, and the Text methods join those records into newline-separated strings. A failed
 * version or signature read is logged as a warning and reported as not found rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Windows;
using Castle.Core.Logging;
using Microsoft.Win32;
using Welmeno.CardManager.Infrastructure;
using Welmeno.Castle.Extensions.Aspects;

namespace Welmeno.CardManager.Services.Diagnostics
{
    [LoggingAspect]
    public class RegCardsInfoService : IRegCardsInfoService
    {
        /// <summary>
        /// All registry access goes through this service, with the hive passed by name.
        /// </summary>
        private readonly IRegistryService registryService;

        public ILogger Logger { get; set; }

        public RegCardsInfoService(IRegistryService registryService)
        {
            Guard.ThrowIfNull(registryService, nameof(registryService));

            this.registryService = registryService;

            // The NullLogger default keeps the Warn calls in GetFileVersion and
            // GetFileSignatureState working when no logger is injected.
            Logger = NullLogger.Instance;
        }

        public List<RegCardInfo> GetCardInfo(bool onlySupported)
        {
            return GetCardInfoListFromLocalMachine(onlySupported);
        }

        /// <summary>
        /// Returns an empty list when no card matches; otherwise the list holds exactly one
        /// RegCardText that carries one summary line per card.
        /// </summary>
        public List<RegCardText> GetCardText(bool onlySupported)
        {
            var list = new List<RegCardText>();

            var cardList = GetCardInfoListFromLocalMachine(onlySupported);
            if (cardList == null || !cardList.Any())
                return list;

            list.Add(new RegCardText
            {
                RegCardInfos = GetRegCardInfos(cardList)
            });

            return list;
        }

        private List<RegCardInfo> GetCardInfoListFromLocalMachine(bool onlySupported)
        {
            var result = new List<RegCardInfo>();

            // Each subkey name under SmartCards is taken as a card name. All values are read
            // before the filter runs, so with onlySupported set, a driver is still probed for
            // version and signature even if its card is dropped afterwards.
            var subkeyNames = registryService.GetSubkeyNames("LocalMachine", @"SOFTWARE\Microsoft\Cryptography\Calais\SmartCards");
            foreach (var subkeyName in subkeyNames)
            {
                var registryPath = @"SOFTWARE\Microsoft\Cryptography\Calais\SmartCards\" + subkeyName;

                // The driver file name is read from the value named 80000001 under the card's own
                // key.
                var info = new RegCardInfo
                {
                    Name = subkeyName,
                    Driver = new RegFileAttr
                    {
                        FileName = registryService.GetValue("LocalMachine", registryPath, "80000001")
                    }
                };
                // No bits are passed, so the friendly name has no x86 or x64 suffix;
                // md_eop_cze64.dll gives eOP CZE v1.0.
                info.Driver.FriendlyName = GetMiniDriverFriendlyName(info.Driver.FileName, null);
                // A bare name is joined to the system directory, so md_eop_cze.dll becomes <system
                // directory>\md_eop_cze.dll. Path.Combine returns an already rooted name as it is,
                // and an empty name stays empty, so the probes below report nothing for it.
                info.Driver.FilePath = string.IsNullOrEmpty(info.Driver.FileName) ? info.Driver.FileName : System.IO.Path.Combine(Environment.SystemDirectory, info.Driver.FileName);
                info.Driver.FileExist = GetFileExist(info.Driver.FilePath);
                info.Driver.FileVersion = GetFileVersion(info.Driver.FilePath);
                info.Driver.FileSignatureState = GetFileSignatureState(info.Driver.FilePath);
                info.Atr = registryService.GetValue("LocalMachine", registryPath, "ATR");
                info.AtrMask = registryService.GetValue("LocalMachine", registryPath, "ATRMask");
                info.CryptoProvider = registryService.GetValue("LocalMachine", registryPath, "Crypto Provider");
                info.ScKeyStorageProvider = registryService.GetValue("LocalMachine", registryPath, "Smart Card Key Storage Provider");

                // A card is kept only if its driver name starts with one of the known minidriver
                // prefixes.
                if (onlySupported && !GetMiniDriverIsSupported(info.Driver.FileName))
                    continue;

                result.Add(info);
            }

            return result;
        }

        /// <summary>
        /// Matches prefixes case-insensitively, so both md_eop_cze.dll and md_eop_cze64.dll are
        /// accepted; a null or empty name counts as unsupported.
        /// </summary>
        private bool GetMiniDriverIsSupported(string fileName)
        {
            if (string.IsNullOrEmpty(fileName))
                return false;

            if (fileName.StartsWith(FileTypes.GetMiniDriverEopFileName(EopFileTypeEnum.eop2v1), StringComparison.InvariantCultureIgnoreCase))
                return true;

            if (fileName.StartsWith(FileTypes.GetMiniDriverEopFileName(EopFileTypeEnum.eop), StringComparison.InvariantCultureIgnoreCase))
                return true;

            if (fileName.StartsWith(FileTypes.GetMiniDriverProIdFileName(ProIdFileTypeEnum.kbq), StringComparison.InvariantCultureIgnoreCase))
                return true;

            if (fileName.StartsWith(FileTypes.GetMiniDriverProIdFileName(ProIdFileTypeEnum.kb), StringComparison.InvariantCultureIgnoreCase))
                return true;

            if (fileName.StartsWith(FileTypes.GetMiniDriverProIdFileName(ProIdFileTypeEnum.proidqs), StringComparison.InvariantCultureIgnoreCase))
                return true;

            if (fileName.StartsWith(FileTypes.GetMiniDriverProIdFileName(ProIdFileTypeEnum.proidng), StringComparison.InvariantCultureIgnoreCase))
                return true;

            if (fileName.StartsWith(FileTypes.GetMiniDriverProIdFileName(ProIdFileTypeEnum.proidq), StringComparison.InvariantCultureIgnoreCase))
                return true;

            if (fileName.StartsWith(FileTypes.GetMiniDriverProIdFileName(ProIdFileTypeEnum.proid), StringComparison.InvariantCultureIgnoreCase))
                return true;

            return false;
        }

        /// <summary>
        /// Maps a minidriver file name to a display name using the same prefixes as
        /// GetMiniDriverIsSupported, and appends the bits when they are given. For example,
        /// kbqcm64.dll with x64 gives "KB QSCD x64"; unknown names come back unchanged.
        /// </summary>
        private string GetMiniDriverFriendlyName(string fileName, BitsEnum? bits)
        {
            if (string.IsNullOrEmpty(fileName))
                return fileName;

            if (fileName.StartsWith(FileTypes.GetMiniDriverEopFileName(EopFileTypeEnum.eop2v1), StringComparison.InvariantCultureIgnoreCase))
                return "eOP CZE v2.1" + (bits.HasValue ? $" {bits}" : "");

            if (fileName.StartsWith(FileTypes.GetMiniDriverEopFileName(EopFileTypeEnum.eop), StringComparison.InvariantCultureIgnoreCase))
                return "eOP CZE v1.0" + (bits.HasValue ? $" {bits}" : "");

            if (fileName.StartsWith(FileTypes.GetMiniDriverProIdFileName(ProIdFileTypeEnum.kbq), StringComparison.InvariantCultureIgnoreCase))
                return "KB QSCD" + (bits.HasValue ? $" {bits}" : "");

            if (fileName.StartsWith(FileTypes.GetMiniDriverProIdFileName(ProIdFileTypeEnum.kb), StringComparison.InvariantCultureIgnoreCase))
                return "KB" + (bits.HasValue ? $" {bits}" : "");

            if (fileName.StartsWith(FileTypes.GetMiniDriverProIdFileName(ProIdFileTypeEnum.proidqs), StringComparison.InvariantCultureIgnoreCase))
                return "ProID+QS" + (bits.HasValue ? $" {bits}" : "");

            if (fileName.StartsWith(FileTypes.GetMiniDriverProIdFileName(ProIdFileTypeEnum.proidng), StringComparison.InvariantCultureIgnoreCase))
                return "ProID+NG" + (bits.HasValue ? $" {bits}" : "");

            if (fileName.StartsWith(FileTypes.GetMiniDriverProIdFileName(ProIdFileTypeEnum.proidq), StringComparison.InvariantCultureIgnoreCase))
                return "ProID+Q" + (bits.HasValue ? $" {bits}" : "");

            if (fileName.StartsWith(FileTypes.GetMiniDriverProIdFileName(ProIdFileTypeEnum.proid), StringComparison.InvariantCultureIgnoreCase))
                return "ProID+" + (bits.HasValue ? $" {bits}" : "");

            return fileName;
        }

        /// <summary>
        /// Does the same mapping for PKCS#11 names, with an extra proxy case; mopkcs11.dll with x86
        /// gives "Proxy x86", and eopczep11.dll with x64 gives "eOP CZE v1.0 x64".
        /// </summary>
        private string GetPkcs11FriendlyName(string fileName, BitsEnum? bits)
        {
            if (string.IsNullOrEmpty(fileName))
                return fileName;

            if (fileName.StartsWith(FileTypes.GetPkcs11EopFileName(EopFileTypeEnum.eop2v1), StringComparison.InvariantCultureIgnoreCase))
                return "eOP CZE v2.1" + (bits.HasValue ? $" {bits}" : "");

            if (fileName.StartsWith(FileTypes.GetPkcs11EopFileName(EopFileTypeEnum.eop), StringComparison.InvariantCultureIgnoreCase))
                return "eOP CZE v1.0" + (bits.HasValue ? $" {bits}" : "");

            if (fileName.StartsWith(FileTypes.GetPkcs11ProxyFileName(ProxyFileTypeEnum.mo), StringComparison.InvariantCultureIgnoreCase))
                return "Proxy" + (bits.HasValue ? $" {bits}" : "");

            if (fileName.StartsWith(FileTypes.GetPkcs11ProIdFileName(ProIdFileTypeEnum.kbq), StringComparison.InvariantCultureIgnoreCase))
                return "KB QSCD" + (bits.HasValue ? $" {bits}" : "");

            if (fileName.StartsWith(FileTypes.GetPkcs11ProIdFileName(ProIdFileTypeEnum.kb), StringComparison.InvariantCultureIgnoreCase))
                return "KB" + (bits.HasValue ? $" {bits}" : "");

            if (fileName.StartsWith(FileTypes.GetPkcs11ProIdFileName(ProIdFileTypeEnum.proidqs), StringComparison.InvariantCultureIgnoreCase))
                return "ProID+QS" + (bits.HasValue ? $" {bits}" : "");

            if (fileName.StartsWith(FileTypes.GetPkcs11ProIdFileName(ProIdFileTypeEnum.proidng), StringComparison.InvariantCultureIgnoreCase))
                return "ProID+NG" + (bits.HasValue ? $" {bits}" : "");

            if (fileName.StartsWith(FileTypes.GetPkcs11ProIdFileName(ProIdFileTypeEnum.proidq), StringComparison.InvariantCultureIgnoreCase))
                return "ProID+Q" + (bits.HasValue ? $" {bits}" : "");

            if (fileName.StartsWith(FileTypes.GetPkcs11ProIdFileName(ProIdFileTypeEnum.proid), StringComparison.InvariantCultureIgnoreCase))
                return "ProID+" + (bits.HasValue ? $" {bits}" : "");

            return fileName;
        }

        private bool GetFileExist(string filePath)
        {
            if (string.IsNullOrEmpty(filePath))
                return false;
            return System.IO.File.Exists(filePath);
        }

        /// <summary>
        /// Returns the product version from the file's version resource. It returns null if the
        /// path is empty, the file is missing or the read throws; a throw is also logged as a
        /// warning.
        /// </summary>
        private string GetFileVersion(string filePath)
        {
            if (string.IsNullOrEmpty(filePath))
                return null;

            if (!System.IO.File.Exists(filePath))
                return null;

            try
            {
                return System.Diagnostics.FileVersionInfo.GetVersionInfo(filePath).ProductVersion;
            }
            catch (Exception e)
            {
                Logger.Warn("GetFileVersion() error! filePath=" + filePath, e);
                return null;
            }
        }

        /// <summary>
        /// Returns OK or Failed from AuthenticodeTools.IsTrusted. Null means no path, no file or an
        /// exception, and GetRegFileList later prints null as not found.
        /// </summary>
        private string GetFileSignatureState(string filePath)
        {
            if (string.IsNullOrEmpty(filePath))
                return null;

            if (!System.IO.File.Exists(filePath))
                return null;

            try
            {
                return AuthenticodeTools.IsTrusted(filePath) ? "OK" : "Failed";
            }
            catch (Exception e)
            {
                Logger.Warn("GetFileSignatureState() error! filePath=" + filePath, e);
                return null;
            }
        }

        private List<string> GetRegCardInfos(List<RegCardInfo> regCardList)
        {
            var list = new List<string>();

            if (regCardList == null)
                return list;

            foreach (var item in regCardList)
            {
                // Builds one line per card; a null driver name prints as "not found", while null
                // ATR, mask or provider values print as empty text.
                var text = $"{item.Name}; ATR: {item.Atr}; mask: {item.AtrMask}; provider: {item.CryptoProvider}; dll: {item.Driver.FileName ?? "not found"}";
                list.Add(text);
            }

            return list;
        }

        /// <summary>
        /// Probes every path from FileTypes.GetMiniDriverFiles, so there is one record per
        /// predicted path whether the file exists or not.
        /// </summary>
        public List<RegFileInfo> GetMiniDriverInfo()
        {
            var result = new List<RegFileInfo>();

            var files = FileTypes.GetMiniDriverFiles();
            foreach (var file in files)
            {
                var regFileAttr = new RegFileAttr();
                SetMiniDriverFileAttr(regFileAttr, file);

                result.Add(GetRegFileList(regFileAttr, "Minidriver "));
            }

            return result;
        }

        public RegFileText GetMiniDriverText()
        {
            // Starting from empty strings lets SetRegFileText append to each field without null
            // checks.
            var regFileText = new RegFileText
            {
                FilePaths = string.Empty,
                FileVersions = string.Empty,
                FileSignatureStates = string.Empty
            };

            var regFileInfos = GetMiniDriverInfo();
            if (regFileInfos == null || !regFileInfos.Any())
                return regFileText;

            foreach (var regFileInfo in regFileInfos)
            {
                SetRegFileText(regFileText, regFileInfo);
            }

            return regFileText;
        }

        public List<RegFileInfo> GetPkcs11Info()
        {
            var result = new List<RegFileInfo>();

            var files = FileTypes.Pkcs11Files();
            foreach (var file in files)
            {
                var regFileAttr = new RegFileAttr();
                SetPkcs11FileAttr(regFileAttr, file);

                result.Add(GetRegFileList(regFileAttr, "PKCS#11 "));
            }

            return result;
        }

        public RegFileText GetPkcs11Text()
        {
            var regFileText = new RegFileText
            {
                FilePaths = string.Empty,
                FileVersions = string.Empty,
                FileSignatureStates = string.Empty
            };

            var regFileInfos = GetPkcs11Info();
            if (regFileInfos == null || !regFileInfos.Any())
                return regFileText;

            foreach (var regFileInfo in regFileInfos)
            {
                SetRegFileText(regFileText, regFileInfo);
            }

            return regFileText;
        }

        /// <summary>
        /// Builds three labelled lines for one file; a missing 64-bit EOP driver gives "Minidriver
        /// eOP CZE v1.0 x64 file path: c:\Windows\System32\md_eop_cze64.dll - not found". A null
        /// info returns a record whose three fields are null.
        /// </summary>
        private RegFileInfo GetRegFileList(RegFileAttr info, string textPrefix)
        {
            var regCardInfo = new RegFileInfo();
            if (info == null)
                return regCardInfo;
            // When the file exists, a null path prints as empty; when it does not, " - not found"
            // follows the path.
            regCardInfo.FilePaths = textPrefix + info.FriendlyName + " file path: " + (info.FileExist ? (info.FilePath ?? "") : info.FilePath + " - not found");
            regCardInfo.FileVersions = textPrefix + info.FriendlyName + " file version: " + (string.IsNullOrEmpty(info.FileVersion) ? "not found" : info.FileVersion);
            regCardInfo.FileSignatureStates = textPrefix + info.FriendlyName + " file signature validation: " + (string.IsNullOrEmpty(info.FileSignatureState) ? "not found" : info.FileSignatureState);

            return regCardInfo;
        }

        private void SetRegFileText(RegFileText text, RegFileInfo info)
        {
            // Each non-empty line is added after a newline, so the text starts with a newline once
            // anything has been added; lines A then B give "\r\nA\r\nB" on Windows. string.Join
            // over this single string returns it unchanged.
            text.FilePaths = text.FilePaths + (!string.IsNullOrEmpty(info.FilePaths) ? Environment.NewLine : string.Empty) + string.Join(Environment.NewLine, info.FilePaths);
            text.FileVersions = text.FileVersions + (!string.IsNullOrEmpty(info.FileVersions) ? Environment.NewLine : string.Empty) + string.Join(Environment.NewLine, info.FileVersions);
            text.FileSignatureStates = text.FileSignatureStates + (!string.IsNullOrEmpty(info.FileSignatureStates) ? Environment.NewLine : string.Empty) + string.Join(Environment.NewLine, info.FileSignatureStates);
        }

        /// <summary>
        /// Fills the record for one predicted file. The file name is the last path segment so that
        /// the friendly-name prefixes can match it, and the bits come from the FileTypes entry.
        /// </summary>
        private void SetMiniDriverFileAttr(RegFileAttr regFileAttr, FileInfo fileInfo)
        {
            regFileAttr.FilePath = fileInfo.Name;
            regFileAttr.FileName = System.IO.Path.GetFileName(regFileAttr.FilePath);
            regFileAttr.FriendlyName = GetMiniDriverFriendlyName(regFileAttr.FileName, fileInfo.Bits);
            regFileAttr.FileExist = GetFileExist(regFileAttr.FilePath);
            regFileAttr.FileVersion = GetFileVersion(regFileAttr.FilePath);
            regFileAttr.FileSignatureState = GetFileSignatureState(regFileAttr.FilePath);
        }

        /// <summary>
        /// Follows the same steps as SetMiniDriverFileAttr but uses the PKCS#11 friendly names.
        /// </summary>
        private void SetPkcs11FileAttr(RegFileAttr regFileAttr, FileInfo fileInfo)
        {
            regFileAttr.FilePath = fileInfo.Name;
            regFileAttr.FileName = System.IO.Path.GetFileName(regFileAttr.FilePath);
            regFileAttr.FriendlyName = GetPkcs11FriendlyName(regFileAttr.FileName, fileInfo.Bits);
            regFileAttr.FileExist = GetFileExist(regFileAttr.FilePath);
            regFileAttr.FileVersion = GetFileVersion(regFileAttr.FilePath);
            regFileAttr.FileSignatureState = GetFileSignatureState(regFileAttr.FilePath);
        }
    }
}
