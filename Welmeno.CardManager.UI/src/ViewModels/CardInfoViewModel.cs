/*
 * Holds the display state of one card node in the navigation tree: its reader, card details,
 * counters, and the pins, keys and CA certificates shown beneath it. Each setter returns early on
 * an unchanged value, comparing strings ordinally and other values with object.Equals. It then
 * raises its own name plus any computed property that reads it: CardInfo and Pins raise ImagePath,
 * the three collections raise Children, and Reader raises Parent. ImagePath chooses between Card
 * and CardError by checking each pin's info through CardInfo.GetIsPinValid. Children joins pins,
 * keys and certificates into a fresh list on every read.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using Welmeno.CardManager.Card.Info;
using Welmeno.CardManager.Extensions;

#endregion

namespace Welmeno.CardManager.ViewModels
{
  /// <summary>
  /// Used to display info about a card node.
  /// </summary>
  public class CardInfoViewModel : ReadOnlyViewModelBase, INavigationTreeViewModel
  {

    #region Interface properties
    
    public string NavigationId
    {
      get { return navigationId; }
      set
      {
        // The comparison is ordinal, so a value that differs only in letter case still counts as a
        // change and raises a notice.
        if (string.Equals(navigationId, value, StringComparison.Ordinal))
          return;
        navigationId = value;
        RaisePropertyChanged("NavigationId");
      }
    }
    
    #endregion    
    
    /// <summary>
    /// Reader info.
    /// </summary>
    public ReaderInfo ReaderInfo
    {
      get { return readerInfo; }
      set
      {
        // object.Equals treats two nulls as equal; otherwise the current value's own Equals
        // decides whether the new value counts as unchanged.
        if (Equals(readerInfo, value))
          return;
        readerInfo = value;
        RaisePropertyChanged("ReaderInfo");
      }
    }

    /// <summary>
    /// Card info.
    /// </summary>
    public CardInfo CardInfo
    {
      get { return cardInfo; }
      set
      {
        if (Equals(cardInfo, value))
          return;
        cardInfo = value;
        // ImagePath is raised as well, because GetImagePath goes through IsValid, which checks the
        // pins against CardInfo.
        RaisePropertyChanged("ImagePath");
        RaisePropertyChanged("CardInfo");
      }
    }

    /// <summary>
    /// Determines if the node is expanded.
    /// </summary>
    public bool IsExpanded
    {
      get { return isExpanded; }
      set
      {
        if (isExpanded == value)
          return;
        isExpanded = value;
        RaisePropertyChanged("IsExpanded");
      }
    }

    /// <summary>
    /// Name of the card reader.
    /// </summary>
    public string Name
    {
      get { return name; }
      set
      {
        if (string.Equals(name, value, StringComparison.Ordinal))
          return;
        name = value;
        RaisePropertyChanged("Name");
      }
    }

    #region INavigationTreeViewModel implementation
    /// <summary>
    /// Parent simply returns Reader, which is why the Reader setter raises both names; a card with
    /// no reader reports a null parent.
    /// </summary>
    public INavigationTreeViewModel Parent => Reader;

    /// <summary>
    /// Rebuilt by GetChildren on every read, so the Pins, Keys and CaCertificates setters raise
    /// Children to have bindings read it again.
    /// </summary>
    public IEnumerable<INavigationTreeViewModel> Children => GetChildren();

    /// <summary>
    /// Card name.
    /// </summary>
    public string CardName
    {
      get
      {
        return cardName;
      }
      set
      {
        if (String.Equals(cardName, value, StringComparison.Ordinal))
          return;
        cardName = value;
        RaisePropertyChanged("CardName");
      }
    }

    /// <summary>
    /// Path to image which should be rendered.
    /// </summary>
    public string ImagePath => GetImagePath();

    public string OverlayImageKey => null;
    
    /// <summary>
    /// Changes no state and only raises ImagePath, so callers can have pin validity re-evaluated
    /// when it changed without going through a setter here.
    /// </summary>
    public void RefreshImage()
    {
      RaisePropertyChanged("ImagePath");
    }
    
    #endregion
    
    /// <summary>
    /// ATR of a card.
    /// </summary>
    public string CardAtr
    {
      get
      {
        return cardAtr;
      }
      set
      {
        if (String.Equals(cardAtr, value, StringComparison.Ordinal))
          return;
        cardAtr = value;
        RaisePropertyChanged("CardAtr");
      }
    }

    /// <summary>
    /// Name of card module.
    /// </summary>
    public string CardModuleName
    {
      get
      {
        return cardModuleName;
      }
      set
      {
        if (String.Equals(cardModuleName, value, StringComparison.Ordinal))
          return;
        cardModuleName = value;
        RaisePropertyChanged("CardModuleName");
      }
    }

    /// <summary>
    /// Card serial number.
    /// </summary>
    public string SerialNumber
    {
      get
      {
        return serialNumber;
      }
      set
      {
        if (String.Equals(serialNumber, value, StringComparison.Ordinal))
          return;
        serialNumber = value;
        RaisePropertyChanged("SerialNumber");
      }
    }

    /// <summary>
    /// Card serial number.
    /// </summary>
    public string FullSerialNumber
    {
      get
      {
        return fullSerialNumber;
      }
      set
      {
        if (String.Equals(fullSerialNumber, value, StringComparison.Ordinal))
          return;
        fullSerialNumber = value;
        RaisePropertyChanged("FullSerialNumber");
      }
    }

    /// <summary>
    /// Card free space.
    /// </summary>
    public uint? FreeSpace
    {
      get
      {
        return freeSpace;
      }
      set
      {
        // The nullable values are compared as boxed objects: null against null returns early,
        // while null against 0 counts as a change.
        if (Equals(freeSpace, value))
          return;
        freeSpace = value;
        RaisePropertyChanged("FreeSpace");
      }
    }

    /// <summary>
    /// Count of free key containers.
    /// </summary>
    public uint? FreeKeyContainers
    {
      get
      {
        return freeKeyContainers;
      }
      set
      {
        if (Equals(freeKeyContainers, value))
          return;
        freeKeyContainers = value;
        RaisePropertyChanged("FreeKeyContainers");
      }
    }

    /// <summary>
    /// Count of total key containers.
    /// </summary>
    public uint? TotalKeyContainers
    {
      get
      {
        return totalKeyContainers;
      }
      set
      {
        if (Equals(totalKeyContainers, value))
          return;
        totalKeyContainers = value;
        RaisePropertyChanged("TotalKeyContainers");
      }
    }

    /// <summary>
    /// Card reader node.
    /// </summary>
    public ReaderInfoViewModel Reader
    {
      get { return reader; }
      set
      {
        if (Equals(reader, value))
          return;
        reader = value;
        // Parent is the same value as Reader, so both names are raised.
        RaisePropertyChanged("Parent");
        RaisePropertyChanged("Reader");
      }
    }

    /// <summary>
    /// All pins.
    /// </summary>
    public IEnumerable<PinInfoViewModel> Pins
    {
      get { return pins; }
      set
      {
        if (Equals(pins, value))
          return;
        pins = value;
        // Pins feeds both Children and, through IsValid, ImagePath, so three notices are needed
        // here. Keys and CaCertificates only feed Children.
        RaisePropertyChanged("Children");
        RaisePropertyChanged("ImagePath");
        RaisePropertyChanged("Pins");
      }
    }

    /// <summary>
    /// All keys.
    /// </summary>
    public IEnumerable<KeyInfoViewModel> Keys
    {
      get { return keys; }
      set
      {
        if (Equals(keys, value))
          return;
        keys = value;
        RaisePropertyChanged("Children");
        RaisePropertyChanged("Keys");
      }
    }

    /// <summary>
    /// All certificates.
    /// </summary>
    public IEnumerable<CaCertificateInfoViewModel> CaCertificates
    {
      get { return caCertificates; }
      set
      {
        if (Equals(caCertificates, value))
          return;
        caCertificates = value;
        RaisePropertyChanged("Children");
        RaisePropertyChanged("CaCertificates");
      }
    }

    /// <summary>
    /// The card is valid when Pins is null or empty, and pins whose PinInfo is null are skipped.
    /// One failing pin makes the whole card invalid. For example, pins with infos {passing, null,
    /// failing} give false, because All stops at the failing one.
    /// </summary>
    private bool IsValid() => Pins == null || Pins.All(p => p.PinInfo == null || CardInfo.GetIsPinValid(p.PinInfo));

    /// <summary>
    /// The result is one of two names only: Card when IsValid passes, CardError otherwise.
    /// </summary>
    private string GetImagePath() => IsValid() ? "Card" : "CardError";
    

    /// <summary>
    /// Builds a new list on every call in a fixed order: pins, then keys, then certificates. Null
    /// collections are skipped, so the result is never null and is empty when all three are null.
    /// </summary>
    private IEnumerable<INavigationTreeViewModel> GetChildren()
    {
      var list = new List<INavigationTreeViewModel>();
      if (Pins != null) list.AddRange(Pins);
      if (Keys != null) list.AddRange(Keys);
      if (CaCertificates != null) list.AddRange(CaCertificates);

      return list.AsEnumerable();
    }

    /// <summary>
    /// Card nodes start expanded until the view collapses them.
    /// </summary>
    private bool isExpanded = true;
    private string navigationId;
    private ReaderInfo readerInfo;
    private CardInfo cardInfo;
    private string name;
    private string cardName;
    private string cardAtr;
    private string cardModuleName;
    private string serialNumber;
    private string fullSerialNumber;
    private uint? freeSpace;
    private uint? freeKeyContainers;
    private uint? totalKeyContainers;
    private ReaderInfoViewModel reader;
    private IEnumerable<PinInfoViewModel> pins;
    private IEnumerable<KeyInfoViewModel> keys;
    private IEnumerable<CaCertificateInfoViewModel> caCertificates;
  }
}
