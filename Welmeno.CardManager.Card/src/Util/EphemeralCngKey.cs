/*
 * Creates an unnamed, so ephemeral, CNG key in the Microsoft software key storage provider, with
 * plaintext export, all usages and no UI protection. For RSA, the requested bit length is passed
 * as the "Length" property; other algorithms do not use keyLength.
 */
using System.Security.Cryptography;

namespace Welmeno.CardManager.Card.Util;

//******************************************************************************

internal class EphemeralCngKey
{
  internal static CngKey Create(CngAlgorithm keyAlgorithm, uint keyLength)
  {
    var creationParameters = new CngKeyCreationParameters();
    if (keyAlgorithm == CngAlgorithm.Rsa)
    {
      creationParameters.Parameters.Add(new CngProperty("Length", BitConverter.GetBytes(keyLength), CngPropertyOptions.None));
    }
    creationParameters.ExportPolicy = CngExportPolicies.AllowPlaintextExport;
    creationParameters.KeyCreationOptions = CngKeyCreationOptions.None;
    creationParameters.KeyUsage = CngKeyUsages.AllUsages;
    creationParameters.Provider = CngProvider.MicrosoftSoftwareKeyStorageProvider;
    creationParameters.UIPolicy = new CngUIPolicy(CngUIProtectionLevels.None);
    return CngKey.Create(keyAlgorithm, null, creationParameters);
  } // Create
} // EphemeralCngKey

//******************************************************************************
