/*
 * Records the Fody and PropertyChanged weaver versions as constants; warning 1591, missing XML
 * docs, is switched off around them.
 */
#pragma warning disable 1591

internal class WelmenoCardManagerUIProId_ProcessedByFody
{
    internal const string FodyVersion = "6.9.3.0";

    internal const string PropertyChanged = "4.1.0.0";
}
#pragma warning restore 1591
