/*
 * Holds the display state of one reader node, which has no parent and lists its cards as children.
 * Each setter returns early on an unchanged value, compares strings ordinally, and raises its own
 * name. ReaderInfo and ReadCardException also raise ImagePath, because GetImagePath derives the
 * reader icon from both. Cards raises Children as well, since Children is the same collection. The
 * card nodes point back to this object through their Reader property.
 */
#region

using System;
using System.Collections.Generic;
using Welmeno.CardManager.Card.Info;

#endregion

namespace Welmeno.CardManager.ViewModels
{
  /// <summary>
  /// Used to display info about a reader node.
  /// </summary>
  public class ReaderInfoViewModel : ReadOnlyViewModelBase, INavigationTreeViewModel
  {

    #region Interface properties
    
    public string NavigationId
    {
      get { return navigationId; }
      set
      {
        if (string.Equals(navigationId, value, StringComparison.Ordinal))
          return;
        navigationId = value;
        RaisePropertyChanged("NavigationId");
      }
    }
    
    #endregion    
    
    /// <summary>
    /// Reader info object.
    /// </summary>
    public ReaderInfo ReaderInfo
    {
      get { return readerInfo; }
      set
      {
        if (Equals(readerInfo, value))
          return;
        readerInfo = value;
        // ImagePath is raised as well, because GetImagePath reads ReaderInfo.
        RaisePropertyChanged("ImagePath");
        RaisePropertyChanged("ReaderInfo");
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
    /// Name of a selected reader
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
    /// A reader node has no parent; its card nodes report it as their parent through
    /// CardInfoViewModel.Reader.
    /// </summary>
    public INavigationTreeViewModel Parent => null;

    /// <summary>
    /// Children is Cards itself, so it is null until Cards is set; the Cards setter raises Children
    /// for that reason.
    /// </summary>
    public IEnumerable<INavigationTreeViewModel> Children => Cards;

    /// <summary>
    /// Path to image which should be rendered.
    /// </summary>
    public string ImagePath => GetImagePath();

    public string OverlayImageKey => null;
    
    /// <summary>
    /// Changes no state and only raises ImagePath, so bindings read the icon again.
    /// </summary>
    public void RefreshImage()
    {
      RaisePropertyChanged("ImagePath");
    }
    
    #endregion
    
    /// <summary>
    /// Type of communication used to connect to the card reader.
    /// </summary>
    public string CommunicationType
    {
      get
      {
        return communicationType;
      }
      set
      {
        if (String.Equals(communicationType, value, StringComparison.Ordinal))
          return;
        communicationType = value;
        RaisePropertyChanged("CommunicationType");
      }
    }

    /// <summary>
    /// Name of card reader driver.
    /// </summary>
    public string VendorName
    {
      get
      {
        return vendorName;
      }
      set
      {
        if (String.Equals(vendorName, value, StringComparison.Ordinal))
          return;
        vendorName = value;
        RaisePropertyChanged("VendorName");
      }
    }

    /// <summary>
    /// Vendor IFD type.
    /// </summary>
    public string VendorIfdType
    {
      get
      {
        return vendorIfdType;
      }
      set
      {
        if (String.Equals(vendorIfdType, value, StringComparison.Ordinal))
          return;
        vendorIfdType = value;
        RaisePropertyChanged("VendorIfdType");
      }
    }

    /// <summary>
    /// Version of vendor ifd.
    /// </summary>
    public string VendorIfdVersion
    {
      get
      {
        return vendorIfdVersion;
      }
      set
      {
        if (String.Equals(vendorIfdVersion, value, StringComparison.Ordinal))
          return;
        vendorIfdVersion = value;
        RaisePropertyChanged("VendorIfdVersion");
      }
    }

    /// <summary>
    /// Channeld ID of selected card reader.
    /// </summary>
    public string ChannelId
    {
      get
      {
        return channelId;
      }
      set
      {
        if (String.Equals(channelId, value, StringComparison.Ordinal))
          return;
        channelId = value;
        RaisePropertyChanged("ChannelId");
      }
    }

    /// <summary>
    /// All cards.
    /// </summary>
    public IEnumerable<CardInfoViewModel> Cards
    {
      get { return cards; }
      set
      {
        if (Equals(cards, value))
          return;
        cards = value;
        RaisePropertyChanged("Children");
        RaisePropertyChanged("Cards");
      }
    }

    /// <summary>
    /// Traced cases: a null ReaderInfo or no card present gives CardReaderEmpty. A read exception
    /// gives CardReaderError. A present but unsupported card gives CardReaderError. A present,
    /// supported card gives CardReader.
    /// </summary>
    private string GetImagePath()
    {
      var img = "CardReaderEmpty";
      
      if (ReaderInfo != null)
      {
        // A read failure outranks the card state, so the error icon shows even when a supported
        // card is present.
        if (ReadCardException != null)
        {
          img = "CardReaderError";
        }
        else
        {
          if (ReaderInfo.IsCardPresent)
          {
            // The error icon is set first and replaced only when the card turns out to be
            // supported.
            img = "CardReaderError";
            if (ReaderInfo.IsCardSupported)
            {
              img = "CardReader";
            }
          }
        }
      }
      return img;
    }

    public Exception ReadCardException
    {
      get { return readCardException; }
      set
      {
        if (Equals(readCardException, value))
          return;
        readCardException = value;
        // ImagePath is raised as well, because GetImagePath checks ReadCardException before the
        // card state.
        RaisePropertyChanged("ImagePath");
        RaisePropertyChanged("ReadCardException");
      }
    }

    /// <summary>
    /// Reader nodes start expanded, so their cards are visible at first.
    /// </summary>
    private bool isExpanded = true;
    private string navigationId;
    private ReaderInfo readerInfo;
    private string name;
    private string communicationType;
    private string vendorName;
    private string vendorIfdType;
    private string vendorIfdVersion;
    private string channelId;
    private IEnumerable<CardInfoViewModel> cards;
    private Exception readCardException;
  }
}
