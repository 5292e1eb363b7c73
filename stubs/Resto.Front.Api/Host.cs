// Stand-in for the iikoFront host program: its menu, its closed orders, its configs folder and its licence check.
using System;
using System.Collections.Generic;
using System.Reactive.Disposables;
using System.Reactive.Subjects;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.UI;

namespace Resto.Front.Api.Host
{
    public class HostStandIn : IOperationService, INotificationService, IIntegrationService
    {
        private readonly Subject<IOrder> _orderClosed = new Subject<IOrder>();
        private readonly string _configsDirectoryPath;

        public HostStandIn(string configsDirectoryPath) => _configsDirectoryPath = configsDirectoryPath;

        public List<KeyValuePair<string, Action<IViewManager>>> PluginsMenu { get; } = new List<KeyValuePair<string, Action<IViewManager>>>();

        public IObservable<IOrder> OrderClosed => _orderClosed;

        public IDisposable AddButtonToPluginsMenu(string caption, Action<IViewManager> callback)
        {
            var button = new KeyValuePair<string, Action<IViewManager>>(caption, callback);
            PluginsMenu.Add(button);
            return Disposable.Create(() => PluginsMenu.Remove(button));
        }

        public void CloseOrder(IOrder order) => _orderClosed.OnNext(order);

        public string GetConfigsDirectoryPath() => _configsDirectoryPath;
    }

    /// <summary>The host's licence check: no licence can be had here, so it always refuses.</summary>
    public static class LicenseStandIn
    {
        public static bool IsModuleLicensed(int moduleId) => false;
    }
}
