/*
 * Builds a fiscal sale request from a front-office order by combining organization data,
 * nomenclature data and the order's payments. GetSaleRequest first runs an access check that can
 * reject the order and records whether the current time is inside the organization's fiscal window
 * in _isAvailableTime. It then turns every order item into sale lines with GetSaleItem, which
 * reads that flag, so the check must run before the lines are built. Next it spreads bonus
 * payments as extra discounts, spreads certificate payments into Other, and trims cash so that
 * payments match the cheque total. Both configs are live fields that change-stream subscriptions
 * replace.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Plugin.App.Extensions;
using Plugin.App.Interfaces;
using Plugin.App.Models;
using Plugin.App.Enums;
using Clients.Bellissimo.Interfaces;
using Clients.Bellissimo.Models;
using LazyCache;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using UniversalCommunicatorClientLibrary.Models;
using Serilog;

namespace Plugin.App.Services
{
	/// <summary>
	/// Holds the two config subscriptions in _disposable and keeps per-call state in
	/// _isAvailableTime, so concurrent GetSaleRequest calls on one instance share that flag.
	/// </summary>
	internal class OrderConverter : IOrderConverter, IDisposable
	{
		private readonly INomenclatureService _nomenclatureService;
		private readonly IOrganizationClient _organization;
		private readonly IAppCache _cache;
		private readonly IOperationService _operationService;
		private readonly ILogger _logger;
		private UniversalCommutatorConfig _universalCommutatorConfig;
		private BellissimoConfig _bellissimoConfig;
		/// <summary>
		/// Written by the access checks and read by GetSaleItem for every product item during the
		/// same GetSaleRequest call.
		/// </summary>
		private bool _isAvailableTime;
		private readonly CompositeDisposable _disposable = new CompositeDisposable();
		
		/// <summary>
		/// Evaluated on each access, so a config update pushed by the Changed stream takes effect
		/// on the next read: FeatureFlag true gives Full, otherwise Partial.
		/// </summary>
		private FiscalChequeStatus _fiscalChequeStatus =>
			_universalCommutatorConfig.FeatureFlag ? FiscalChequeStatus.Full : FiscalChequeStatus.Partial;

		public OrderConverter(INomenclatureService nomenclatureService,
			IOperationService operationService,
			IOrganizationClient organization,
			IAppCache cache,
			ILogger logger,
			BellissimoPluginConfigurationService bellissimoConfigurationService,
			UniversalCommunicatorPluginConfigurationService universalCommunicatorConfigurationService)
		{
			_nomenclatureService = nomenclatureService;
			_organization = organization;
			_bellissimoConfig = bellissimoConfigurationService.Get();
			_universalCommutatorConfig = universalCommunicatorConfigurationService.Get();
			_cache = cache;
			_logger = logger;
			_operationService = operationService;
			
			// Null configs are dropped, and a burst of changes within one second yields only the
			// last value. The field is then replaced whole, so readers see either the old config
			// or the new one.
			universalCommunicatorConfigurationService.Changed
				.WhereNotNull()
				.Throttle(TimeSpan.FromSeconds(1))
				.Subscribe(conf =>
				{
					_universalCommutatorConfig = conf;
				})
				.DisposeWith(_disposable);
			
			bellissimoConfigurationService.Changed
				.WhereNotNull()
				.Throttle(TimeSpan.FromSeconds(1))
				.Subscribe(conf =>
				{
					_bellissimoConfig = conf;
				})
				.DisposeWith(_disposable);
		}

		private FiscalChequeStatus CheckDeliveryFiscalAccess(ref IDeliveryOrder order, OrganizationDto organization,
			bool isForce)
		{
			// NotFiscalSource is a semicolon-separated list. For example, "A;B" rejects orders
			// whose OriginName is "a" or "B", because the comparison ignores case.
			if (_universalCommutatorConfig.NotFiscalSource.Split(';')
				.Contains(order.OriginName, StringComparer.OrdinalIgnoreCase))
				throw new ArgumentException("Заказ поступил не из фискализируемого источника");
			if (!order.Payments.Any())
				throw new ArgumentException("К заказу не был добавлен ни один из типов оплаты");
			// Stores the time-window result for GetSaleItem. For delivery orders it does not
			// reject anything by itself.
			_isAvailableTime = CheckAvailableTime(order, in organization);
			if (order.Items.OfType<IOrderProductItem>().Any(q => q.Product.OuterEconomicActivityNomenclatureCode != null))
			{
				return _universalCommutatorConfig.FeatureFlag
					? FiscalChequeStatus.Full
					: FiscalChequeStatus.Partial;
			}
			return _fiscalChequeStatus;
		}

		private FiscalChequeStatus CheckFiscalAccess(ref IOrder order, OrganizationDto organization,
			bool isForce)
		{
			if (!order.Payments.Any())
				throw new ArgumentException("К заказу не был добавлен ни один из типов оплаты");
			_isAvailableTime = CheckAvailableTime(in order, in organization);
			// Outside the fiscal window, an order with no item carrying an economic-activity code
			// is rejected if any payment is cash or has "*" in its type name. Orders containing
			// such an item pass and are later filtered per item.
			if (!_isAvailableTime)
			{
				if (!order.Items.OfType<IOrderProductItem>()
						.Any(q => q.Product.OuterEconomicActivityNomenclatureCode != null) &&
					order.Payments.Any(paymentItem =>
						paymentItem.Type.Name.Contains("*") ||
						paymentItem.Type.Kind == PaymentTypeKind.Cash))
					throw new ArgumentException("Заказ не был фискализирован", "TimeException");
			}

			return _fiscalChequeStatus;
		}

		public SaleRequest GetSaleRequest(ref IOrder order, bool isForce = false)
		{
			_logger.Information(@"Запущен метод сбора фискальных данных по заказу [{OrderNum}:{OrderId}]",
				order.Number, order.Id);
			// The organization is looked up by the terminal id taken from the current Bellissimo
			// config. A null result aborts the whole request.
			var organization = _organization.GetOrganization(_bellissimoConfig.TerminalId)
				?? throw new ArgumentException(
				$"Для теминала {_bellissimoConfig.TerminalId} не удалось получить данные по организации из сервиса Беллисимо");
			if (order is IDeliveryOrder deliveryOrder)
				CheckDeliveryFiscalAccess(ref deliveryOrder, organization, isForce);
			else
				CheckFiscalAccess(ref order, organization, isForce);
			var cheque = new SaleRequest()
			{
				CompanyInn = organization.Inn,
				CompanyName = organization.Name,
				CompanyAddress = organization.Address,
				SaleParams = new SaleParams()
			};
			cheque.SaleParams.Items = new List<SaleItem>();
			// Card and cash are matched by kind only. Certificates are Unknown-kind payments whose
			// name contains "#", and bonuses are External payments whose name contains "SailPlay".
			var amountCard = GetAmountPaymentType(in order, PaymentTypeKind.Card);
			var amountCash = GetAmountPaymentType(in order, PaymentTypeKind.Cash);
			var amountCert = GetAmountPaymentType(in order, PaymentTypeKind.Unknown, "#");
			var amountBonus = GetAmountPaymentType(in order, PaymentTypeKind.External, "SailPlay");

			var fullAmountOrder = order.ResultSum;

			// Each root item can expand into several lines. Null lines, which come from zero-cost
			// positions, are dropped.
			cheque.SaleParams.Items = order.Items.SelectMany(item => GetSaleItem(in item, fullAmountOrder, amountCert))
					.Where(q => q != null)
					.ToList();
			if (!cheque.SaleParams.Items.Any())
			{
				throw new Exception("Чек не содержит позиций для фискализации");
			}

			cheque.SaleParams.ReceivedCard = amountCard.toTiins();
			cheque.SaleParams.ReceivedCash = amountCash.toTiins();
			// A negative discount means the result sum exceeded the cost, so the surcharge is
			// moved into the price. For example, price 100 with discount -20 becomes price 120
			// with discount 0.
			foreach (var item in cheque.SaleParams.Items.Where(q => q.Discount < 0))
			{
				item.Price -= item.Discount;
				item.Discount = 0;
			}

			// Bonuses are spread before certificates. Bonus spreading changes only Discount, and
			// certificate adjustment changes only Other.
			if (amountBonus > decimal.Zero)
				SpreadDiscountOnOrder(ref cheque, amountBonus.toTiins());
			if (amountCert > decimal.Zero)
				DeductionCertificateFromOrder(ref cheque, amountCert.toTiins());
			var amountPayments = cheque.SaleParams.ReceivedCash + cheque.SaleParams.ReceivedCard;
			var amountFiscalCheque = cheque.SaleParams.Items.Sum(q => q.Price) -
				cheque.SaleParams.Items.Sum(q => q.Discount) -
				cheque.SaleParams.Items.Sum(q => q.Other);
			// Any excess of payments over the cheque total is taken from cash. For example, card
			// 500 and cash 600 against a total of 1000 leaves cash at 500.
			if (amountPayments > amountFiscalCheque)
			{
				var diffSum = amountPayments - amountFiscalCheque;
				cheque.SaleParams.ReceivedCash -= diffSum;
				amountPayments = cheque.SaleParams.ReceivedCash + cheque.SaleParams.ReceivedCard;
			}

			// Throws when payments fall short of the total, or still differ after the cash trim.
			if (amountPayments != amountFiscalCheque)
				throw new ArgumentException("Типы оплат должны полностью покрывать стоимость заказа", "Чек");
			return cheque;
		}

		/// <summary>
		/// Filters are cumulative. A null kind or an empty name skips that filter, and no matching
		/// payments give a sum of zero.
		/// </summary>
		private decimal GetAmountPaymentType(in IOrder order, PaymentTypeKind? kind = default,
			string? containsName = default)
		{
			var payments = order.Payments.AsQueryable();
			if (kind != null)
				payments = payments.Where(item => item.Type.Kind == kind);
			if (!String.IsNullOrEmpty(containsName))
				payments = payments.Where(item => item.Type.Name.Contains(containsName));
			return payments.Sum(payment => payment.Sum);
		}

		/// <summary>
		/// The per-line shares computed in GetSaleItem are rounded independently, so their total
		/// can differ from the certificate amount. The difference goes to the last line that has a
		/// positive Other. For example, shares 33, 33, 33 against 100 give diffSum -1, and the last
		/// line becomes 34.
		/// </summary>
		private void DeductionCertificateFromOrder(ref SaleRequest cheque, long amountCert)
		{
			while (amountCert != cheque.SaleParams.Items.Sum(item => item.Other))
			{
				var diffSum = cheque.SaleParams.Items.Sum(item => item.Other) - amountCert;
				cheque.SaleParams.Items.FindLast(item => item.Other > 0).Other -= diffSum;
			}
		}

		/// <summary>
		/// Two passes: a proportional share of the discount is truncated for each line, and the
		/// remainder is then handed out from the end of the list. For example, nets 600 and 400
		/// with a discount of 101 give 60 and 40, and the remaining 1 goes to the last line whose
		/// discount is still below its price.
		/// </summary>
		private void SpreadDiscountOnOrder(ref SaleRequest cheque, long totalDiscount)
		{
			var totalCost = cheque.SaleParams.Items.Sum(item => item.Price - item.Discount);
			var shareDiscount = 0L;
			foreach (var item in cheque.SaleParams.Items)
			{
				// добавить скидку к ценам товаров, в процентном соотношении, разделив эту скидку от всей цены заказа
				var discount = (long)Math.Truncate((decimal)(item.Price - item.Discount ) /
					totalCost * totalDiscount);
				item.Discount += discount;
				shareDiscount += discount;
			}

			var remDiscount = totalDiscount - shareDiscount;
			// A negative remainder is only logged; the while loop below does nothing in that case.
			if (remDiscount < 0)
				_logger.Fatal("Остаточная скидка была равной {RemDiscount}", remDiscount);
			while (remDiscount > 0)
			{
				var item = cheque.SaleParams.Items.FindLast(item => item.Discount < item.Price);
				if (item is null)
				{
					_logger.Fatal(
						"Не удалось распределить оставшуюся скидку, т.к. все позиции в списке уже имеют максимально возможную для них скидку");
					break;
				}

				// No line is pushed past Discount == Price, so the remainder may spill over onto
				// earlier lines.
				var diff = Math.Min(remDiscount, item.Price - item.Discount);
				item.Discount += diff;
				remDiscount -= diff;
			}
		}

		private ProductDto GetProduct(Guid productId)
		{
			return _nomenclatureService.GetProduct(productId);
		}

		/// <summary>
		/// Returns null for zero-cost positions. A missing PackageCode throws, whereas a missing
		/// barcode becomes empty.
		/// </summary>
		private SaleItem? GetSaleItem(SaleItemRawValue value)
		{
			if(value.FullAmountPosition == decimal.Zero)
				return null;
			var item = new SaleItem
			{
				Amount = (value.Amount * 1000).TryToUInt32Parse(),
				Barcode = value.Barcode ?? String.Empty,
				PackageCode = value.PackageCode ?? throw new ArgumentNullException("PackageCode",
					$"Значение packageCode для {value.Name}, не было получено от сервиса Bellissimo"),
				Name = value.Name,
				Price = value.FullAmountPosition.toTiins(),
				VatPercent = value.VatPercent.TryToUInt32Parse(),
				ClassCode = value.Ikpu,
				Discount = (value.FullAmountPosition - value.ResultAmount).toTiins(),
				Vat = (value.ResultAmount * 100).GetVatSum(value.VatPercent),
				Label = value.Label,
			};
			// Other is the line's share of the certificate in proportion to its result sum. For
			// example, certificate 50, result 300 and order total 1000 give 15 before toTiins.
			if (value.FullAmountOrder > decimal.Zero)
				item.Other = (value.AmountCert * (value.ResultAmount / value.FullAmountOrder)).toTiins();
			else
				item.Other = 0;
			// When part of the line is paid by certificate, VAT is recomputed on the result amount
			// minus that part.
			if (item.Other > 0)
				item.Vat = (value.ResultAmount * 100 - item.Other).GetVatSum(value.VatPercent);
			return item;
		}

		private IEnumerable<SaleItem?> GetSaleItem(in IOrderRootItem rootItem, decimal fullAmountOrder,
			decimal amountCert)
		{
			if (rootItem is IOrderProductItem product)
			{
				// Outside the time window with Partial status, product items without an
				// economic-activity code produce no lines at all, and this skip includes their
				// modifiers.
				if (!_isAvailableTime && _fiscalChequeStatus == FiscalChequeStatus.Partial &&
					product.Product.OuterEconomicActivityNomenclatureCode == null)
					return Array.Empty<SaleItem?>();
				var result = new List<SaleItem?>();
				// Every product and modifier must be present in the nomenclature service,
				// otherwise the whole request fails.
				var menuItem = GetProduct(product.Product.Id) ?? throw new ArgumentNullException("Позиция",
					$"Не удалось получить данные для {product.Product.Name} из сервиса Беллисимо");
				result.Add(GetSaleItem(new SaleItemRawValue()
				{
					Name = product.Product.Name,
					Amount = product.Amount,
					PackageCode = menuItem.PackageCode,
					Barcode = menuItem.Barcode,
					Ikpu = menuItem.Ikpu,
					FullAmountPosition = product.Cost,
					ResultAmount = product.ResultSum,
					VatPercent = product.TaxPercent,
					FullAmountOrder = fullAmountOrder,
					AmountCert = amountCert,
					Label = product.CommodityMark
				}));
				if (product.AssignedModifiers.Any())
					result.AddRange(product.AssignedModifiers.Select(item =>
					{
						menuItem = GetProduct(item.Product.Id) ?? throw new ArgumentNullException("Позиция",
							$"Не удалось получить данные для [{item.Product.Name}|{item.Product.Id}] из сервиса Беллисимо");
						return GetSaleItem(new SaleItemRawValue()
						{
							Name = item.Product.Name,
							Amount = item.Amount,
							PackageCode = menuItem.PackageCode,
							Barcode = menuItem.Barcode,
							Ikpu = menuItem.Ikpu,
							FullAmountPosition = item.Cost,
							ResultAmount = item.ResultSum,
							VatPercent = item.TaxPercent,
							FullAmountOrder = fullAmountOrder,
							AmountCert = amountCert
						});
					}));
				return result;
			}

			// Compound items are not subject to the time and status filter above. Both components
			// use the compound item's Amount, and each component and common modifier becomes its
			// own line.
			if (rootItem is IOrderCompoundItem compoundItem)
			{
				var result = new List<SaleItem?>();
				if (compoundItem.PrimaryComponent is not null)
				{
					var menuItem = GetProduct(compoundItem.PrimaryComponent.Product.Id) ?? throw new ArgumentNullException("Позиция",
						$"Не удалось получить данные для {compoundItem.PrimaryComponent.Product.Name} из сервиса Беллисимо");
					result.Add(GetSaleItem(new SaleItemRawValue()
					{
						Name = compoundItem.PrimaryComponent.Product.Name,
						Amount = compoundItem.Amount,
						PackageCode = menuItem.PackageCode,
						Barcode = menuItem.Barcode,
						Ikpu = menuItem.Ikpu,
						FullAmountPosition = compoundItem.PrimaryComponent.Cost,
						ResultAmount = compoundItem.PrimaryComponent.ResultSum,
						VatPercent = compoundItem.PrimaryComponent.TaxPercent,
						FullAmountOrder = fullAmountOrder,
						AmountCert = amountCert
					}));
				}

				if (compoundItem.SecondaryComponent is not null)
				{
					var menuItem = GetProduct(compoundItem.SecondaryComponent.Product.Id) ?? throw new ArgumentNullException("Позиция",
						$"Не удалось получить данные для {compoundItem.SecondaryComponent.Product.Name} из сервиса Беллисимо");
					result.Add(GetSaleItem(new SaleItemRawValue()
					{
						Name = compoundItem.SecondaryComponent.Product.Name,
						Amount = compoundItem.Amount,
						PackageCode = menuItem.PackageCode,
						Barcode = menuItem.Barcode,
						Ikpu = menuItem.Ikpu,
						FullAmountPosition = compoundItem.SecondaryComponent.Cost,
						ResultAmount = compoundItem.SecondaryComponent.ResultSum,
						VatPercent = compoundItem.SecondaryComponent.TaxPercent,
						FullAmountOrder = fullAmountOrder,
						AmountCert = amountCert
					}));
				}
				if (compoundItem.CommonModifiers.Count > 0)
				{
					result.AddRange(compoundItem.CommonModifiers.Select(item =>
					{
						var menuItem = GetProduct(item.Product.Id) ?? throw new ArgumentNullException("Позиция",
							$"Не удалось получить данные для {item.Product.Name} из сервиса Беллисимо");
						return GetSaleItem(new SaleItemRawValue()
						{
							Name = item.Product.Name,
							Amount = item.Amount,
							PackageCode = menuItem.PackageCode,
							Barcode = menuItem.Barcode,
							Ikpu = menuItem.Ikpu,
							FullAmountPosition = item.Cost,
							ResultAmount = item.ResultSum,
							VatPercent = item.TaxPercent,
							FullAmountOrder = fullAmountOrder,
							AmountCert = amountCert
						});
					}));
				}

				return result;
			}

			// Root items that are neither products nor compounds contribute nothing.
			return Array.Empty<SaleItem?>();
		}

		/// <summary>
		/// The window is chosen by order type: delivery orders of the pickup service type use
		/// pickup times, other delivery orders use delivery times, and all other orders use dine-in
		/// times.
		/// </summary>
		private bool CheckAvailableTime(in IOrder order, in OrganizationDto organization)
		{
			if (order is IDeliveryOrder deliveryOrder)
			{
				return deliveryOrder.OrderType.OrderServiceType == OrderServiceTypes.ForWhenPickUp
					? organization.PickUpFiscalTimes.AcceptFiscalChequeToday()
					: organization.DeliveryFiscalTimes.AcceptFiscalChequeToday();
			}

			return organization.DineInFiscalTimes.AcceptFiscalChequeToday();
		}


		/// <summary>
		/// Ends both config subscriptions, after which config fields no longer update.
		/// </summary>
		public void Dispose()
		{
			_disposable?.Dispose();
		}
	}
}
