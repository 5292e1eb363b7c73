namespace Plugin.App.Interfaces
{
    public interface IFiscalizationService
    {
        /// <summary>Fiscalizes every order the host closes from now on.</summary>
        void Start();
    }
}
