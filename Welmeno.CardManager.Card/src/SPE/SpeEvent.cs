using System;
namespace Welmeno.CardManager.Card.SPE
{
    /// <summary>
    /// Represents the base class for SPE tracking events.
    /// </summary>
    public abstract class SpeEventBase
    {
        /// <summary>
        /// Gets the SPE tracking event type.
        /// </summary>
        public SpeEventType EventType { get; private set; }

        /// <summary>
        /// Creates a new instance of SpeEventBase class.
        /// </summary>
        /// <param name="eventType">The SPE tracking event type.</param>
        protected SpeEventBase(SpeEventType eventType)
        {
            // Each subclass passes a fixed type, so EventType always matches the concrete class.
            EventType = eventType;
        }
    }

    /// <summary>
    /// Represents an event containing information about the start of SPE processing.
    /// </summary>
    public class StartSpeEvent : SpeEventBase
    {
        /// <summary>
        /// Gets the operation mode.
        /// </summary>
        public SpeMode Mode { get; private set; }

        /// <summary>
        /// Gets the name of PIN code that will be used to verify or modify the PIN code.
        /// </summary>
        public Win32.MD.PinName AuthPinName { get; private set; }

        /// <summary>
        /// Gets the NEW name of the PIN code to the value of which will be modified.
        /// </summary>
        public Win32.MD.PinName NewPinName { get; private set; }

        /// <summary>
        /// Gets the maximum number of entry attempts.
        /// </summary>
        public int MaxAttempts { get; private set; }

        /// <summary>
        /// Gets the identifier of the parent window for PIN input dialog.
        /// </summary>
        public IntPtr HwndParent { get; private set; }

        /// <summary>
        /// Gets the language identifier for SPE messages.
        /// </summary>
        public Setting.PinLanguageId LanguageId { get; private set; }

        /// <summary>
        /// Gets the SPE reader hardware capabilities.
        /// </summary>
        public SpeHwCapabilities Capabilities { get;  private set; }

        /// <summary>
        /// Gets the delegate used to request SPE cancel.
        /// </summary>
        public SpeCancelRequestDelegate SpeCancelRequest { get; private set; }

        /// <summary>
        /// Built once per SpeProvider.Execute call, before the first reader exchange.
        /// SpeCancelRequest only sets the cancel flag when Capabilities includes Cancel.
        /// </summary>
        internal StartSpeEvent(SpeMode mode, Win32.MD.PinName authPinName, Win32.MD.PinName newPinName, int maxAttempts,
                               IntPtr hwndParent, Setting.PinLanguageId languageId, SpeHwCapabilities capabilities,
                               SpeCancelRequestDelegate speCancelRequest)
            : base(SpeEventType.Start)
        {
            Mode = mode;
            AuthPinName = authPinName;
            NewPinName = newPinName;
            MaxAttempts = maxAttempts;
            HwndParent = hwndParent;
            LanguageId = languageId;
            Capabilities = capabilities;
            SpeCancelRequest = speCancelRequest;
        }
    }

    /// <summary>
    /// Represents an event invoked before restarting SPE processing.
    /// </summary>
    public class RestartSpeEvent : SpeEventBase
    {
        /// <summary>
        /// Gets why entering a wrong PIN code.
        /// </summary>
        public WrongPinStatus WrongStatus { get; private set; }

        /// <summary>
        /// Gets the remaining number of attempts to enter the correct value PIN code.
        /// </summary>
        public int RemainingAttempts { get; private set; }

        /// <summary>
        /// RemainingAttempts comes from the status-word counter only when a wrong PIN was entered.
        /// For entries that do not match, or are too short or too long, it is 0.
        /// </summary>
        internal RestartSpeEvent(WrongPinStatus wrongStatus, int remainingAttempts)
            : base(SpeEventType.Restart)
        {
            WrongStatus = wrongStatus;
            RemainingAttempts = remainingAttempts;
        }
    }

    /// <summary>
    /// Represents an event invoked when user presses a key on hardware keypad.
    /// </summary>
    public class KeyPressSpeEvent : SpeEventBase
    {
        /// <summary>
        /// Gets the key that was pressed.
        /// </summary>
        public SpeKeyPressType Key { get; private set; }

        /// <summary>
        /// Raised only on readers without a display that report KeyPress. It is not raised for
        /// ignored keys or for the key that ends polling.
        /// </summary>
        internal KeyPressSpeEvent(SpeKeyPressType key)
            : base(SpeEventType.KeyPress)
        {
            Key = key;
        }
    }

    /// <summary>
    /// Represents an event invoked after the end of SPE processing.
    /// </summary>
    public class FinishSpeEvent : SpeEventBase
    {
        /// <summary>
        /// Raised from a finally block, so it also follows an exchange that threw.
        /// </summary>
        internal FinishSpeEvent()
            : base(SpeEventType.Finish)
        { }
    }
}
