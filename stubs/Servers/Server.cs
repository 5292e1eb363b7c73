// Stand-in for the Bellissimo organization and menu services and the UniversalCommunicator service:
// one HttpListener on 127.0.0.1 answering from data.json, keeping the cheques it fiscalizes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Clients.Bellissimo.Models;
using Newtonsoft.Json;
using UniversalCommunicatorClientLibrary.Models;

namespace Servers
{
    public class ServerData
    {
        /// <summary>Bearer tokens by service: Menu, Organization, Communicator.</summary>
        public Dictionary<string, string> Tokens { get; set; }
        public Dictionary<string, OrganizationDto> Organizations { get; set; }
        public List<ProductDto> MenuItems { get; set; }
    }

    public class Server : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();

        public Server(int port)
        {
            Url = $"http://127.0.0.1:{port}/";
            _listener.Prefixes.Add(Url);
            Data = JsonConvert.DeserializeObject<ServerData>(File.ReadAllText(
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data.json")));
        }

        public string Url { get; }

        public ServerData Data { get; }

        /// <summary>The cheques fiscalized, the receipt number being the place in this list plus one.</summary>
        public List<SaleRequest> Sales { get; } = new List<SaleRequest>();

        public void Start()
        {
            _listener.Start();
            Task.Run(() =>
            {
                while (_listener.IsListening)
                {
                    HttpListenerContext context;
                    try { context = _listener.GetContext(); }
                    catch (Exception) { return; }
                    var (status, body) = Answer(context.Request);
                    var bytes = Encoding.UTF8.GetBytes(body);
                    context.Response.StatusCode = status;
                    context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                    context.Response.Close();
                }
            });
        }

        public void Stop() => _listener.Stop();

        public void Dispose() => _listener.Close();

        private (int, string) Answer(HttpListenerRequest request)
        {
            var path = request.Url.AbsolutePath.Trim('/').Split('/');
            var service = path[0] switch
            {
                "organizations" => "Organization",
                "menu-items" => "Menu",
                _ => "Communicator"
            };
            if (request.Headers["Authorization"] != "Bearer " + Data.Tokens[service])
                return (401, "Неверный токен");
            switch (path[0])
            {
                case "organizations" when path.Length == 2:
                    return Data.Organizations.TryGetValue(path[1], out var organization)
                        ? (200, JsonConvert.SerializeObject(organization))
                        : (404, $"Терминал {path[1]} не найден");
                case "menu-items":
                    return (200, JsonConvert.SerializeObject(Data.MenuItems));
                case "status":
                    return (200, "OK");
                case "sale" when request.HttpMethod == "POST":
                    using (var reader = new StreamReader(request.InputStream))
                        return Sale(JsonConvert.DeserializeObject<SaleRequest>(reader.ReadToEnd()));
                default:
                    return (404, "Не найдено");
            }
        }

        private (int, string) Sale(SaleRequest sale)
        {
            var items = sale.SaleParams?.Items;
            if (items == null || items.Count == 0)
                return (400, "Чек не содержит позиций");
            var sum = items.Sum(item => item.Price - item.Discount - item.Other);
            var paid = sale.SaleParams.ReceivedCash + sale.SaleParams.ReceivedCard;
            if (paid != sum)
                return (400, $"Оплата {paid} не равна сумме чека {sum}");
            int number;
            lock (Sales)
            {
                Sales.Add(sale);
                number = Sales.Count;
            }
            Console.WriteLine($"Чек {number}: {sale.CompanyName}, позиций {items.Count}, {sum} тийин");
            return (200, number.ToString());
        }
    }
}
