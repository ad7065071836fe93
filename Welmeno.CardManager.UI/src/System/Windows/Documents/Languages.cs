/*
 * Four empty Span subclasses give distinct inline element types for markup.
 */
namespace System.Windows.Documents;

public class Warning : Span;

public class Info : Span;

public class Error : Span;

public class Li : Span;
