namespace Ralvenor.Comms.IEC62056P21
{
    /// <summary>
    /// Values 0 to 3 are the general access levels, and values 4 to 6 are used only with Landis+Gyr
    /// meters.
    /// </summary>
    public enum AccessLevels
    {
        Level_1_NoPW = 0,
        Level_2_PW = 1,
        Level_3_PWAlgo = 2,
        Level_4_Physical = 3,
        LG_Level_PWAlgo = 4, // LG specific
        LG_TEA = 5, // LG specific
        LG_LS = 6 // LG specific
    }
}
