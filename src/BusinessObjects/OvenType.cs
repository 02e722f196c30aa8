namespace ChefCommPlus.BusinessObjects
{
    /// <summary>
    /// The card layouts the codecs tell apart. DecoderUtils.getNamesArray reads 12-character names
    /// for JET_II, CTOA, I4, I5HC and VISION and 16-character names for the others it lists; each
    /// name after the first group stands for a listed value under the name its codec uses.
    /// </summary>
    public enum OvenType
    {
        JET_II,
        CTOA,
        I4,
        I5HC,
        VISION,
        ENCORE,
        I6,
        I7,
        E5,
        I5MULTI,
        EFC120,
        ET2,
        EV5,
        EC5,
        I3,
        I5HORC,
        EFC130,
        DC5,
        RC5,
        INSPIRE,
        C30,
        OSCOven,
        DHOven,
        SMALL,
        LARGE,
        SPECIAL_APPLICATION,
        ERD_HIGH_HEAT_DIRECT,
        I3OvenConnect,

        // Tornado cards: 12-character names.
        TORNADO = JET_II,
        // SBK cards: IR set point before the events, as EncoderUtils' IROven layout writes them.
        SBK = VISION,
        IROven = VISION,
        // 16-character names.
        I5 = I5MULTI,
        CONVOTHERMAL = I3,
        HHDStandard = I6,
        HHDPan = I7,
        OvenType_HHS = E5,
        OvenType_HHSPAN = EV5,
        STEAM = EC5,
        SOTA = EC5,
        Encore = ENCORE,
        RXIIExternalLinkConveyor = C30
    }
}
