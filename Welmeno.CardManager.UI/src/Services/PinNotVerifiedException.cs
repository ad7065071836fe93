using Welmeno.CardManager.Card;
using Welmeno.CardManager.Card.Win32.MD;

namespace Welmeno.CardManager.Services;

/// <summary>
/// Výjimka u které je specifikovaný důvod chyby
/// </summary>
public class PinNotVerifiedException : ApplicationException
{
    /// <summary>
    /// Výsledek ověření PINu (stav, zbývající pokusy, typ).
    /// </summary>
    public VerifyPinResult VerifyPinResult { get; }

    /// <summary>
    /// The message is built from the result before the base constructor runs, so it holds the PIN
    /// type, status and remaining attempts.
    /// </summary>
    public PinNotVerifiedException(VerifyPinResult verifyPinResult)
        : base(FormatErrorMessage(verifyPinResult))
    {
        VerifyPinResult = verifyPinResult;
    }

    public PinNotVerifiedException(VerifyPinResult verifyPinResult, Exception innerException)
        : base(FormatErrorMessage(verifyPinResult), innerException)
    {
        VerifyPinResult = verifyPinResult;
    }

    private static string FormatErrorMessage(VerifyPinResult verifyPinResult)
    {
        // Each value is read with ?. so a null result still gives a message and never throws while
        // the exception is being built.
        return $"Verify {verifyPinResult?.PinType} failed " +
               $"(status:{verifyPinResult?.Status},attemptsRemaining{verifyPinResult?.AttemptsRemaining}).";
    }
}

/// <summary>
/// Výsledek ověření PINu (verify operace).
/// Obsahuje status, zbývající pokusy a typ PINu.
/// </summary>
public class VerifyPinResult
{
    /// <summary>
    /// Stav ověření PINu.
    /// </summary>
    public CardAuthStatus Status { get; set; }

    /// <summary>
    /// Počet zbývajících pokusů.
    /// </summary>
    public int AttemptsRemaining { get; set; }

    /// <summary>
    /// Typ ověřovaného PINu.
    /// </summary>
    public PinType PinType { get; set; }

    public override string ToString()
    {
        return $"{{Status={Status},AttemptsRemaining={AttemptsRemaining},PinType={PinType}}}";
    }
}

/// <summary>
/// Výsledek operace změny PINu.
/// </summary>
public class ChangePinResult
{
    /// <summary>
    /// Stav změny PINu.
    /// </summary>
    public CardAuthStatus Status { get; set; }

    /// <summary>
    /// Počet zbývajících pokusů.
    /// </summary>
    public int AttemptsRemaining { get; set; }

    public override string ToString()
    {
        return $"{{Status={Status},AttemptsRemaining={AttemptsRemaining}}}";
    }
}

/// <summary>
/// Výsledek operace odblokování PINu.
/// </summary>
public class UnblockPinResult
{
    /// <summary>
    /// Stav odblokování PINu.
    /// </summary>
    public CardAuthStatus Status { get; set; }

    /// <summary>
    /// Počet zbývajících pokusů.
    /// </summary>
    public int AttemptsRemaining { get; set; }

    public override string ToString()
    {
        return $"{{Status={Status},AttemptsRemaining={AttemptsRemaining}}}";
    }
}
