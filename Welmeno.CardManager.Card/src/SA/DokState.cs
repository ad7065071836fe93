namespace Welmeno.CardManager.Card.SA;

//******************************************************************************

/// <summary>
/// State of the DOK (unblocking code) as the system applet reports it. A null value means the
/// applet gave no usable answer.
/// </summary>
public class DokState
{
  public bool? IsInitialized { get; internal set; }

  public bool? IsBlocked { get; internal set; }
} // DokState

//******************************************************************************
