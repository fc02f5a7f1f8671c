namespace DisplayBoardServer.Licensing.AsymmetricLicense
{
    /// <summary>
    /// The modules that a license can enable.
    /// </summary>
    public enum NorririoModule
    {
        AutoTic,
        NED
    }
}
