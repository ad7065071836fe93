namespace Welmeno.CardManager.Card.Info
{
    /// <summary>
    /// Card models. The callers' other names for a model are aliases of the same value.
    /// </summary>
    public enum CardType
    {
        Unknown = 0,

        EopV1,
        TCOSV2 = EopV1,
        EopV2_IZP001,
        V2 = EopV2_IZP001,
        EopV3_ZP008,

        ProIdPlus,
        ProIdPlusQ,
        ProIdQ = ProIdPlusQ,
        ProIdPlusQSeal,
        ProIdPlusNG,
        KbQscdV1,

        MsVirtualCard,
        MsWindowsHello,

        TCOSV2VID,
        ProId_v3,
        GidCard,
        PIVChip,
        MCOS30_A,
        MCOS304,
        SCOS43
    }
}
