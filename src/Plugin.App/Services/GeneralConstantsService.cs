using Plugin.Sdk.Interfaces;

namespace Plugin.App.Services
{
    public class GeneralConstantsService : IGeneralConstants
    {
        public string PluginName => "Bellissimo";
    }
}
