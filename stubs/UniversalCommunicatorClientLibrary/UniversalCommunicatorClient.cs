// Replacement for the maker's UniversalCommunicator client: checks the service at creation, sends cheques.
using System;
using System.IO;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using Serilog;
using UniversalCommunicatorClientLibrary.Models;

namespace UniversalCommunicatorClientLibrary
{
    public interface IUniversalCommunicatorClient
    {
        /// <summary>Fiscalizes the cheque; returns the receipt number.</summary>
        long Sale(SaleRequest request);
    }

    public class UniversalCommunicatorClient : IUniversalCommunicatorClient
    {
        private readonly ILogger _logger;
        private readonly UniversalCommutatorConfig _config;

        public UniversalCommunicatorClient(ILogger logger, UniversalCommutatorConfig config)
        {
            _logger = logger;
            _config = config;
            Send("status", null);
        }

        public long Sale(SaleRequest request)
        {
            var receipt = long.Parse(Send("sale", JsonConvert.SerializeObject(request)));
            _logger.Information("UniversalCommunicator принял чек {Receipt}", receipt);
            return receipt;
        }

        private string Send(string path, string json)
        {
            using (var client = new WebClient { Encoding = Encoding.UTF8 })
            {
                client.Headers[HttpRequestHeader.Authorization] = "Bearer " + _config.Token;
                var url = $"{_config.Server?.TrimEnd('/')}/{path}";
                try
                {
                    if (json == null)
                        return client.DownloadString(url);
                    client.Headers[HttpRequestHeader.ContentType] = "application/json";
                    return client.UploadString(url, json);
                }
                catch (WebException ex) when (ex.Response != null)
                {
                    using (var reader = new StreamReader(ex.Response.GetResponseStream()))
                        throw new InvalidOperationException($"UniversalCommunicator ({url}): {reader.ReadToEnd()}", ex);
                }
            }
        }
    }
}
