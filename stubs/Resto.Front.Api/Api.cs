// Stand-in for the iikoFront host's API (Resto.Front.Api V8): only what the plugin calls.
using System;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.UI;

namespace Resto.Front.Api.Attributes
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class PluginLicenseModuleIdAttribute : Attribute
    {
        public PluginLicenseModuleIdAttribute(int moduleId) => ModuleId = moduleId;

        public int ModuleId { get; }
    }
}

namespace Resto.Front.Api.UI
{
    public interface IViewManager
    {
        bool ShowOkCancelPopup(string title, string message);
    }
}

namespace Resto.Front.Api
{
    /// <summary>What the host loads.</summary>
    public interface IFrontPlugin : IDisposable
    {
    }

    /// <summary>Set by the host before it creates the plugin.</summary>
    public static class PluginContext
    {
        public static IOperationService Operations { get; set; }
        public static INotificationService Notifications { get; set; }
        public static IIntegrationService Integration { get; set; }
    }

    public interface IOperationService
    {
        IDisposable AddButtonToPluginsMenu(string caption, Action<IViewManager> callback);
    }

    public interface INotificationService
    {
        IObservable<IOrder> OrderClosed { get; }
    }

    public interface IIntegrationService
    {
        string GetConfigsDirectoryPath();
    }
}
