using System.Runtime.CompilerServices;

// The UI and the tests use internal members (PinInfo.Card, KeyInfo.Card, ReaderInfo setters).
[assembly: InternalsVisibleTo("Welmeno.CardManager.UI")]
[assembly: InternalsVisibleTo("Welmeno.CardManager.Tests")]
