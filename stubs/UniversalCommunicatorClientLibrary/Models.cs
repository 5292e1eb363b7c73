// Replacement for the maker's UniversalCommunicator client library: its settings and the cheque it sends.
using System.Collections.Generic;

namespace UniversalCommunicatorClientLibrary.Models
{
    public class UniversalCommutatorConfig
    {
        public string Token { get; set; }
        public string Server { get; set; }
        /// <summary>Delivery sources not to fiscalize, ';'-separated.</summary>
        public string NotFiscalSource { get; set; }
        /// <summary>true: every item is fiscalized outside the fiscal time (Full); false: only marked ones (Partial).</summary>
        public bool FeatureFlag { get; set; }
    }

    public class SaleRequest
    {
        public string CompanyInn { get; set; }
        public string CompanyName { get; set; }
        public string CompanyAddress { get; set; }
        public SaleParams SaleParams { get; set; }
    }

    public class SaleParams
    {
        public List<SaleItem> Items { get; set; }
        /// <summary>In tiins.</summary>
        public long ReceivedCard { get; set; }
        /// <summary>In tiins.</summary>
        public long ReceivedCash { get; set; }
    }

    /// <summary>A cheque line; sums in tiins, Amount in thousandths.</summary>
    public class SaleItem
    {
        public string Name { get; set; }
        public string Barcode { get; set; }
        public string PackageCode { get; set; }
        public string ClassCode { get; set; }
        public string Label { get; set; }
        public uint Amount { get; set; }
        public long Price { get; set; }
        public long Discount { get; set; }
        public long Other { get; set; }
        public long Vat { get; set; }
        public uint VatPercent { get; set; }
    }
}
