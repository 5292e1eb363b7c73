// Replacement for the maker's Bellissimo client: its settings and what the Bellissimo services answer.
using System;

namespace Clients.Bellissimo.Models
{
    public class BellissimoConfig
    {
        public string TerminalId { get; set; }
        public string MenuUrl { get; set; }
        public string MenuToken { get; set; }
        public string OrganizationUrl { get; set; }
        public string OrganizationToken { get; set; }
    }

    /// <summary>A daily window, times of day.</summary>
    public class FiscalTimes
    {
        public TimeSpan From { get; set; }
        public TimeSpan To { get; set; }
    }

    public class OrganizationDto
    {
        public string Inn { get; set; }
        public string Name { get; set; }
        public string Address { get; set; }
        public FiscalTimes DineInFiscalTimes { get; set; }
        public FiscalTimes DeliveryFiscalTimes { get; set; }
        public FiscalTimes PickUpFiscalTimes { get; set; }
    }

    public class ProductDto
    {
        public Guid Id { get; set; }
        public string PackageCode { get; set; }
        public string Barcode { get; set; }
        public string Ikpu { get; set; }
    }
}
