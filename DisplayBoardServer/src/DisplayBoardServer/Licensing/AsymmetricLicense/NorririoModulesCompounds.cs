/*
 * Holds one shared array of modules: NorririoModule.AutoTic and NorririoModule.NED.
 */
namespace DisplayBoardServer.Licensing.AsymmetricLicense
{
  
    public static class NorririoModulesCompounds
    {
        public static NorririoModule[] AutoTicEnabledList = new[] {NorririoModule.AutoTic, NorririoModule.NED};
    }
}
