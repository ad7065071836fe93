namespace Welmeno.CardManager.Card.SA;

//******************************************************************************

/// <summary>
/// State of the IOK (identification code) as the system applet reports it. A null value means
/// the applet gave no usable answer.
/// </summary>
public class IokState
{
  public bool? IsInitialized { get; internal set; }

  public bool? IsBlocked { get; internal set; }
} // IokState

//******************************************************************************
