/*
 * Classifies a smart card from the name reported for it, its card module name and its reader name.
 * GetFamily gives a broad family and GetType a specific model. Both first test the card name with
 * case-insensitive rules, and fall back to reader-name keywords only when no name rule matched and
 * the module name contains "msclmd". Null inputs are skipped, and a card matching no rule comes
 * back as Unknown.
 */
using Welmeno.CardManager.Card.Info;

namespace Welmeno.CardManager.Card.Util;

//******************************************************************************

internal static class DetectCard
{
  /// <summary>
  /// Prefix tests run in order and the first match wins; names starting with "ProID+" and with "KB
  /// QSCD" both land in the ProIdPlus family.
  /// </summary>
  internal static CardFamily GetFamily(string cardName, string cardModuleName, string readerName)
  {
    var cardFamily = CardFamily.Unknown;

    if (cardName != null)
    {
      if (cardName.StartsWith("eOP CZE", StringComparison.InvariantCultureIgnoreCase))
      {
        cardFamily = CardFamily.Eop;
      }
      else if (cardName.StartsWith("ProID+", StringComparison.InvariantCultureIgnoreCase))
      {
        cardFamily = CardFamily.ProIdPlus;
      }
      else if (cardName.StartsWith("KB QSCD", StringComparison.InvariantCultureIgnoreCase))
      {
        cardFamily = CardFamily.ProIdPlus;
      }
    }

    // Reached only when the card name matched nothing and both module and reader names are
    // non-null. Example: module "msclmd.dll" with reader "Microsoft Virtual Smart Card 0" gives
    // MsVirtualCard, and a reader containing "Windows" and "Hello" gives MsWindowsHello; the words
    // may appear anywhere and in any case.
    if ((cardFamily == CardFamily.Unknown) &&
          (cardModuleName != null) && (readerName != null) &&
          (0 <= cardModuleName.IndexOf("msclmd", StringComparison.InvariantCultureIgnoreCase)))
    {
      if ((0 <= readerName.IndexOf("Microsoft", StringComparison.InvariantCultureIgnoreCase)) && (0 <= readerName.IndexOf("Virtual", StringComparison.InvariantCultureIgnoreCase)))
      {
        cardFamily = CardFamily.MsVirtualCard;
      }
      else if ((0 <= readerName.IndexOf("Windows", StringComparison.InvariantCultureIgnoreCase)) && (0 <= readerName.IndexOf("Hello", StringComparison.InvariantCultureIgnoreCase)))
      {
        cardFamily = CardFamily.MsWindowsHello;
      }
    }

    return cardFamily;
  }

  /// <summary>
  /// The eOP names need whole case-insensitive equality, so "eOP CZE v2.0" maps to EopV2_IZP001,
  /// while "eOP CZE v2.0 X" stays Unknown here even though GetFamily reports it as Eop.
  /// </summary>
  internal static CardType GetType(string cardName, string cardModuleName, string readerName)
  {
    var cardType = CardType.Unknown;

    if (cardName != null)
    {
      if (string.Compare(cardName, "eOP CZE v1.0", StringComparison.InvariantCultureIgnoreCase) == 0)
      {
        cardType = CardType.EopV1;
      }
      else if (string.Compare(cardName, "eOP CZE v2.0", StringComparison.InvariantCultureIgnoreCase) == 0)
      {
        cardType = CardType.EopV2_IZP001;
      }
      else if (string.Compare(cardName, "eOP CZE v2.1", StringComparison.InvariantCultureIgnoreCase) == 0)
      {
        cardType = CardType.EopV3_ZP008;
      }
      else if (cardName.StartsWith("ProID+Q Seal Client", StringComparison.InvariantCultureIgnoreCase))
      {
        cardType = CardType.ProIdPlusQSeal;
      }
      else if (cardName.StartsWith("ProID+Q Client", StringComparison.InvariantCultureIgnoreCase))
      {
        cardType = CardType.ProIdPlusQ;
      }
      else if (cardName.StartsWith("ProID+NG Client", StringComparison.InvariantCultureIgnoreCase))
      {
        cardType = CardType.ProIdPlusNG;
      }
      else if (cardName.StartsWith("ProID+ Client", StringComparison.InvariantCultureIgnoreCase) ||
        cardName.StartsWith("ProID+ Admin", StringComparison.InvariantCultureIgnoreCase))
      {
        // Both the client and the admin prefixes give the same ProIdPlus type.
        cardType = CardType.ProIdPlus;
      }
      else if (cardName.StartsWith("KB QSCD v1 Client", StringComparison.InvariantCultureIgnoreCase))
      {
        cardType = CardType.KbQscdV1;
      }
    }

    // Same reader fallback as in GetFamily, so the two methods agree on the Microsoft cases.
    if ((cardType == CardType.Unknown) &&
          (cardModuleName != null) && (readerName != null) &&
          (0 <= cardModuleName.IndexOf("msclmd", StringComparison.InvariantCultureIgnoreCase)))
    {
      if ((0 <= readerName.IndexOf("Microsoft", StringComparison.InvariantCultureIgnoreCase)) && (0 <= readerName.IndexOf("Virtual", StringComparison.InvariantCultureIgnoreCase)))
      {
        cardType = CardType.MsVirtualCard;
      }
      else if ((0 <= readerName.IndexOf("Windows", StringComparison.InvariantCultureIgnoreCase)) && (0 <= readerName.IndexOf("Hello", StringComparison.InvariantCultureIgnoreCase)))
      {
        cardType = CardType.MsWindowsHello;
      }
    }

    return cardType;
  }
} // DetectCard

//******************************************************************************
