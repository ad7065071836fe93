/*
 * Supplies the fixed key strings that other code passes when it asks for a localized text. The
 * static class has no methods, no instances and no state that can change. Nearly every value comes
 * from nameof, so each key's text is exactly the identifier that declares it; two members assign
 * literal text instead. The members are const, so the compiler copies each value into every
 * assembly that uses it, and those assemblies must be rebuilt before they see a changed value.
 * Identifiers begin with an owner prefix followed by underscore-separated parts, which keeps
 * related keys next to each other.
 */
namespace Welmeno.CardManager.Resources;

/// <summary>
/// Ключи, по которым господа могут получить текст из <see cref="Core.Localization.StringResource" />
/// </summary>
public static class StringResourceKeys {
    /// <summary>
    /// nameof is resolved at compile time to the simple identifier, so this constant holds the text
    /// "AboutApplicationViewModel_ViewTitle". Renaming the constant also renames the key. A text
    /// entry stored under the old name would then no longer match, so the resource entry has to be
    /// renamed together with the constant.
    /// </summary>
    public const string AboutApplicationViewModel_ViewTitle = nameof(AboutApplicationViewModel_ViewTitle);
    /// <summary>
    /// The AboutApplicationView_ keys have a different prefix from the AboutApplicationViewModel_
    /// key above, and the whole prefix is part of the key text. Moving a key from one group to the
    /// other therefore means renaming both the constant and its text entry.
    /// </summary>
    public const string AboutApplicationView_Copyright = nameof(AboutApplicationView_Copyright);
    public const string AboutApplicationView_EulaAndLicences = nameof(AboutApplicationView_EulaAndLicences);
    public const string AboutApplicationView_Features = nameof(AboutApplicationView_Features);

    /// <summary>
    /// Splitting the declaration over two lines does not change the value. The key is still the
    /// full identifier, AboutApplicationView_ShowApplicationLicenseFile_LicenseFileWasNotFound,
    /// with every underscore kept.
    /// </summary>
    public const string AboutApplicationView_ShowApplicationLicenseFile_LicenseFileWasNotFound =
        nameof(AboutApplicationView_ShowApplicationLicenseFile_LicenseFileWasNotFound);

    /// <summary>
    /// Single-word keys such as Answer have no owner prefix and share one flat name space with the
    /// prefixed keys. C# rejects a second member with the same name, so every nameof-based key in
    /// this class is distinct from all the others.
    /// </summary>
    public const string Answer = nameof(Answer);
    /// <summary>
    /// AnswerCalculatorMessage and AnswerCalculatorMessage2 are independent constants. The trailing
    /// digit is only part of the identifier, so the second key is the text
    /// "AnswerCalculatorMessage2" and is tied to the first by spelling alone.
    /// </summary>
    public const string AnswerCalculatorMessage = nameof(AnswerCalculatorMessage);
    public const string AnswerCalculatorMessage2 = nameof(AnswerCalculatorMessage2);
    public const string AnswerCalculatorView_Title = nameof(AnswerCalculatorView_Title);
    /// <summary>
    /// Application_Title and CaCertificateDetailView_Title end in Title, while several view-model
    /// groups end in ViewTitle. The suffix is part of the key text, so a caller has to use the
    /// exact constant and cannot build a key from a common pattern.
    /// </summary>
    public const string Application_Title = nameof(Application_Title);
    public const string CaCertificateDetailView_Title = nameof(CaCertificateDetailView_Title);
    public const string Calculate = nameof(Calculate);
    /// <summary>
    /// Each CardDetailViewModel_ContainerInfo_ key adds its own ending to this prefix. The KeySpec
    /// and KeySpecLong pairs below each end in CommonUsage or Qualified, which gives a short key
    /// and a long key for both variants.
    /// </summary>
    public const string CardDetailViewModel_ContainerInfo_KeyFreeSpace = nameof(CardDetailViewModel_ContainerInfo_KeyFreeSpace);

    /// <summary>
    /// KeySpecLong_ keys differ from the KeySpec_ keys two lines further down only by the word
    /// Long. Using one in place of the other still compiles and gives another existing key, so the
    /// compiler does not catch a mix-up.
    /// </summary>
    public const string CardDetailViewModel_ContainerInfo_KeySpecLong_CommonUsage =
        nameof(CardDetailViewModel_ContainerInfo_KeySpecLong_CommonUsage);

    public const string CardDetailViewModel_ContainerInfo_KeySpecLong_Qualified =
        nameof(CardDetailViewModel_ContainerInfo_KeySpecLong_Qualified);
    public const string CardDetailViewModel_ContainerInfo_KeySpec_CommonUsage = nameof(CardDetailViewModel_ContainerInfo_KeySpec_CommonUsage);
    public const string CardDetailViewModel_ContainerInfo_KeySpec_Qualified = nameof(CardDetailViewModel_ContainerInfo_KeySpec_Qualified);
    /// <summary>
    /// The Tooltip and ViewTitle keys share the CardDetailViewModel_ prefix with the container keys
    /// but have no ContainerInfo_ part. Their texts are "CardDetailViewModel_ContainerInfo_Tooltip"
    /// and "CardDetailViewModel_ViewTitle".
    /// </summary>
    public const string CardDetailViewModel_ContainerInfo_Tooltip = nameof(CardDetailViewModel_ContainerInfo_Tooltip);
    public const string CardDetailViewModel_ViewTitle = nameof(CardDetailViewModel_ViewTitle);
    /// <summary>
    /// CardDetailView_CardInfo_ holds two field keys, CardName and SerialNumber. They sit under the
    /// view prefix, not the view-model prefix used in the lines above.
    /// </summary>
    public const string CardDetailView_CardInfo_CardName = nameof(CardDetailView_CardInfo_CardName);
    public const string CardDetailView_CardInfo_SerialNumber = nameof(CardDetailView_CardInfo_SerialNumber);
    /// <summary>
    /// From here to the end of the CardDetailView_Command_ run, the keys come in pairs: a command
    /// key followed by the same name with _Tooltip appended. Adding a command in this style means
    /// declaring both constants, for example ChangePin and ChangePin_Tooltip, whose texts are
    /// "CardDetailView_Command_ChangePin" and "CardDetailView_Command_ChangePin_Tooltip".
    /// </summary>
    public const string CardDetailView_Command_ChangeAdminKey = nameof(CardDetailView_Command_ChangeAdminKey);
    public const string CardDetailView_Command_ChangeAdminKey_Tooltip = nameof(CardDetailView_Command_ChangeAdminKey_Tooltip);
    public const string CardDetailView_Command_ChangeDok = nameof(CardDetailView_Command_ChangeDok);
    public const string CardDetailView_Command_ChangeDok_Tooltip = nameof(CardDetailView_Command_ChangeDok_Tooltip);
    public const string CardDetailView_Command_ChangeIok = nameof(CardDetailView_Command_ChangeIok);
    public const string CardDetailView_Command_ChangeIok_Tooltip = nameof(CardDetailView_Command_ChangeIok_Tooltip);
    public const string CardDetailView_Command_ChangePin = nameof(CardDetailView_Command_ChangePin);
    public const string CardDetailView_Command_ChangePin_Tooltip = nameof(CardDetailView_Command_ChangePin_Tooltip);
    public const string CardDetailView_Command_ChangePuk = nameof(CardDetailView_Command_ChangePuk);
    public const string CardDetailView_Command_ChangePuk_Tooltip = nameof(CardDetailView_Command_ChangePuk_Tooltip);
    /// <summary>
    /// ChangeQPin and ChangePin are separate keys even though one name contains the other. A
    /// comparison of key text treats them as unrelated strings.
    /// </summary>
    public const string CardDetailView_Command_ChangeQPin = nameof(CardDetailView_Command_ChangeQPin);
    public const string CardDetailView_Command_ChangeQPin_Tooltip = nameof(CardDetailView_Command_ChangeQPin_Tooltip);
    public const string CardDetailView_Command_ImportRootCert = nameof(CardDetailView_Command_ImportRootCert);
    public const string CardDetailView_Command_ImportRootCert_Tooltip = nameof(CardDetailView_Command_ImportRootCert_Tooltip);
    /// <summary>
    /// The Initialize pairs cover Pin, Puk and QPin. Each command key again sits directly above its
    /// _Tooltip key, so the pairs stay adjacent.
    /// </summary>
    public const string CardDetailView_Command_InitializePin = nameof(CardDetailView_Command_InitializePin);
    public const string CardDetailView_Command_InitializePin_Tooltip = nameof(CardDetailView_Command_InitializePin_Tooltip);
    public const string CardDetailView_Command_InitializePuk = nameof(CardDetailView_Command_InitializePuk);
    public const string CardDetailView_Command_InitializePuk_Tooltip = nameof(CardDetailView_Command_InitializePuk_Tooltip);
    public const string CardDetailView_Command_InitializeQPin = nameof(CardDetailView_Command_InitializeQPin);
    public const string CardDetailView_Command_InitializeQPin_Tooltip = nameof(CardDetailView_Command_InitializeQPin_Tooltip);
    public const string CardDetailView_Command_KeyImport = nameof(CardDetailView_Command_KeyImport);
    public const string CardDetailView_Command_KeyImport_Tooltip = nameof(CardDetailView_Command_KeyImport_Tooltip);
    /// <summary>
    /// The RemoteUnblock pairs cover Pin and Puk, while the local Unblock pairs below cover Iok,
    /// Pin, Puk and QPin. Remote and local keys differ by prefix word, so each needs its own text.
    /// </summary>
    public const string CardDetailView_Command_RemoteUnblockPin = nameof(CardDetailView_Command_RemoteUnblockPin);
    public const string CardDetailView_Command_RemoteUnblockPin_Tooltip = nameof(CardDetailView_Command_RemoteUnblockPin_Tooltip);
    public const string CardDetailView_Command_RemoteUnblockPuk = nameof(CardDetailView_Command_RemoteUnblockPuk);
    public const string CardDetailView_Command_RemoteUnblockPuk_Tooltip = nameof(CardDetailView_Command_RemoteUnblockPuk_Tooltip);
    public const string CardDetailView_Command_UnblockIok = nameof(CardDetailView_Command_UnblockIok);
    public const string CardDetailView_Command_UnblockIok_Tooltip = nameof(CardDetailView_Command_UnblockIok_Tooltip);
    public const string CardDetailView_Command_UnblockPin = nameof(CardDetailView_Command_UnblockPin);
    public const string CardDetailView_Command_UnblockPin_Tooltip = nameof(CardDetailView_Command_UnblockPin_Tooltip);
    public const string CardDetailView_Command_UnblockPuk = nameof(CardDetailView_Command_UnblockPuk);
    public const string CardDetailView_Command_UnblockPuk_Tooltip = nameof(CardDetailView_Command_UnblockPuk_Tooltip);
    public const string CardDetailView_Command_UnblockQPin = nameof(CardDetailView_Command_UnblockQPin);
    public const string CardDetailView_Command_UnblockQPin_Tooltip = nameof(CardDetailView_Command_UnblockQPin_Tooltip);
    /// <summary>
    /// The PinInfoGrid_ColumnHeader_ keys cover PinAttempts, PinLength, PinName and PinState. They
    /// are separate from the PinDetailViewModel_PinInfo_ keys further down, which have related
    /// endings but a different prefix and therefore different key text.
    /// </summary>
    public const string CardDetailView_PinInfoGrid_ColumnHeader_PinAttempts = nameof(CardDetailView_PinInfoGrid_ColumnHeader_PinAttempts);
    public const string CardDetailView_PinInfoGrid_ColumnHeader_PinLength = nameof(CardDetailView_PinInfoGrid_ColumnHeader_PinLength);
    public const string CardDetailView_PinInfoGrid_ColumnHeader_PinName = nameof(CardDetailView_PinInfoGrid_ColumnHeader_PinName);
    public const string CardDetailView_PinInfoGrid_ColumnHeader_PinState = nameof(CardDetailView_PinInfoGrid_ColumnHeader_PinState);
    /// <summary>
    /// The SectionTitle_ keys, AccessCodeInfo and CardFill, share the CardDetailView_ prefix with
    /// the command keys above. The section part keeps them apart from those keys in the text as
    /// well.
    /// </summary>
    public const string CardDetailView_SectionTitle_AccessCodeInfo = nameof(CardDetailView_SectionTitle_AccessCodeInfo);
    public const string CardDetailView_SectionTitle_CardFill = nameof(CardDetailView_SectionTitle_CardFill);
    /// <summary>
    /// The CertificateDetailViewModel_ keys fall under three sub-prefixes:
    /// CertificateChainValidation_ (Expired, InvalidPath, InvalidRevocationStatus,
    /// NearByExpiration), CertificateRegistrationValidation_ and CertificateValidation_. The
    /// sub-prefix is part of each key, so two keys with the same ending under different
    /// sub-prefixes are unrelated.
    /// </summary>
    public const string CertificateDetailViewModel_CertificateChainValidation_Expired = nameof(CertificateDetailViewModel_CertificateChainValidation_Expired);

    public const string CertificateDetailViewModel_CertificateChainValidation_InvalidPath =
        nameof(CertificateDetailViewModel_CertificateChainValidation_InvalidPath);

    public const string CertificateDetailViewModel_CertificateChainValidation_InvalidRevocationStatus =
        nameof(CertificateDetailViewModel_CertificateChainValidation_InvalidRevocationStatus);

    public const string CertificateDetailViewModel_CertificateChainValidation_NearByExpiration =
        nameof(CertificateDetailViewModel_CertificateChainValidation_NearByExpiration);

    /// <summary>
    /// NotOnCard, NotRegisteredInSystem and RegisteredInSystem are three whole keys.
    /// RegisteredInSystem also appears inside NotRegisteredInSystem, but that overlap means nothing
    /// to an equality match on the full text.
    /// </summary>
    public const string CertificateDetailViewModel_CertificateRegistrationValidation_NotOnCard =
        nameof(CertificateDetailViewModel_CertificateRegistrationValidation_NotOnCard);

    public const string CertificateDetailViewModel_CertificateRegistrationValidation_NotRegisteredInSystem =
        nameof(CertificateDetailViewModel_CertificateRegistrationValidation_NotRegisteredInSystem);

    public const string CertificateDetailViewModel_CertificateRegistrationValidation_RegisteredInSystem =
        nameof(CertificateDetailViewModel_CertificateRegistrationValidation_RegisteredInSystem);

    /// <summary>
    /// CertificateValidation_ has one key here, NotATypicalCaCertificate. nameof keeps the mixed
    /// case, so the text is
    /// "CertificateDetailViewModel_CertificateValidation_NotATypicalCaCertificate".
    /// </summary>
    public const string CertificateDetailViewModel_CertificateValidation_NotATypicalCaCertificate =
        nameof(CertificateDetailViewModel_CertificateValidation_NotATypicalCaCertificate);

    /// <summary>
    /// The TrustLevel_ keys end in EIDAS and QSCD written in capitals. nameof keeps case exactly,
    /// so the first key is "CertificateDetailViewModel_CertInfo_TrustLevel_EIDAS" and not a
    /// mixed-case form.
    /// </summary>
    public const string CertificateDetailViewModel_CertInfo_TrustLevel_EIDAS = nameof(CertificateDetailViewModel_CertInfo_TrustLevel_EIDAS);
    public const string CertificateDetailViewModel_CertInfo_TrustLevel_QSCD = nameof(CertificateDetailViewModel_CertInfo_TrustLevel_QSCD);
    public const string CertificateDetailViewModel_ViewTitle = nameof(CertificateDetailViewModel_ViewTitle);
    /// <summary>
    /// CertificateDetailView_CertInfo_ holds field keys from ExtendedKeyUsage to Validity. Its
    /// TrustLevel key has the View prefix and no ending, so it differs from the two ViewModel
    /// TrustLevel keys just above.
    /// </summary>
    public const string CertificateDetailView_CertInfo_ExtendedKeyUsage = nameof(CertificateDetailView_CertInfo_ExtendedKeyUsage);
    public const string CertificateDetailView_CertInfo_Issuer = nameof(CertificateDetailView_CertInfo_Issuer);
    public const string CertificateDetailView_CertInfo_ObjectSid = nameof(CertificateDetailView_CertInfo_ObjectSid);
    public const string CertificateDetailView_CertInfo_SerialNumber = nameof(CertificateDetailView_CertInfo_SerialNumber);
    public const string CertificateDetailView_CertInfo_State = nameof(CertificateDetailView_CertInfo_State);
    public const string CertificateDetailView_CertInfo_Subject = nameof(CertificateDetailView_CertInfo_Subject);
    public const string CertificateDetailView_CertInfo_SubjectAltName = nameof(CertificateDetailView_CertInfo_SubjectAltName);
    public const string CertificateDetailView_CertInfo_Template = nameof(CertificateDetailView_CertInfo_Template);
    public const string CertificateDetailView_CertInfo_Thumbprint = nameof(CertificateDetailView_CertInfo_Thumbprint);
    public const string CertificateDetailView_CertInfo_TrustLevel = nameof(CertificateDetailView_CertInfo_TrustLevel);
    public const string CertificateDetailView_CertInfo_Validity = nameof(CertificateDetailView_CertInfo_Validity);
    /// <summary>
    /// The CertificateDetailView_Command_ keys pair each command with a tooltip key, for
    /// DeleteCert, ExportCert, RegisterCert, ShowCertDetail and UnregisterCert.
    /// </summary>
    public const string CertificateDetailView_Command_DeleteCert = nameof(CertificateDetailView_Command_DeleteCert);
    public const string CertificateDetailView_Command_DeleteCert_Tooltip = nameof(CertificateDetailView_Command_DeleteCert_Tooltip);
    public const string CertificateDetailView_Command_ExportCert = nameof(CertificateDetailView_Command_ExportCert);
    /// <summary>
    /// The key text is exactly the identifier, so this key reads
    /// "CertificateDetailView_Command_ExportCertTooltip", with no underscore before Tooltip as its
    /// neighbours have. Any text entry for it has to use that same spelling.
    /// </summary>
    public const string CertificateDetailView_Command_ExportCertTooltip = nameof(CertificateDetailView_Command_ExportCertTooltip);
    public const string CertificateDetailView_Command_RegisterCert = nameof(CertificateDetailView_Command_RegisterCert);
    public const string CertificateDetailView_Command_RegisterCert_Tooltip = nameof(CertificateDetailView_Command_RegisterCert_Tooltip);
    public const string CertificateDetailView_Command_ShowCertDetail = nameof(CertificateDetailView_Command_ShowCertDetail);
    public const string CertificateDetailView_Command_ShowCertDetail_Tooltip = nameof(CertificateDetailView_Command_ShowCertDetail_Tooltip);
    public const string CertificateDetailView_Command_UnregisterCert = nameof(CertificateDetailView_Command_UnregisterCert);
    public const string CertificateDetailView_Command_UnregisterCert_Tooltip = nameof(CertificateDetailView_Command_UnregisterCert_Tooltip);
    /// <summary>
    /// CertificateIssueResolveTask_ keys are of two kinds. ActionName_ keys name ImportCertificate
    /// and RegisterCertificate, and the other keys name conditions such as CertificateNotOnCard or
    /// CertificatePathUntrusted.
    /// </summary>
    public const string CertificateIssueResolveTask_ActionName_ImportCertificate = nameof(CertificateIssueResolveTask_ActionName_ImportCertificate);

    public const string CertificateIssueResolveTask_ActionName_RegisterCertificate =
        nameof(CertificateIssueResolveTask_ActionName_RegisterCertificate);

    /// <summary>
    /// CertificateNearByExpiration here and CertificateChainValidation_NearByExpiration above end
    /// in similar words but have different prefixes. They are two keys, and each has its own text.
    /// </summary>
    public const string CertificateIssueResolveTask_CertificateNearByExpiration = nameof(CertificateIssueResolveTask_CertificateNearByExpiration);
    public const string CertificateIssueResolveTask_CertificateNotInSystem = nameof(CertificateIssueResolveTask_CertificateNotInSystem);
    public const string CertificateIssueResolveTask_CertificateNotOnCard = nameof(CertificateIssueResolveTask_CertificateNotOnCard);
    public const string CertificateIssueResolveTask_CertificatePathUntrusted = nameof(CertificateIssueResolveTask_CertificatePathUntrusted);
    /// <summary>
    /// CertificateTextService_CertificateState_ lists Expired, InvalidChainPath,
    /// InvalidRevocationStatus, Revoked, Unknown and Valid. Its InvalidChainPath key is not the
    /// same text as the InvalidPath key in the CertificateDetailViewModel_ group.
    /// </summary>
    public const string CertificateTextService_CertificateState_Expired = nameof(CertificateTextService_CertificateState_Expired);
    public const string CertificateTextService_CertificateState_InvalidChainPath = nameof(CertificateTextService_CertificateState_InvalidChainPath);

    public const string CertificateTextService_CertificateState_InvalidRevocationStatus =
        nameof(CertificateTextService_CertificateState_InvalidRevocationStatus);

    public const string CertificateTextService_CertificateState_Revoked = nameof(CertificateTextService_CertificateState_Revoked);
    public const string CertificateTextService_CertificateState_Unknown = nameof(CertificateTextService_CertificateState_Unknown);
    public const string CertificateTextService_CertificateState_Valid = nameof(CertificateTextService_CertificateState_Valid);
    /// <summary>
    /// Challenge is another key with no prefix. Like Answer and Key, it sits in the flat name space
    /// shared by every constant in the class.
    /// </summary>
    public const string Challenge = nameof(Challenge);
    /// <summary>
    /// ChangePinViewModel_ has InstructionText1 and InstructionText2, each in a CommonReader and a
    /// PinPadReader form, which gives four keys. This class only supplies the four keys; it does
    /// not choose between the reader forms.
    /// </summary>
    public const string ChangePinViewModel_AttemptsRemainingText = nameof(ChangePinViewModel_AttemptsRemainingText);
    /// <summary>
    /// Digits and HexChars are two separate ChangePinViewModel_ keys. The mixed case of HexChars is
    /// kept in the key text.
    /// </summary>
    public const string ChangePinViewModel_Digits = nameof(ChangePinViewModel_Digits);
    public const string ChangePinViewModel_HexChars = nameof(ChangePinViewModel_HexChars);
    public const string ChangePinViewModel_InstructionText1_CommonReader = nameof(ChangePinViewModel_InstructionText1_CommonReader);
    public const string ChangePinViewModel_InstructionText1_PinPadReader = nameof(ChangePinViewModel_InstructionText1_PinPadReader);
    public const string ChangePinViewModel_InstructionText2_CommonReader = nameof(ChangePinViewModel_InstructionText2_CommonReader);
    public const string ChangePinViewModel_InstructionText2_PinPadReader = nameof(ChangePinViewModel_InstructionText2_PinPadReader);
    /// <summary>
    /// NewPin2Label and NewPinLabel differ by one digit, and so do NewPin2Tooltip and
    /// NewPinTooltip. Each digit is part of its key text, so a typo that swaps them still finds
    /// another valid key.
    /// </summary>
    public const string ChangePinViewModel_NewPin2Label = nameof(ChangePinViewModel_NewPin2Label);
    public const string ChangePinViewModel_NewPin2Tooltip = nameof(ChangePinViewModel_NewPin2Tooltip);
    public const string ChangePinViewModel_NewPinLabel = nameof(ChangePinViewModel_NewPinLabel);
    public const string ChangePinViewModel_NewPinTooltip = nameof(ChangePinViewModel_NewPinTooltip);
    public const string ChangePinViewModel_PinTooltip = nameof(ChangePinViewModel_PinTooltip);
    public const string ChangePinViewModel_ViewTitle = nameof(ChangePinViewModel_ViewTitle);
    /// <summary>
    /// Close has no prefix, while Cancel and Confirm sit under Common_, so the three key texts are
    /// "Close", "Common_Cancel" and "Common_Confirm".
    /// </summary>
    public const string Close = nameof(Close);
    public const string Common_Cancel = nameof(Common_Cancel);
    public const string Common_Confirm = nameof(Common_Confirm);
    /// <summary>
    /// DiagnosticListViewModel_ has SupportText, SupportText2 and ViewTitle.
    /// DiagnosticView_InfoTextProgress uses the shorter DiagnosticView_ prefix, which is a separate
    /// group in the key text.
    /// </summary>
    public const string DiagnosticListViewModel_SupportText = nameof(DiagnosticListViewModel_SupportText);
    public const string DiagnosticListViewModel_SupportText2 = nameof(DiagnosticListViewModel_SupportText2);
    public const string DiagnosticListViewModel_ViewTitle = nameof(DiagnosticListViewModel_ViewTitle);
    public const string DiagnosticView_InfoTextProgress = nameof(DiagnosticView_InfoTextProgress);
    /// <summary>
    /// DialogWindowView_Title is a single key under its own prefix. The
    /// RemoteUnblockPinView_DialogWindow_ keys further down only contain the words DialogWindow, so
    /// they are not part of this group.
    /// </summary>
    public const string DialogWindowView_Title = nameof(DialogWindowView_Title);

    /// <summary>
    /// The EopV1PinIssueResolveTask_ group has one ActionText key and three numbered PinMap keys.
    /// The EopV2 and ProId groups below follow the same ActionText and PinMap layout with more
    /// entries.
    /// </summary>
    public const string EopV1PinIssueResolveTask_ActionText_UnblockPinObject = nameof(EopV1PinIssueResolveTask_ActionText_UnblockPinObject);
    /// <summary>
    /// PinMap numbers are written with two digits, so this key is
    /// "EopV1PinIssueResolveTask_PinMap_01", not "EopV1PinIssueResolveTask_PinMap_1". Each numbered
    /// key is its own constant, and the class has no member that turns a number into one of these
    /// keys.
    /// </summary>
    public const string EopV1PinIssueResolveTask_PinMap_01 = nameof(EopV1PinIssueResolveTask_PinMap_01);
    public const string EopV1PinIssueResolveTask_PinMap_02 = nameof(EopV1PinIssueResolveTask_PinMap_02);
    public const string EopV1PinIssueResolveTask_PinMap_03 = nameof(EopV1PinIssueResolveTask_PinMap_03);

    /// <summary>
    /// EopV2PinIssueResolveTask_ has three action text keys: InitializePinObject, UnblockOneByOne
    /// and UnblockPinObject. EopV1 has only the last of these.
    /// </summary>
    public const string EopV2PinIssueResolveTask_ActionText_InitializePinObject = nameof(EopV2PinIssueResolveTask_ActionText_InitializePinObject);
    public const string EopV2PinIssueResolveTask_ActionText_UnblockOneByOne = nameof(EopV2PinIssueResolveTask_ActionText_UnblockOneByOne);
    public const string EopV2PinIssueResolveTask_ActionText_UnblockPinObject = nameof(EopV2PinIssueResolveTask_ActionText_UnblockPinObject);
    /// <summary>
    /// The EopV2 PinMap keys run from 01 to 21 without gaps and keep the two-digit form. For
    /// example, the ninth is "EopV2PinIssueResolveTask_PinMap_09" and the tenth is
    /// "EopV2PinIssueResolveTask_PinMap_10".
    /// </summary>
    public const string EopV2PinIssueResolveTask_PinMap_01 = nameof(EopV2PinIssueResolveTask_PinMap_01);
    public const string EopV2PinIssueResolveTask_PinMap_02 = nameof(EopV2PinIssueResolveTask_PinMap_02);
    public const string EopV2PinIssueResolveTask_PinMap_03 = nameof(EopV2PinIssueResolveTask_PinMap_03);
    public const string EopV2PinIssueResolveTask_PinMap_04 = nameof(EopV2PinIssueResolveTask_PinMap_04);
    public const string EopV2PinIssueResolveTask_PinMap_05 = nameof(EopV2PinIssueResolveTask_PinMap_05);
    public const string EopV2PinIssueResolveTask_PinMap_06 = nameof(EopV2PinIssueResolveTask_PinMap_06);
    public const string EopV2PinIssueResolveTask_PinMap_07 = nameof(EopV2PinIssueResolveTask_PinMap_07);
    public const string EopV2PinIssueResolveTask_PinMap_08 = nameof(EopV2PinIssueResolveTask_PinMap_08);
    public const string EopV2PinIssueResolveTask_PinMap_09 = nameof(EopV2PinIssueResolveTask_PinMap_09);
    public const string EopV2PinIssueResolveTask_PinMap_10 = nameof(EopV2PinIssueResolveTask_PinMap_10);
    public const string EopV2PinIssueResolveTask_PinMap_11 = nameof(EopV2PinIssueResolveTask_PinMap_11);
    public const string EopV2PinIssueResolveTask_PinMap_12 = nameof(EopV2PinIssueResolveTask_PinMap_12);
    public const string EopV2PinIssueResolveTask_PinMap_13 = nameof(EopV2PinIssueResolveTask_PinMap_13);
    public const string EopV2PinIssueResolveTask_PinMap_14 = nameof(EopV2PinIssueResolveTask_PinMap_14);
    public const string EopV2PinIssueResolveTask_PinMap_15 = nameof(EopV2PinIssueResolveTask_PinMap_15);
    public const string EopV2PinIssueResolveTask_PinMap_16 = nameof(EopV2PinIssueResolveTask_PinMap_16);
    public const string EopV2PinIssueResolveTask_PinMap_17 = nameof(EopV2PinIssueResolveTask_PinMap_17);
    public const string EopV2PinIssueResolveTask_PinMap_18 = nameof(EopV2PinIssueResolveTask_PinMap_18);
    public const string EopV2PinIssueResolveTask_PinMap_19 = nameof(EopV2PinIssueResolveTask_PinMap_19);
    public const string EopV2PinIssueResolveTask_PinMap_20 = nameof(EopV2PinIssueResolveTask_PinMap_20);
    public const string EopV2PinIssueResolveTask_PinMap_21 = nameof(EopV2PinIssueResolveTask_PinMap_21);
    /// <summary>
    /// GetPfxPasswordView_ has a label key and a title key. Its prefix is separate from
    /// GetPinPasswordView_, which follows.
    /// </summary>
    public const string GetPfxPasswordView_Label_InsertPassword = nameof(GetPfxPasswordView_Label_InsertPassword);
    public const string GetPfxPasswordView_Title = nameof(GetPfxPasswordView_Title);
    /// <summary>
    /// GetPinPasswordView_PinPassword_ has Empty, MaxLengthNotValid and MinLengthNotValid.
    /// UpdateCanUsePassword sits directly under GetPinPasswordView_ without the PinPassword_ part.
    /// </summary>
    public const string GetPinPasswordView_PinPassword_Empty = nameof(GetPinPasswordView_PinPassword_Empty);
    public const string GetPinPasswordView_PinPassword_MaxLengthNotValid = nameof(GetPinPasswordView_PinPassword_MaxLengthNotValid);
    public const string GetPinPasswordView_PinPassword_MinLengthNotValid = nameof(GetPinPasswordView_PinPassword_MinLengthNotValid);
    public const string GetPinPasswordView_UpdateCanUsePassword = nameof(GetPinPasswordView_UpdateCanUsePassword);
    /// <summary>
    /// The lower-case l in length is part of the identifier, so the keys are
    /// "HexString16lengthHelpText" and "HexString48lengthHelpText", and the digits are kept as
    /// written.
    /// </summary>
    public const string HexString16lengthHelpText = nameof(HexString16lengthHelpText);
    public const string HexString48lengthHelpText = nameof(HexString48lengthHelpText);
    /// <summary>
    /// InitializePinViewModel_ has one InstructionText1 key and four InstructionText2 keys:
    /// CommonReader and PinPadReader, each with and without a _ProIdQ ending. The ending is part of
    /// the key, so the ProIdQ and plain variants are unrelated texts.
    /// </summary>
    public const string InitializePinViewModel_InstructionText1 = nameof(InitializePinViewModel_InstructionText1);
    public const string InitializePinViewModel_InstructionText2_CommonReader = nameof(InitializePinViewModel_InstructionText2_CommonReader);

    public const string InitializePinViewModel_InstructionText2_CommonReader_ProIdQ =
        nameof(InitializePinViewModel_InstructionText2_CommonReader_ProIdQ);

    public const string InitializePinViewModel_InstructionText2_PinPadReader = nameof(InitializePinViewModel_InstructionText2_PinPadReader);

    public const string InitializePinViewModel_InstructionText2_PinPadReader_ProIdQ =
        nameof(InitializePinViewModel_InstructionText2_PinPadReader_ProIdQ);

    /// <summary>
    /// InitializePinViewModel_ViewTitle belongs to the view-model group, while the Initialize
    /// command and its tooltip use the InitializePinView_ prefix. Both prefixes appear in the key
    /// text.
    /// </summary>
    public const string InitializePinViewModel_ViewTitle = nameof(InitializePinViewModel_ViewTitle);
    public const string InitializePinView_Command_Initialize = nameof(InitializePinView_Command_Initialize);
    public const string InitializePinView_Command_Initialize_Tooltip = nameof(InitializePinView_Command_Initialize_Tooltip);
    /// <summary>
    /// IssueListView_ has Hint, Hint2 and TextBlock_NoIssuesFound, while
    /// IssueListViewModel_ViewTitle uses the longer prefix. IssueResolveService_CardsNotLoaded
    /// starts another group.
    /// </summary>
    public const string IssueListViewModel_ViewTitle = nameof(IssueListViewModel_ViewTitle);
    public const string IssueListView_Hint = nameof(IssueListView_Hint);
    public const string IssueListView_Hint2 = nameof(IssueListView_Hint2);
    public const string IssueListView_TextBlock_NoIssuesFound = nameof(IssueListView_TextBlock_NoIssuesFound);
    public const string IssueResolveService_CardsNotLoaded = nameof(IssueResolveService_CardsNotLoaded);
    /// <summary>
    /// Key is a one-word key, so its text is just "Key". It is a separate string from every
    /// KeyDetail and KeyText key that starts with the same letters.
    /// </summary>
    public const string Key = nameof(Key);
    /// <summary>
    /// KeyDetailViewModel_KeyInfo_KeyPurpose_ ends in Common or Qualified. The CardDetailViewModel_
    /// keys use CommonUsage instead, so the two endings do not give the same key even under one
    /// prefix.
    /// </summary>
    public const string KeyDetailViewModel_KeyInfo_KeyPurpose_Common = nameof(KeyDetailViewModel_KeyInfo_KeyPurpose_Common);
    public const string KeyDetailViewModel_KeyInfo_KeyPurpose_Qualified = nameof(KeyDetailViewModel_KeyInfo_KeyPurpose_Qualified);
    public const string KeyDetailViewModel_ViewTitle = nameof(KeyDetailViewModel_ViewTitle);
    /// <summary>
    /// KeyDetailView_CertInfo_ uses four field endings that also appear under
    /// CertificateDetailView_CertInfo_: Issuer, SerialNumber, Subject and Validity. The prefixes
    /// differ, so each view has its own key and text for these fields.
    /// </summary>
    public const string KeyDetailView_CertInfo_Issuer = nameof(KeyDetailView_CertInfo_Issuer);
    public const string KeyDetailView_CertInfo_SerialNumber = nameof(KeyDetailView_CertInfo_SerialNumber);
    public const string KeyDetailView_CertInfo_Subject = nameof(KeyDetailView_CertInfo_Subject);
    public const string KeyDetailView_CertInfo_Validity = nameof(KeyDetailView_CertInfo_Validity);
    /// <summary>
    /// KeyDetailView_Command_ pairs each command with a _Tooltip key. CertImport and ImportCert are
    /// both declared as separate pairs, so the word order decides which key is used.
    /// </summary>
    public const string KeyDetailView_Command_CertImport = nameof(KeyDetailView_Command_CertImport);
    public const string KeyDetailView_Command_CertImport_Tooltip = nameof(KeyDetailView_Command_CertImport_Tooltip);
    public const string KeyDetailView_Command_DeleteKey = nameof(KeyDetailView_Command_DeleteKey);
    public const string KeyDetailView_Command_DeleteKey_Tooltip = nameof(KeyDetailView_Command_DeleteKey_Tooltip);
    public const string KeyDetailView_Command_ExportPublicKey = nameof(KeyDetailView_Command_ExportPublicKey);
    public const string KeyDetailView_Command_ExportPublicKey_Tooltip = nameof(KeyDetailView_Command_ExportPublicKey_Tooltip);
    public const string KeyDetailView_Command_ImportCert = nameof(KeyDetailView_Command_ImportCert);
    public const string KeyDetailView_Command_ImportCert_Tooltip = nameof(KeyDetailView_Command_ImportCert_Tooltip);
    /// <summary>
    /// SetDefaultKey and UnsetDefaultKey, each with a tooltip, are separate keys. The Un prefix
    /// makes the texts differ, even though one name contains the other.
    /// </summary>
    public const string KeyDetailView_Command_SetDefaultKey = nameof(KeyDetailView_Command_SetDefaultKey);
    public const string KeyDetailView_Command_SetDefaultKey_Tooltip = nameof(KeyDetailView_Command_SetDefaultKey_Tooltip);
    public const string KeyDetailView_Command_ShowCertDetail = nameof(KeyDetailView_Command_ShowCertDetail);
    public const string KeyDetailView_Command_ShowCertDetail_Tooltip = nameof(KeyDetailView_Command_ShowCertDetail_Tooltip);
    public const string KeyDetailView_Command_TestKey = nameof(KeyDetailView_Command_TestKey);
    public const string KeyDetailView_Command_TestKey_Tooltip = nameof(KeyDetailView_Command_TestKey_Tooltip);
    public const string KeyDetailView_Command_UnsetDefaultKey = nameof(KeyDetailView_Command_UnsetDefaultKey);
    public const string KeyDetailView_Command_UnsetDefaultKey_Tooltip = nameof(KeyDetailView_Command_UnsetDefaultKey_Tooltip);
    /// <summary>
    /// KeyDetailView_KeyInfo_ holds six field keys, from AuthorizationCode to Thumbprint. The
    /// SectionTitle_CertificateInfo key that follows uses the same view prefix but a different
    /// second part.
    /// </summary>
    public const string KeyDetailView_KeyInfo_AuthorizationCode = nameof(KeyDetailView_KeyInfo_AuthorizationCode);
    public const string KeyDetailView_KeyInfo_KeyAlgorithm = nameof(KeyDetailView_KeyInfo_KeyAlgorithm);
    public const string KeyDetailView_KeyInfo_KeyName = nameof(KeyDetailView_KeyInfo_KeyName);
    public const string KeyDetailView_KeyInfo_KeyPurpose = nameof(KeyDetailView_KeyInfo_KeyPurpose);
    public const string KeyDetailView_KeyInfo_KeySpec = nameof(KeyDetailView_KeyInfo_KeySpec);
    public const string KeyDetailView_KeyInfo_Thumbprint = nameof(KeyDetailView_KeyInfo_Thumbprint);
    public const string KeyDetailView_SectionTitle_CertificateInfo = nameof(KeyDetailView_SectionTitle_CertificateInfo);
    /// <summary>
    /// KeyTextService_ has KeySpecLong_Exchange, KeySpecLong_Signature and KeySpec_Signature. The
    /// Long part separates the long and short forms in the key text.
    /// </summary>
    public const string KeyTextService_KeySpecLong_Exchange = nameof(KeyTextService_KeySpecLong_Exchange);
    public const string KeyTextService_KeySpecLong_Signature = nameof(KeyTextService_KeySpecLong_Signature);
    public const string KeyTextService_KeySpec_Signature = nameof(KeyTextService_KeySpec_Signature);

    /// <summary>
    /// MainWindowView_ and MainWindow_ are two different prefixes.
    /// "MainWindowView_OpenUserGuideError" and "MainWindow_MainMenu_UserManual" do not share a
    /// prefix in their key text.
    /// </summary>
    public const string MainWindowView_ImportCert_NotSelfSigned = nameof(MainWindowView_ImportCert_NotSelfSigned);
    public const string MainWindowView_OpenUserGuideError = nameof(MainWindowView_OpenUserGuideError);
    /// <summary>
    /// MainWindow_ContextMenu_ keys use sub-prefixes such as CaCertInfo_, CertInfo_, KeyInfo_ and
    /// PinObject_, while some, like ChangePin, have none. None of the context menu keys has a
    /// _Tooltip partner.
    /// </summary>
    public const string MainWindow_ContextMenu_CaCertInfo_DeleteRootCert = nameof(MainWindow_ContextMenu_CaCertInfo_DeleteRootCert);
    public const string MainWindow_ContextMenu_CaCertInfo_ExportRootCert = nameof(MainWindow_ContextMenu_CaCertInfo_ExportRootCert);
    public const string MainWindow_ContextMenu_CertInfo_DeleteCert = nameof(MainWindow_ContextMenu_CertInfo_DeleteCert);
    public const string MainWindow_ContextMenu_CertInfo_ExportCert = nameof(MainWindow_ContextMenu_CertInfo_ExportCert);
    public const string MainWindow_ContextMenu_CertInfo_RegisterCert = nameof(MainWindow_ContextMenu_CertInfo_RegisterCert);
    public const string MainWindow_ContextMenu_CertInfo_UnregisterCert = nameof(MainWindow_ContextMenu_CertInfo_UnregisterCert);
    /// <summary>
    /// The context menu keys without a sub-prefix repeat command endings from the
    /// CardDetailView_Command_ group, such as ChangeAdminKey and UnblockQPin. With a different
    /// prefix, each is a separate key with its own text.
    /// </summary>
    public const string MainWindow_ContextMenu_ChangeAdminKey = nameof(MainWindow_ContextMenu_ChangeAdminKey);
    public const string MainWindow_ContextMenu_ChangeDok = nameof(MainWindow_ContextMenu_ChangeDok);
    public const string MainWindow_ContextMenu_ChangeIok = nameof(MainWindow_ContextMenu_ChangeIok);
    public const string MainWindow_ContextMenu_ChangePin = nameof(MainWindow_ContextMenu_ChangePin);
    public const string MainWindow_ContextMenu_ChangePuk = nameof(MainWindow_ContextMenu_ChangePuk);
    public const string MainWindow_ContextMenu_ChangeQPin = nameof(MainWindow_ContextMenu_ChangeQPin);
    public const string MainWindow_ContextMenu_ImportKey = nameof(MainWindow_ContextMenu_ImportKey);
    public const string MainWindow_ContextMenu_ImportRootCert = nameof(MainWindow_ContextMenu_ImportRootCert);
    public const string MainWindow_ContextMenu_InitializePin = nameof(MainWindow_ContextMenu_InitializePin);
    public const string MainWindow_ContextMenu_InitializePuk = nameof(MainWindow_ContextMenu_InitializePuk);
    public const string MainWindow_ContextMenu_InitializeQPin = nameof(MainWindow_ContextMenu_InitializeQPin);
    public const string MainWindow_ContextMenu_KeyInfo_DeleteKey = nameof(MainWindow_ContextMenu_KeyInfo_DeleteKey);
    public const string MainWindow_ContextMenu_KeyInfo_ExportPublicKey = nameof(MainWindow_ContextMenu_KeyInfo_ExportPublicKey);
    /// <summary>
    /// ImportCertFile and ImportCertWin are the two KeyInfo_ import keys here. They differ only in
    /// their last word, which keeps them distinct.
    /// </summary>
    public const string MainWindow_ContextMenu_KeyInfo_ImportCertFile = nameof(MainWindow_ContextMenu_KeyInfo_ImportCertFile);
    public const string MainWindow_ContextMenu_KeyInfo_ImportCertWin = nameof(MainWindow_ContextMenu_KeyInfo_ImportCertWin);
    public const string MainWindow_ContextMenu_KeyInfo_SetDefaultKey = nameof(MainWindow_ContextMenu_KeyInfo_SetDefaultKey);
    public const string MainWindow_ContextMenu_KeyInfo_TestKey = nameof(MainWindow_ContextMenu_KeyInfo_TestKey);
    public const string MainWindow_ContextMenu_KeyInfo_UnsetDefaultKey = nameof(MainWindow_ContextMenu_KeyInfo_UnsetDefaultKey);
    /// <summary>
    /// PinObject_ has three keys: Change, Initialize and Unblock. These name a general PIN object
    /// action, while the keys around them name a specific code such as Pin or Puk.
    /// </summary>
    public const string MainWindow_ContextMenu_PinObject_Change = nameof(MainWindow_ContextMenu_PinObject_Change);
    public const string MainWindow_ContextMenu_PinObject_Initialize = nameof(MainWindow_ContextMenu_PinObject_Initialize);
    public const string MainWindow_ContextMenu_PinObject_Unblock = nameof(MainWindow_ContextMenu_PinObject_Unblock);
    public const string MainWindow_ContextMenu_RemoteUnblockPin = nameof(MainWindow_ContextMenu_RemoteUnblockPin);
    public const string MainWindow_ContextMenu_RemoteUnblockPuk = nameof(MainWindow_ContextMenu_RemoteUnblockPuk);
    public const string MainWindow_ContextMenu_UnblockIok = nameof(MainWindow_ContextMenu_UnblockIok);
    public const string MainWindow_ContextMenu_UnblockPin = nameof(MainWindow_ContextMenu_UnblockPin);
    public const string MainWindow_ContextMenu_UnblockPuk = nameof(MainWindow_ContextMenu_UnblockPuk);
    public const string MainWindow_ContextMenu_UnblockQPin = nameof(MainWindow_ContextMenu_UnblockQPin);
    /// <summary>
    /// MainWindow_MainMenu_ collects menu keys from About to View, each a plain single ending after
    /// the prefix. Refresh here is not the same key as StartupContentView_Button_Refresh.
    /// </summary>
    public const string MainWindow_MainMenu_About = nameof(MainWindow_MainMenu_About);
    public const string MainWindow_MainMenu_AnswerCalculator = nameof(MainWindow_MainMenu_AnswerCalculator);
    public const string MainWindow_MainMenu_Exit = nameof(MainWindow_MainMenu_Exit);
    public const string MainWindow_MainMenu_ExtendedView = nameof(MainWindow_MainMenu_ExtendedView);
    public const string MainWindow_MainMenu_File = nameof(MainWindow_MainMenu_File);
    public const string MainWindow_MainMenu_Help = nameof(MainWindow_MainMenu_Help);
    public const string MainWindow_MainMenu_IssueResolve = nameof(MainWindow_MainMenu_IssueResolve);
    public const string MainWindow_MainMenu_Refresh = nameof(MainWindow_MainMenu_Refresh);
    public const string MainWindow_MainMenu_SaveDiagnostics = nameof(MainWindow_MainMenu_SaveDiagnostics);
    public const string MainWindow_MainMenu_Settings = nameof(MainWindow_MainMenu_Settings);
    public const string MainWindow_MainMenu_ShowDiagnostics = nameof(MainWindow_MainMenu_ShowDiagnostics);
    public const string MainWindow_MainMenu_StandardView = nameof(MainWindow_MainMenu_StandardView);
    public const string MainWindow_MainMenu_Tools = nameof(MainWindow_MainMenu_Tools);
    public const string MainWindow_MainMenu_UserManual = nameof(MainWindow_MainMenu_UserManual);
    public const string MainWindow_MainMenu_View = nameof(MainWindow_MainMenu_View);
    /// <summary>
    /// MainWindow_MenuItem_ has two keys, SetUp and UnblockRemotely. MenuItem_ is a different
    /// sub-prefix from MainMenu_ and ContextMenu_.
    /// </summary>
    public const string MainWindow_MenuItem_SetUp = nameof(MainWindow_MenuItem_SetUp);
    public const string MainWindow_MenuItem_UnblockRemotely = nameof(MainWindow_MenuItem_UnblockRemotely);
    /// <summary>
    /// MainWindow_TreeView_Certificate is the only TreeView_ key under this prefix.
    /// </summary>
    public const string MainWindow_TreeView_Certificate = nameof(MainWindow_TreeView_Certificate);
    /// <summary>
    /// Messages_ keys are split into Error_, Info_ and Question_ sub-prefixes. Many errors have an
    /// Info_ counterpart with a matching stem, for example CertificateDelete in both.
    /// </summary>
    public const string Messages_Error_CertificateDelete = nameof(Messages_Error_CertificateDelete);
    public const string Messages_Error_CertificateImportFailed = nameof(Messages_Error_CertificateImportFailed);
    public const string Messages_Error_CertificateImport_InvalidFormat = nameof(Messages_Error_CertificateImport_InvalidFormat);
    public const string Messages_Error_CertificateRegistrationFailed = nameof(Messages_Error_CertificateRegistrationFailed);
    public const string Messages_Error_CertificateSaveFailed = nameof(Messages_Error_CertificateSaveFailed);
    public const string Messages_Error_CertificateUnregisterFailed = nameof(Messages_Error_CertificateUnregisterFailed);
    /// <summary>
    /// The three diagnostics error keys end in AttachmentsSaveFailed, ExportSaveFailed and
    /// SaveFailed. Messages_Info_ has the two matching saved keys for attachments and diagnostics.
    /// </summary>
    public const string Messages_Error_DiagnosticsAttachmentsSaveFailed = nameof(Messages_Error_DiagnosticsAttachmentsSaveFailed);
    public const string Messages_Error_DiagnosticsExportSaveFailed = nameof(Messages_Error_DiagnosticsExportSaveFailed);
    public const string Messages_Error_DiagnosticsSaveFailed = nameof(Messages_Error_DiagnosticsSaveFailed);

    /// <summary>
    /// KeyDeleteFailed and KeyDeleteGeneralError are two separate delete error keys.
    /// KeyImportFailed and KeyImportReadFailed are another two, for import.
    /// </summary>
    public const string Messages_Error_KeyDeleteFailed = nameof(Messages_Error_KeyDeleteFailed);
    public const string Messages_Error_KeyDeleteGeneralError = nameof(Messages_Error_KeyDeleteGeneralError);
    public const string Messages_Error_KeyImportFailed = nameof(Messages_Error_KeyImportFailed);
    public const string Messages_Error_KeyImportReadFailed = nameof(Messages_Error_KeyImportReadFailed);
    public const string Messages_Error_KeyTestFailed = nameof(Messages_Error_KeyTestFailed);
    /// <summary>
    /// PinObjectChange_WrongEntry adds an underscore-separated ending to the PinObjectChange stem.
    /// PinObjectChangeFailed joins the same words without an underscore, so the key text differs in
    /// form as well as in meaning.
    /// </summary>
    public const string Messages_Error_PinObjectChangeFailed = nameof(Messages_Error_PinObjectChangeFailed);
    public const string Messages_Error_PinObjectChange_WrongEntry = nameof(Messages_Error_PinObjectChange_WrongEntry);
    public const string Messages_Error_PinObjectInitFailed = nameof(Messages_Error_PinObjectInitFailed);

    public const string Messages_Error_PublicKeyExportFailed = nameof(Messages_Error_PublicKeyExportFailed);
    /// <summary>
    /// SetKeyDefaultFailed has _CardNotPresent, _PinBlocked, _PinNotValid and _Suffix variants. The
    /// UnsetKeyDefaultFailed keys below repeat the same set, so a change to one list usually has a
    /// matching entry in the other.
    /// </summary>
    public const string Messages_Error_SetKeyDefaultFailed = nameof(Messages_Error_SetKeyDefaultFailed);
    public const string Messages_Error_SetKeyDefaultFailed_CardNotPresent = nameof(Messages_Error_SetKeyDefaultFailed_CardNotPresent);
    public const string Messages_Error_SetKeyDefaultFailed_PinBlocked = nameof(Messages_Error_SetKeyDefaultFailed_PinBlocked);
    public const string Messages_Error_SetKeyDefaultFailed_PinNotValid = nameof(Messages_Error_SetKeyDefaultFailed_PinNotValid);
    public const string Messages_Error_SetKeyDefaultFailed_Suffix = nameof(Messages_Error_SetKeyDefaultFailed_Suffix);
    /// <summary>
    /// The UnblockPermissionObject error keys end in Invalid and NotFound.
    /// Messages_Question_UnblockPermissionObjectValid, further down, completes the set under the
    /// Question_ sub-prefix.
    /// </summary>
    public const string Messages_Error_UnblockPermissionObjectInvalid = nameof(Messages_Error_UnblockPermissionObjectInvalid);
    public const string Messages_Error_UnblockPermissionObjectNotFound = nameof(Messages_Error_UnblockPermissionObjectNotFound);
    public const string Messages_Error_UnsetKeyDefaultFailed = nameof(Messages_Error_UnsetKeyDefaultFailed);
    public const string Messages_Error_UnsetKeyDefaultFailed_CardNotPresent = nameof(Messages_Error_UnsetKeyDefaultFailed_CardNotPresent);
    public const string Messages_Error_UnsetKeyDefaultFailed_PinBlocked = nameof(Messages_Error_UnsetKeyDefaultFailed_PinBlocked);
    public const string Messages_Error_UnsetKeyDefaultFailed_PinNotValid = nameof(Messages_Error_UnsetKeyDefaultFailed_PinNotValid);
    public const string Messages_Error_UnsetKeyDefaultFailed_Suffix = nameof(Messages_Error_UnsetKeyDefaultFailed_Suffix);
    /// <summary>
    /// Messages_Error_UserGuideNotFound and MainWindowView_OpenUserGuideError are two separate keys
    /// under different prefixes.
    /// </summary>
    public const string Messages_Error_UserGuideNotFound = nameof(Messages_Error_UserGuideNotFound);
    /// <summary>
    /// The Messages_Info_ keys confirm results such as CertificateSaved or PublicKeySaved. Their
    /// text is the full identifier, including the Info_ part.
    /// </summary>
    public const string Messages_Info_CertificateDelete = nameof(Messages_Info_CertificateDelete);
    public const string Messages_Info_CertificateImportSuccess = nameof(Messages_Info_CertificateImportSuccess);
    public const string Messages_Info_CertificateRegistration = nameof(Messages_Info_CertificateRegistration);
    public const string Messages_Info_CertificateSaved = nameof(Messages_Info_CertificateSaved);
    public const string Messages_Info_CertificateUnregister = nameof(Messages_Info_CertificateUnregister);
    public const string Messages_Info_DiagnosticsAttachmentsSaved = nameof(Messages_Info_DiagnosticsAttachmentsSaved);
    public const string Messages_Info_DiagnosticsSaved = nameof(Messages_Info_DiagnosticsSaved);

    /// <summary>
    /// KeyImportSuccess and KeyTestSuccess each match an error key of the same stem,
    /// KeyImportFailed and KeyTestFailed. PinObjectChangeSuccess and PinObjectInitSuccess match the
    /// PinObject error keys in the same way.
    /// </summary>
    public const string Messages_Info_KeyImportSuccess = nameof(Messages_Info_KeyImportSuccess);
    public const string Messages_Info_KeyTestSuccess = nameof(Messages_Info_KeyTestSuccess);
    public const string Messages_Info_PinObjectChangeSuccess = nameof(Messages_Info_PinObjectChangeSuccess);
    public const string Messages_Info_PinObjectInitSuccess = nameof(Messages_Info_PinObjectInitSuccess);
    public const string Messages_Info_PublicKeySaved = nameof(Messages_Info_PublicKeySaved);
    public const string Messages_Info_SetKeyDefaultSuccess = nameof(Messages_Info_SetKeyDefaultSuccess);
    public const string Messages_Info_UnsetKeyDefaultSuccess = nameof(Messages_Info_UnsetKeyDefaultSuccess);
    /// <summary>
    /// Messages_Question_ keys cover a delete confirmation for certificates and for keys, an
    /// invalid password during key import, a repeated PIN object change and the unblock permission
    /// case.
    /// </summary>
    public const string Messages_Question_CertificateDelete = nameof(Messages_Question_CertificateDelete);
    public const string Messages_Question_KeyDelete = nameof(Messages_Question_KeyDelete);
    public const string Messages_Question_KeyImport_InvalidPassword = nameof(Messages_Question_KeyImport_InvalidPassword);
    public const string Messages_Question_PinObjectChangeRepeat = nameof(Messages_Question_PinObjectChangeRepeat);
    public const string Messages_Question_UnblockPermissionObjectValid = nameof(Messages_Question_UnblockPermissionObjectValid);
    /// <summary>
    /// PinDetailViewModel_Command_ pairs each command with a _Tooltip key, as the View groups do,
    /// but it uses the ViewModel prefix. Its ChangePinObject key is
    /// "PinDetailViewModel_Command_ChangePinObject".
    /// </summary>
    public const string PinDetailViewModel_Command_ChangePinObject = nameof(PinDetailViewModel_Command_ChangePinObject);
    public const string PinDetailViewModel_Command_ChangePinObject_Tooltip = nameof(PinDetailViewModel_Command_ChangePinObject_Tooltip);
    public const string PinDetailViewModel_Command_InitPinObject = nameof(PinDetailViewModel_Command_InitPinObject);
    public const string PinDetailViewModel_Command_InitPinObject_Tooltip = nameof(PinDetailViewModel_Command_InitPinObject_Tooltip);
    public const string PinDetailViewModel_Command_RemoteUnblock = nameof(PinDetailViewModel_Command_RemoteUnblock);
    public const string PinDetailViewModel_Command_RemoteUnblock_Tooltip = nameof(PinDetailViewModel_Command_RemoteUnblock_Tooltip);
    public const string PinDetailViewModel_Command_UnblockPinObject = nameof(PinDetailViewModel_Command_UnblockPinObject);
    public const string PinDetailViewModel_Command_UnblockPinObject_Tooltip = nameof(PinDetailViewModel_Command_UnblockPinObject_Tooltip);
    /// <summary>
    /// PinInfoText_ endings are in capitals except AdminKey. PUK_EOP adds a second part to PUK, so
    /// "PinDetailViewModel_PinInfoText_PUK" and "PinDetailViewModel_PinInfoText_PUK_EOP" are two
    /// keys.
    /// </summary>
    public const string PinDetailViewModel_PinInfoText_AdminKey = nameof(PinDetailViewModel_PinInfoText_AdminKey);
    public const string PinDetailViewModel_PinInfoText_DOK = nameof(PinDetailViewModel_PinInfoText_DOK);
    public const string PinDetailViewModel_PinInfoText_IOK = nameof(PinDetailViewModel_PinInfoText_IOK);
    public const string PinDetailViewModel_PinInfoText_PIN = nameof(PinDetailViewModel_PinInfoText_PIN);
    public const string PinDetailViewModel_PinInfoText_PUK = nameof(PinDetailViewModel_PinInfoText_PUK);
    public const string PinDetailViewModel_PinInfoText_PUK_EOP = nameof(PinDetailViewModel_PinInfoText_PUK_EOP);
    public const string PinDetailViewModel_PinInfoText_QPIN = nameof(PinDetailViewModel_PinInfoText_QPIN);
    /// <summary>
    /// PinDetailViewModel_PinInfo_ has Length, Name, RemainingAttempts and State. These endings are
    /// not the same text as the CardDetailView_PinInfoGrid_ColumnHeader_ endings above.
    /// </summary>
    public const string PinDetailViewModel_PinInfo_Length = nameof(PinDetailViewModel_PinInfo_Length);
    public const string PinDetailViewModel_PinInfo_Name = nameof(PinDetailViewModel_PinInfo_Name);
    public const string PinDetailViewModel_PinInfo_RemainingAttempts = nameof(PinDetailViewModel_PinInfo_RemainingAttempts);
    public const string PinDetailViewModel_PinInfo_State = nameof(PinDetailViewModel_PinInfo_State);
    /// <summary>
    /// PinInfo_ keys come in a FirstForm and a SecondForm for AdminKey and a SecondForm only for
    /// NamedPin. The form word is part of each key.
    /// </summary>
    public const string PinInfo_AdminKey_FirstForm = nameof(PinInfo_AdminKey_FirstForm);
    public const string PinInfo_AdminKey_SecondForm = nameof(PinInfo_AdminKey_SecondForm);
    public const string PinInfo_NamedPin_SecondForm = nameof(PinInfo_NamedPin_SecondForm);
    /// <summary>
    /// PinTextService_PinVisualInfo_ keys spell Notknown with a lower-case k, and nameof keeps it,
    /// so the text is "PinTextService_PinVisualInfo_PinAttempts_Notknown". A separate
    /// PinState_Unknown key is declared below alongside PinState_Notknown.
    /// </summary>
    public const string PinTextService_PinVisualInfo_PinAttempts_Notknown = nameof(PinTextService_PinVisualInfo_PinAttempts_Notknown);
    public const string PinTextService_PinVisualInfo_PinLength_Notknown = nameof(PinTextService_PinVisualInfo_PinLength_Notknown);
    /// <summary>
    /// Blocked, Uninitialized and Valid each have three keys: the plain state, _ActionName and
    /// _StateLong. Notknown, Unchanged and Unknown have only the plain state key.
    /// </summary>
    public const string PinTextService_PinVisualInfo_PinState_Blocked = nameof(PinTextService_PinVisualInfo_PinState_Blocked);
    public const string PinTextService_PinVisualInfo_PinState_Blocked_ActionName = nameof(PinTextService_PinVisualInfo_PinState_Blocked_ActionName);
    public const string PinTextService_PinVisualInfo_PinState_Blocked_StateLong = nameof(PinTextService_PinVisualInfo_PinState_Blocked_StateLong);
    public const string PinTextService_PinVisualInfo_PinState_Notknown = nameof(PinTextService_PinVisualInfo_PinState_Notknown);
    public const string PinTextService_PinVisualInfo_PinState_Unchanged = nameof(PinTextService_PinVisualInfo_PinState_Unchanged);
    public const string PinTextService_PinVisualInfo_PinState_Uninitialized = nameof(PinTextService_PinVisualInfo_PinState_Uninitialized);
    /// <summary>
    /// The Uninitialized keys spread over two declarations here. Splitting a long declaration over
    /// two lines leaves the key text whole, for example
    /// "PinTextService_PinVisualInfo_PinState_Uninitialized_StateLong".
    /// </summary>
    public const string PinTextService_PinVisualInfo_PinState_Uninitialized_ActionName = nameof(PinTextService_PinVisualInfo_PinState_Uninitialized_ActionName);

    public const string PinTextService_PinVisualInfo_PinState_Uninitialized_StateLong =
        nameof(PinTextService_PinVisualInfo_PinState_Uninitialized_StateLong);

    public const string PinTextService_PinVisualInfo_PinState_Unknown = nameof(PinTextService_PinVisualInfo_PinState_Unknown);
    public const string PinTextService_PinVisualInfo_PinState_Valid = nameof(PinTextService_PinVisualInfo_PinState_Valid);
    public const string PinTextService_PinVisualInfo_PinState_Valid_ActionName = nameof(PinTextService_PinVisualInfo_PinState_Valid_ActionName);
    public const string PinTextService_PinVisualInfo_PinState_Valid_StateLong = nameof(PinTextService_PinVisualInfo_PinState_Valid_StateLong);
    /// <summary>
    /// TryLimit has a plain key and _Blocked and _Remaining variants. All three sit directly under
    /// PinVisualInfo_ without a PinState_ part.
    /// </summary>
    public const string PinTextService_PinVisualInfo_TryLimit = nameof(PinTextService_PinVisualInfo_TryLimit);
    public const string PinTextService_PinVisualInfo_TryLimit_Blocked = nameof(PinTextService_PinVisualInfo_TryLimit_Blocked);
    public const string PinTextService_PinVisualInfo_TryLimit_Remaining = nameof(PinTextService_PinVisualInfo_TryLimit_Remaining);

    /// <summary>
    /// ProgressIndicator_ keys name operations such as CertificateImport or KeyTest. DefaultMessage
    /// and ReadingCardInfo are two further keys in the same group.
    /// </summary>
    public const string ProgressIndicator_CertificateDelete = nameof(ProgressIndicator_CertificateDelete);
    public const string ProgressIndicator_CertificateImport = nameof(ProgressIndicator_CertificateImport);
    public const string ProgressIndicator_CollectingDiagnosticInfo = nameof(ProgressIndicator_CollectingDiagnosticInfo);
    public const string ProgressIndicator_DefaultMessage = nameof(ProgressIndicator_DefaultMessage);
    public const string ProgressIndicator_KeyDelete = nameof(ProgressIndicator_KeyDelete);
    public const string ProgressIndicator_KeyImport = nameof(ProgressIndicator_KeyImport);
    public const string ProgressIndicator_KeyTest = nameof(ProgressIndicator_KeyTest);
    public const string ProgressIndicator_PinObjectChange = nameof(ProgressIndicator_PinObjectChange);
    public const string ProgressIndicator_PinObjectInit = nameof(ProgressIndicator_PinObjectInit);
    public const string ProgressIndicator_ReadingCardInfo = nameof(ProgressIndicator_ReadingCardInfo);
    public const string ProgressIndicator_SetKeyDefault = nameof(ProgressIndicator_SetKeyDefault);
    public const string ProgressIndicator_UnsetKeyDefault = nameof(ProgressIndicator_UnsetKeyDefault);

    /// <summary>
    /// ProIdPinIssueResolveTask_ has four action text keys. ChangePinObject appears here but not in
    /// the EopV1 or EopV2 groups.
    /// </summary>
    public const string ProIdPinIssueResolveTask_ActionText_ChangePinObject = nameof(ProIdPinIssueResolveTask_ActionText_ChangePinObject);
    public const string ProIdPinIssueResolveTask_ActionText_InitializePinObject = nameof(ProIdPinIssueResolveTask_ActionText_InitializePinObject);
    public const string ProIdPinIssueResolveTask_ActionText_UnblockOneByOne = nameof(ProIdPinIssueResolveTask_ActionText_UnblockOneByOne);
    public const string ProIdPinIssueResolveTask_ActionText_UnblockPinObject = nameof(ProIdPinIssueResolveTask_ActionText_UnblockPinObject);
    /// <summary>
    /// The ProId PinMap keys run from 01 to 12 in the same two-digit form, so the last is
    /// "ProIdPinIssueResolveTask_PinMap_12".
    /// </summary>
    public const string ProIdPinIssueResolveTask_PinMap_01 = nameof(ProIdPinIssueResolveTask_PinMap_01);
    public const string ProIdPinIssueResolveTask_PinMap_02 = nameof(ProIdPinIssueResolveTask_PinMap_02);
    public const string ProIdPinIssueResolveTask_PinMap_03 = nameof(ProIdPinIssueResolveTask_PinMap_03);
    public const string ProIdPinIssueResolveTask_PinMap_04 = nameof(ProIdPinIssueResolveTask_PinMap_04);
    public const string ProIdPinIssueResolveTask_PinMap_05 = nameof(ProIdPinIssueResolveTask_PinMap_05);
    public const string ProIdPinIssueResolveTask_PinMap_06 = nameof(ProIdPinIssueResolveTask_PinMap_06);
    public const string ProIdPinIssueResolveTask_PinMap_07 = nameof(ProIdPinIssueResolveTask_PinMap_07);
    public const string ProIdPinIssueResolveTask_PinMap_08 = nameof(ProIdPinIssueResolveTask_PinMap_08);
    public const string ProIdPinIssueResolveTask_PinMap_09 = nameof(ProIdPinIssueResolveTask_PinMap_09);
    public const string ProIdPinIssueResolveTask_PinMap_10 = nameof(ProIdPinIssueResolveTask_PinMap_10);
    public const string ProIdPinIssueResolveTask_PinMap_11 = nameof(ProIdPinIssueResolveTask_PinMap_11);
    public const string ProIdPinIssueResolveTask_PinMap_12 = nameof(ProIdPinIssueResolveTask_PinMap_12);
    /// <summary>
    /// ReaderDetailViewModel_ has CardValidation_ keys (CardReadError, MoreInfoNeeded,
    /// UnknownCard), ReaderInfo_ keys and a ViewTitle.
    /// </summary>
    public const string ReaderDetailViewModel_CardValidation_CardReadError = nameof(ReaderDetailViewModel_CardValidation_CardReadError);
    public const string ReaderDetailViewModel_CardValidation_MoreInfoNeeded = nameof(ReaderDetailViewModel_CardValidation_MoreInfoNeeded);
    public const string ReaderDetailViewModel_CardValidation_UnknownCard = nameof(ReaderDetailViewModel_CardValidation_UnknownCard);
    public const string ReaderDetailViewModel_ReaderInfo_CardNotInserted = nameof(ReaderDetailViewModel_ReaderInfo_CardNotInserted);
    public const string ReaderDetailViewModel_ReaderInfo_NotDetected = nameof(ReaderDetailViewModel_ReaderInfo_NotDetected);
    public const string ReaderDetailViewModel_ReaderInfo_WithKeyPad = nameof(ReaderDetailViewModel_ReaderInfo_WithKeyPad);
    public const string ReaderDetailViewModel_ViewTitle = nameof(ReaderDetailViewModel_ViewTitle);
    /// <summary>
    /// ReaderDetailView_ReaderInfo_ holds seven field keys, from CardIdentifier to VendorType.
    /// ReaderInfo_ under the View prefix is a separate group from ReaderInfo_ under the ViewModel
    /// prefix above.
    /// </summary>
    public const string ReaderDetailView_ReaderInfo_CardIdentifier = nameof(ReaderDetailView_ReaderInfo_CardIdentifier);
    public const string ReaderDetailView_ReaderInfo_CardName = nameof(ReaderDetailView_ReaderInfo_CardName);
    public const string ReaderDetailView_ReaderInfo_CommunicationType = nameof(ReaderDetailView_ReaderInfo_CommunicationType);
    public const string ReaderDetailView_ReaderInfo_ConnectedThrough = nameof(ReaderDetailView_ReaderInfo_ConnectedThrough);
    public const string ReaderDetailView_ReaderInfo_ReaderName = nameof(ReaderDetailView_ReaderInfo_ReaderName);
    public const string ReaderDetailView_ReaderInfo_VendorName = nameof(ReaderDetailView_ReaderInfo_VendorName);
    public const string ReaderDetailView_ReaderInfo_VendorType = nameof(ReaderDetailView_ReaderInfo_VendorType);
    /// <summary>
    /// ReaderIssueResolveTask_ has four card or reader condition keys and two TreeRefreshState_
    /// keys, GeneralError and UserCanceled. The sub-prefix separates the two kinds.
    /// </summary>
    public const string ReaderIssueResolveTask_CardNotFound = nameof(ReaderIssueResolveTask_CardNotFound);
    public const string ReaderIssueResolveTask_CardNotSupported = nameof(ReaderIssueResolveTask_CardNotSupported);
    public const string ReaderIssueResolveTask_CardReaderNotFound = nameof(ReaderIssueResolveTask_CardReaderNotFound);
    public const string ReaderIssueResolveTask_CardReadError = nameof(ReaderIssueResolveTask_CardReadError);
    public const string ReaderIssueResolveTask_TreeRefreshState_GeneralError = nameof(ReaderIssueResolveTask_TreeRefreshState_GeneralError);
    public const string ReaderIssueResolveTask_TreeRefreshState_UserCanceled = nameof(ReaderIssueResolveTask_TreeRefreshState_UserCanceled);
    /// <summary>
    /// RemoteUnblockPinViewModel_ has two keys, ContactPerson and InstructionText. The
    /// RemoteUnblockPinView_ keys that follow are a separate group with the shorter prefix.
    /// </summary>
    public const string RemoteUnblockPinViewModel_ContactPerson = nameof(RemoteUnblockPinViewModel_ContactPerson);
    public const string RemoteUnblockPinViewModel_InstructionText = nameof(RemoteUnblockPinViewModel_InstructionText);
    public const string RemoteUnblockPinView_BusyDialogMessage = nameof(RemoteUnblockPinView_BusyDialogMessage);
    public const string RemoteUnblockPinView_Button_Generate_Invitation = nameof(RemoteUnblockPinView_Button_Generate_Invitation);
    /// <summary>
    /// RemoteUnblockPinView_DialogWindow_ keys report a GenerateChallengeError, three
    /// UnblockPinError_ cases and UnblockPinOk.
    /// </summary>
    public const string RemoteUnblockPinView_DialogWindow_GenerateChallengeError = nameof(RemoteUnblockPinView_DialogWindow_GenerateChallengeError);

    /// <summary>
    /// The UnblockPinError_ endings are Blocked, Timeout and WrongEntry. Each is declared over two
    /// lines, and each value is still the full identifier.
    /// </summary>
    public const string RemoteUnblockPinView_DialogWindow_UnblockPinError_Blocked =
        nameof(RemoteUnblockPinView_DialogWindow_UnblockPinError_Blocked);

    public const string RemoteUnblockPinView_DialogWindow_UnblockPinError_Timeout =
        nameof(RemoteUnblockPinView_DialogWindow_UnblockPinError_Timeout);

    public const string RemoteUnblockPinView_DialogWindow_UnblockPinError_WrongEntry =
        nameof(RemoteUnblockPinView_DialogWindow_UnblockPinError_WrongEntry);

    public const string RemoteUnblockPinView_DialogWindow_UnblockPinOk = nameof(RemoteUnblockPinView_DialogWindow_UnblockPinOk);
    /// <summary>
    /// InstructionText1 and InstructionText2 are followed by three Label_ keys: CardInvitation,
    /// CardNumber and Response. Button_Generate_Invitation, above, is the only Button_ key in this
    /// group.
    /// </summary>
    public const string RemoteUnblockPinView_InstructionText1 = nameof(RemoteUnblockPinView_InstructionText1);
    public const string RemoteUnblockPinView_InstructionText2 = nameof(RemoteUnblockPinView_InstructionText2);
    public const string RemoteUnblockPinView_Label_CardInvitation = nameof(RemoteUnblockPinView_Label_CardInvitation);
    public const string RemoteUnblockPinView_Label_CardNumber = nameof(RemoteUnblockPinView_Label_CardNumber);
    public const string RemoteUnblockPinView_Label_Response = nameof(RemoteUnblockPinView_Label_Response);
    public const string RemoteUnblockPinView_Title = nameof(RemoteUnblockPinView_Title);
    /// <summary>
    /// ReportDiagnosticsView_ keys cover a button, checkboxes, dialog messages, watermarks,
    /// tooltips, help text and a title, each marked by its own sub-part.
    /// </summary>
    public const string ReportDiagnosticsView_Button_Send = nameof(ReportDiagnosticsView_Button_Send);
    /// <summary>
    /// The CheckboxAttachFile keys use one-digit suffixes 1 to 4, while the PinMap keys use two
    /// digits. The text for the third is therefore "ReportDiagnosticsView_CheckboxAttachFile3".
    /// </summary>
    public const string ReportDiagnosticsView_CheckboxAttachFile1 = nameof(ReportDiagnosticsView_CheckboxAttachFile1);
    public const string ReportDiagnosticsView_CheckboxAttachFile2 = nameof(ReportDiagnosticsView_CheckboxAttachFile2);
    public const string ReportDiagnosticsView_CheckboxAttachFile3 = nameof(ReportDiagnosticsView_CheckboxAttachFile3);
    public const string ReportDiagnosticsView_CheckboxAttachFile4 = nameof(ReportDiagnosticsView_CheckboxAttachFile4);
    /// <summary>
    /// Checkbox_AgreeWithPersonalDataProcessing has an underscore after Checkbox, and the
    /// CheckboxAttachFile keys do not. The key text follows each identifier exactly.
    /// </summary>
    public const string ReportDiagnosticsView_Checkbox_AgreeWithPersonalDataProcessing = nameof(ReportDiagnosticsView_Checkbox_AgreeWithPersonalDataProcessing);
    /// <summary>
    /// The DialogWindow_ keys include SendDiagnosticsError and SendDiagnosticsError2 as two
    /// independent keys, along with a success key and two file-related error keys.
    /// </summary>
    public const string ReportDiagnosticsView_DialogWindow_FileNotFound = nameof(ReportDiagnosticsView_DialogWindow_FileNotFound);
    public const string ReportDiagnosticsView_DialogWindow_OpeningFileError = nameof(ReportDiagnosticsView_DialogWindow_OpeningFileError);
    public const string ReportDiagnosticsView_DialogWindow_SendDiagnosticsError = nameof(ReportDiagnosticsView_DialogWindow_SendDiagnosticsError);
    public const string ReportDiagnosticsView_DialogWindow_SendDiagnosticsError2 = nameof(ReportDiagnosticsView_DialogWindow_SendDiagnosticsError2);
    public const string ReportDiagnosticsView_DialogWindow_SendDiagnosticsSuccess = nameof(ReportDiagnosticsView_DialogWindow_SendDiagnosticsSuccess);
    public const string ReportDiagnosticsView_TextBlock_Help = nameof(ReportDiagnosticsView_TextBlock_Help);
    /// <summary>
    /// The TextboxWatermark_ keys name five input fields: DescribeProblem, Email, Name, Phone and
    /// Surname.
    /// </summary>
    public const string ReportDiagnosticsView_TextboxWatermark_DescribeProblem = nameof(ReportDiagnosticsView_TextboxWatermark_DescribeProblem);
    public const string ReportDiagnosticsView_TextboxWatermark_Email = nameof(ReportDiagnosticsView_TextboxWatermark_Email);
    public const string ReportDiagnosticsView_TextboxWatermark_Name = nameof(ReportDiagnosticsView_TextboxWatermark_Name);
    public const string ReportDiagnosticsView_TextboxWatermark_Phone = nameof(ReportDiagnosticsView_TextboxWatermark_Phone);
    public const string ReportDiagnosticsView_TextboxWatermark_Surname = nameof(ReportDiagnosticsView_TextboxWatermark_Surname);
    public const string ReportDiagnosticsView_Title = nameof(ReportDiagnosticsView_Title);
    /// <summary>
    /// The Tooltip_ keys cover the same fields, with Email and Phone split into numbered pairs:
    /// Email1 and Email2, Phone1 and Phone2.
    /// </summary>
    public const string ReportDiagnosticsView_Tooltip_Description = nameof(ReportDiagnosticsView_Tooltip_Description);
    public const string ReportDiagnosticsView_Tooltip_Email1 = nameof(ReportDiagnosticsView_Tooltip_Email1);
    public const string ReportDiagnosticsView_Tooltip_Email2 = nameof(ReportDiagnosticsView_Tooltip_Email2);
    public const string ReportDiagnosticsView_Tooltip_Name = nameof(ReportDiagnosticsView_Tooltip_Name);
    public const string ReportDiagnosticsView_Tooltip_Phone1 = nameof(ReportDiagnosticsView_Tooltip_Phone1);
    public const string ReportDiagnosticsView_Tooltip_Phone2 = nameof(ReportDiagnosticsView_Tooltip_Phone2);
    public const string ReportDiagnosticsView_Tooltip_Surname = nameof(ReportDiagnosticsView_Tooltip_Surname);
    /// <summary>
    /// StartupContentView_ has a Button_Refresh key and a Tooltip_ReadInfoFromCards key.
    /// </summary>
    public const string StartupContentView_Button_Refresh = nameof(StartupContentView_Button_Refresh);
    public const string StartupContentView_Tooltip_ReadInfoFromCards = nameof(StartupContentView_Tooltip_ReadInfoFromCards);
    /// <summary>
    /// UnblockPinViewModel_ covers both an unblock flow and an initialize flow. Command_,
    /// InstructionText1_ and ViewTitle_ keys each come in Unblock and Initialize forms.
    /// </summary>
    public const string UnblockPinViewModel_AttemptsRemainingText = nameof(UnblockPinViewModel_AttemptsRemainingText);
    public const string UnblockPinViewModel_Command_Initialize = nameof(UnblockPinViewModel_Command_Initialize);
    public const string UnblockPinViewModel_Command_Unblock = nameof(UnblockPinViewModel_Command_Unblock);
    /// <summary>
    /// The InstructionText keys are numbered 1 to 3. Number 1 varies by target (PinObject, PUK,
    /// QPIN) or Unblock; numbers 2 and 3 vary by Init or Unblock and by reader type, and number 2
    /// exists only for PinPadReader.
    /// </summary>
    public const string UnblockPinViewModel_InstructionText1_Init_PinObject = nameof(UnblockPinViewModel_InstructionText1_Init_PinObject);
    public const string UnblockPinViewModel_InstructionText1_Init_PUK = nameof(UnblockPinViewModel_InstructionText1_Init_PUK);
    public const string UnblockPinViewModel_InstructionText1_Init_QPIN = nameof(UnblockPinViewModel_InstructionText1_Init_QPIN);
    public const string UnblockPinViewModel_InstructionText1_Unblock = nameof(UnblockPinViewModel_InstructionText1_Unblock);
    public const string UnblockPinViewModel_InstructionText2_Init_PinPadReader = nameof(UnblockPinViewModel_InstructionText2_Init_PinPadReader);
    public const string UnblockPinViewModel_InstructionText2_Unblock_PinPadReader = nameof(UnblockPinViewModel_InstructionText2_Unblock_PinPadReader);
    public const string UnblockPinViewModel_InstructionText3_Init_CommonReader = nameof(UnblockPinViewModel_InstructionText3_Init_CommonReader);
    public const string UnblockPinViewModel_InstructionText3_Init_PinPadReader = nameof(UnblockPinViewModel_InstructionText3_Init_PinPadReader);
    public const string UnblockPinViewModel_InstructionText3_Unblock_CommonReader = nameof(UnblockPinViewModel_InstructionText3_Unblock_CommonReader);
    public const string UnblockPinViewModel_InstructionText3_Unblock_PinPadReader = nameof(UnblockPinViewModel_InstructionText3_Unblock_PinPadReader);
    /// <summary>
    /// UnblockPinViewModel_NewPin2Label has the same ending as ChangePinViewModel_NewPin2Label, but
    /// the prefix makes it a separate key.
    /// </summary>
    public const string UnblockPinViewModel_NewPin2Label = nameof(UnblockPinViewModel_NewPin2Label);
    public const string UnblockPinViewModel_ViewTitle_Initialize = nameof(UnblockPinViewModel_ViewTitle_Initialize);
    public const string UnblockPinViewModel_ViewTitle_Unblock = nameof(UnblockPinViewModel_ViewTitle_Unblock);
    /// <summary>
    /// UserPreferencesView_ has two checkbox keys, LogDetailedOperatingRecords and
    /// LogOperatingRecords, and a Title key.
    /// </summary>
    public const string UserPreferencesView_Checkbox_LogDetailedOperatingRecords = nameof(UserPreferencesView_Checkbox_LogDetailedOperatingRecords);
    public const string UserPreferencesView_Checkbox_LogOperatingRecords = nameof(UserPreferencesView_Checkbox_LogOperatingRecords);
    public const string UserPreferencesView_Title = nameof(UserPreferencesView_Title);
    /// <summary>
    /// Validation_ keys cover an empty cryptogram text, two values that are not equal, and a value
    /// that is too long or too short.
    /// </summary>
    public const string Validation_CryptogramText_ValueEmpty = nameof(Validation_CryptogramText_ValueEmpty);
    public const string Validation_ValuesNotEquals = nameof(Validation_ValuesNotEquals);
    public const string Validation_ValueTooLong = nameof(Validation_ValueTooLong);
    public const string Validation_ValueTooShort = nameof(Validation_ValueTooShort);

    /// <summary>
    /// ViewModelsAutoMapperProfile_MenuItem_AdministrationKey is the only key with this prefix. Its
    /// text is the full identifier.
    /// </summary>
    public const string ViewModelsAutoMapperProfile_MenuItem_AdministrationKey = nameof(ViewModelsAutoMapperProfile_MenuItem_AdministrationKey);

    /// <summary>
    /// The remaining keys mostly drop the owner prefix and use short names in mixed case. nameof
    /// still gives each identifier's exact spelling, so "EnterCodeOnReaderKeypad" is the key for
    /// the first one.
    /// </summary>
    public const string EnterCodeOnReaderKeypad = nameof(EnterCodeOnReaderKeypad);
    public const string NumberOfAttempts = nameof(NumberOfAttempts);
    public const string LastAttemptRemaining = nameof(LastAttemptRemaining);
    /// <summary>
    /// This value is written as a literal, not produced by nameof, so it does not follow a rename
    /// of the constant. Its text is "Unknown " with a trailing space, and that space is part of the
    /// key. An identifier cannot contain a space, so no nameof-based key in this class can equal
    /// it.
    /// </summary>
    public const string Unknown = "Unknown ";
    public const string Verification = nameof(Verification);
    public const string Current = nameof(Current);
    public const string Change = nameof(Change);
    public const string New = nameof(New);
    public const string Unlocking = nameof(Unlocking);
    /// <summary>
    /// again is written in lower case, so its key text is "again". Case is kept by nameof, and the
    /// key is a different string from any capitalized spelling.
    /// </summary>
    public const string again = nameof(again);
    public const string Incorrect = nameof(Incorrect);
    public const string NewEnteredValues_doNotMatch = nameof(NewEnteredValues_doNotMatch);
    public const string EnteredValueIsTooShortLong = nameof(EnteredValueIsTooShortLong);
    /// <summary>
    /// UNBLOCK_PIN_OBJECT is written in capitals with underscores, and its key text is exactly
    /// "UNBLOCK_PIN_OBJECT".
    /// </summary>
    public const string UNBLOCK_PIN_OBJECT = nameof(UNBLOCK_PIN_OBJECT);
    public const string Error = nameof(Error);
    /// <summary>
    /// set is only a contextual keyword in C#, so it is a legal identifier here, and nameof gives
    /// the text "set".
    /// </summary>
    public const string set = nameof(set);
    public const string unlock = nameof(unlock);
    /// <summary>
    /// Like Unknown, this is a literal and not nameof. Its text is "unlocked " with a trailing
    /// space, and a rename of the constant leaves that text unchanged.
    /// </summary>
    public const string unlocked = "unlocked ";
    public const string is_set = nameof(is_set);
    /// <summary>
    /// The trailing underscore belongs to the identifier, so the key text is "Value_couldNotBe_"
    /// with the underscore at the end.
    /// </summary>
    public const string Value_couldNotBe_ = nameof(Value_couldNotBe_);
    public const string Settings = nameof(Settings);
    /// <summary>
    /// nextActionQuestion and the camel-case keys after it keep their lower-case first letter in
    /// the key text, for example "unlockResultMessage".
    /// </summary>
    public const string nextActionQuestion = nameof(nextActionQuestion);
    public const string unlockResultMessage = nameof(unlockResultMessage);
    public const string unlockFailedMessage = nameof(unlockFailedMessage);
    /// <summary>
    /// RemainingNumberOfAttemptsForEntry and NumberOfAttempts share words but are two distinct
    /// keys. LastAttemptRemaining, above, is a third, separate key.
    /// </summary>
    public const string RemainingNumberOfAttemptsForEntry = nameof(RemainingNumberOfAttemptsForEntry);
    public const string unlockFailedRetryQuestion = nameof(unlockFailedRetryQuestion);
    public const string blockedDuringUnblockingMessage = nameof(blockedDuringUnblockingMessage);
    /// <summary>
    /// IOKblocked and DOKblocked join the capitals directly to a lower-case word, and the texts are
    /// exactly "IOKblocked" and "DOKblocked".
    /// </summary>
    public const string IOKblocked = nameof(IOKblocked);
    public const string DOKblocked = nameof(DOKblocked);
    public const string blockedCannotUnlockedCardNoLongerUsed = nameof(blockedCannotUnlockedCardNoLongerUsed);
    public const string unblockPinWithPinPadReaderError = nameof(unblockPinWithPinPadReaderError);

    /// <summary>
    /// CardActionService_ExceptionMessage1 to 3 use single-digit suffixes, so each key ends in its
    /// digit, for example "CardActionService_ExceptionMessage2".
    /// </summary>
    public const string CardActionService_ExceptionMessage1 = nameof(CardActionService_ExceptionMessage1);
    public const string CardActionService_ExceptionMessage2 = nameof(CardActionService_ExceptionMessage2);
    public const string CardActionService_ExceptionMessage3 = nameof(CardActionService_ExceptionMessage3);
    /// <summary>
    /// FilesWithPrivateKey is the last key. Like most keys in the tail group it has no prefix, and
    /// its text equals its identifier.
    /// </summary>
    public const string FilesWithPrivateKey = nameof(FilesWithPrivateKey);
}
