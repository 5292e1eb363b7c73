namespace Plugin.App.Models
{
    /// <summary>An order position as OrderConverter reads it, before it becomes a cheque line.</summary>
    public class SaleItemRawValue
    {
        public string Name { get; set; }
        public decimal Amount { get; set; }
        public string PackageCode { get; set; }
        public string Barcode { get; set; }
        public string Ikpu { get; set; }
        public string Label { get; set; }
        public decimal FullAmountPosition { get; set; }
        public decimal ResultAmount { get; set; }
        public decimal VatPercent { get; set; }
        public decimal FullAmountOrder { get; set; }
        public decimal AmountCert { get; set; }
    }
}
