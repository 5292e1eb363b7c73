// Replacement for the maker's plugin SDK: a settings object kept as an XML file in the terminal's configs folder.
using System;
using System.IO;
using System.Reactive.Subjects;
using System.Xml.Serialization;
using LazyCache;
using Plugin.Sdk.Models;
using Serilog;

namespace Plugin.Sdk.Services
{
    public abstract class ConfigurationService<T> where T : class
    {
        // One for every T: each instance of the service hears what any other saves.
        private static readonly Subject<T> ChangedSubject = new Subject<T>();
        private static readonly XmlSerializer Serializer = new XmlSerializer(typeof(T));
        private readonly GeneralTerminalInfo _generalTerminal;
        private readonly IAppCache _appCache;
        private readonly ILogger _logger;

        protected ConfigurationService(GeneralTerminalInfo generalTerminal, IAppCache appCache, ILogger logger)
        {
            _generalTerminal = generalTerminal;
            _appCache = appCache;
            _logger = logger;
        }

        protected abstract T GetDefaultConfig();

        /// <summary>Shipped beside the plugin's assembly.</summary>
        protected abstract string BaseConfigFileName { get; }

        /// <summary>Saved in the configs folder.</summary>
        protected abstract string ConfigFileName { get; }

        public IObservable<T> Changed => ChangedSubject;

        private string ConfigPath => Path.Combine(_generalTerminal.ConfigsDirectoryPath, ConfigFileName);

        public T Get() => _appCache.GetOrAdd(ConfigPath, () =>
            Read(ConfigPath)
            ?? Read(Path.Combine(Path.GetDirectoryName(new Uri(GetType().Assembly.CodeBase).LocalPath), BaseConfigFileName))
            ?? GetDefaultConfig());

        public void Save(T config)
        {
            Directory.CreateDirectory(_generalTerminal.ConfigsDirectoryPath);
            using (var stream = File.Create(ConfigPath))
                Serializer.Serialize(stream, config);
            _appCache.Add(ConfigPath, config);
            _logger.Information("Настройки сохранены в {Path}", ConfigPath);
            ChangedSubject.OnNext(config);
        }

        private static T Read(string path)
        {
            if (!File.Exists(path))
                return null;
            using (var stream = File.OpenRead(path))
                return (T)Serializer.Deserialize(stream);
        }
    }
}
