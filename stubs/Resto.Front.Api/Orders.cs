// Stand-in for the iikoFront host's order model: the members the plugin reads, and plain classes that build orders.
using System;
using System.Collections.Generic;

namespace Resto.Front.Api.Data.Orders
{
    public enum OrderServiceTypes { Common, DeliveryByCourier, ForWhenPickUp }

    public enum PaymentTypeKind { Unknown, Cash, Card, External }

    public interface IProduct
    {
        Guid Id { get; }
        string Name { get; }
        string OuterEconomicActivityNomenclatureCode { get; }
    }

    public interface IPaymentType
    {
        string Name { get; }
        PaymentTypeKind Kind { get; }
    }

    public interface IPaymentItem
    {
        IPaymentType Type { get; }
        decimal Sum { get; }
    }

    public interface IOrderRootItem
    {
    }

    public interface IOrderCompoundItemComponent
    {
        IProduct Product { get; }
        decimal Cost { get; }
        decimal ResultSum { get; }
        decimal TaxPercent { get; }
    }

    public interface IOrderModifierItem : IOrderCompoundItemComponent
    {
        decimal Amount { get; }
    }

    public interface IOrderProductItem : IOrderRootItem, IOrderModifierItem
    {
        string CommodityMark { get; }
        IReadOnlyList<IOrderModifierItem> AssignedModifiers { get; }
    }

    public interface IOrderCompoundItem : IOrderRootItem
    {
        decimal Amount { get; }
        IOrderCompoundItemComponent PrimaryComponent { get; }
        IOrderCompoundItemComponent SecondaryComponent { get; }
        IReadOnlyList<IOrderModifierItem> CommonModifiers { get; }
    }

    public interface IOrderType
    {
        OrderServiceTypes OrderServiceType { get; }
    }

    public interface IOrder
    {
        Guid Id { get; }
        int Number { get; }
        decimal ResultSum { get; }
        IReadOnlyList<IOrderRootItem> Items { get; }
        IReadOnlyList<IPaymentItem> Payments { get; }
    }

    public interface IDeliveryOrder : IOrder
    {
        string OriginName { get; }
        IOrderType OrderType { get; }
    }

    public class Product : IProduct
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string OuterEconomicActivityNomenclatureCode { get; set; }
    }

    public class PaymentType : IPaymentType
    {
        public string Name { get; set; }
        public PaymentTypeKind Kind { get; set; }
    }

    public class PaymentItem : IPaymentItem
    {
        public IPaymentType Type { get; set; }
        public decimal Sum { get; set; }
    }

    public class OrderCompoundItemComponent : IOrderCompoundItemComponent
    {
        public IProduct Product { get; set; }
        public decimal Cost { get; set; }
        public decimal ResultSum { get; set; }
        public decimal TaxPercent { get; set; }
    }

    public class OrderModifierItem : OrderCompoundItemComponent, IOrderModifierItem
    {
        public decimal Amount { get; set; } = 1;
    }

    public class OrderProductItem : OrderModifierItem, IOrderProductItem
    {
        public string CommodityMark { get; set; }
        public IReadOnlyList<IOrderModifierItem> AssignedModifiers { get; set; } = new IOrderModifierItem[0];
    }

    public class OrderCompoundItem : IOrderCompoundItem
    {
        public decimal Amount { get; set; } = 1;
        public IOrderCompoundItemComponent PrimaryComponent { get; set; }
        public IOrderCompoundItemComponent SecondaryComponent { get; set; }
        public IReadOnlyList<IOrderModifierItem> CommonModifiers { get; set; } = new IOrderModifierItem[0];
    }

    public class OrderType : IOrderType
    {
        public OrderServiceTypes OrderServiceType { get; set; }
    }

    public class Order : IOrder
    {
        public Guid Id { get; set; } = Guid.NewGuid();
        public int Number { get; set; }
        public decimal ResultSum { get; set; }
        public IReadOnlyList<IOrderRootItem> Items { get; set; } = new IOrderRootItem[0];
        public IReadOnlyList<IPaymentItem> Payments { get; set; } = new IPaymentItem[0];
    }

    public class DeliveryOrder : Order, IDeliveryOrder
    {
        public string OriginName { get; set; }
        public IOrderType OrderType { get; set; }
    }
}
