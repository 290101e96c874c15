// Stands in for the loyalty back end ("PridaRo"): seed and state of one tenant (CrmId), and the
// request bodies the routes read (names match case-insensitively, unknown fields are ignored).
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace PridaRoBackEnd
{
    /// <summary>
    /// Seed and live state of one CrmId. The tenant seeded with CrmId "*" is the template copied
    /// for every CrmId that has no tenant of its own.
    /// </summary>
    public sealed class Tenant
    {
        public string CrmId { get; set; }

        public List<Guest> Guests { get; set; } = new List<Guest>();

        public BonusCampaign BonusCampaign { get; set; }

        public List<DiscountCampaign> DiscountCampaigns { get; set; } = new List<DiscountCampaign>();

        public List<GiftCampaign> GiftCampaigns { get; set; } = new List<GiftCampaign>();

        /// <summary>Bonuses and gifts preset for external orders, keyed by Order.ExternalNumber.</summary>
        public List<OrderPreset> OrderPresets { get; set; } = new List<OrderPreset>();

        public GuestAdditionSettings GuestAdditionSettings { get; set; } = new GuestAdditionSettings();

        /// <summary>Channel name (e.g. "VkontakteCommunicationChannel") to enabled.</summary>
        public Dictionary<string, bool> NotificationChannels { get; set; } = new Dictionary<string, bool>();

        /// <summary>Receipt QR print settings; null means no QR block.</summary>
        public ReceiptQr ReceiptQr { get; set; }

        public Dictionary<Guid, OrderState> Orders { get; } = new Dictionary<Guid, OrderState>();

        /// <summary>Bonus payments keyed by TransactionId.</summary>
        public Dictionary<Guid, Payment> Payments { get; } = new Dictionary<Guid, Payment>();

        public List<SentCode> SentCodes { get; } = new List<SentCode>();

        public List<PaymentTypeRegistration> RegisteredPaymentTypes { get; } = new List<PaymentTypeRegistration>();
    }

    public sealed class Guest
    {
        public Guid Id { get; set; }

        public string FirstName { get; set; }

        public string LastName { get; set; }

        public string MiddleName { get; set; }

        /// <summary>E.164, e.g. +79161234567.</summary>
        public string PhoneNumber { get; set; }

        public DateTimeOffset? BirthDate { get; set; }

        public string Comment { get; set; }

        /// <summary>Bonus wallet balance (the wallet is BonusCampaign.WalletId).</summary>
        public decimal Balance { get; set; }

        public Rank Rank { get; set; }

        public List<Consent> Consents { get; set; } = new List<Consent>();

        /// <summary>Numeric card code; one that fits in int arrives by external code, a longer one by QR.</summary>
        public string CardCode { get; set; }

        public string QrToken { get; set; }

        /// <summary>Remaining gifts per gift campaign id; drops at order close.</summary>
        public Dictionary<Guid, int> GiftCounts { get; set; } = new Dictionary<Guid, int>();
    }

    public sealed class Rank
    {
        public string RankName { get; set; }

        public int CashbackPercentage { get; set; }

        public int WriteOffPercentage { get; set; }
    }

    public sealed class Consent
    {
        /// <summary>0 personal data processing, 1 marketing, 2 loyalty rules.</summary>
        public int ConsentType { get; set; }

        public bool IsAccepted { get; set; }
    }

    public sealed class BonusCampaign
    {
        public Guid Id { get; set; }

        public Guid WalletId { get; set; }

        public string Name { get; set; }
    }

    public sealed class DiscountCampaign
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        /// <summary>Host discount type id; unique across all campaigns.</summary>
        public Guid RmsDiscountTypeId { get; set; }

        public decimal Percent { get; set; }

        /// <summary>With neither codes nor categories every product qualifies.</summary>
        public List<string> ProductCodes { get; set; } = new List<string>();

        public List<string> Categories { get; set; } = new List<string>();

        public decimal MinOrderSum { get; set; }
    }

    public sealed class GiftCampaign
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        /// <summary>Host discount type id; unique across all campaigns.</summary>
        public Guid RmsDiscountTypeId { get; set; }

        public Guid RewardId { get; set; }

        /// <summary>Null when the campaign names categories only; sent as it is.</summary>
        public List<GiftProduct> Products { get; set; }

        /// <summary>Null when the campaign names products only; sent as it is.</summary>
        public List<string> Categories { get; set; }
    }

    public sealed class GiftProduct
    {
        /// <summary>Host product number.</summary>
        public string Code { get; set; }

        /// <summary>Host size name, a comma list, or null.</summary>
        public string Size { get; set; }
    }

    public sealed class OrderPreset
    {
        public string ExternalNumber { get; set; }

        public decimal? Bonuses { get; set; }

        public List<PresetGift> Gifts { get; set; } = new List<PresetGift>();
    }

    public sealed class PresetGift
    {
        public Guid GiftCampaignId { get; set; }

        public string ProductCode { get; set; }
    }

    public sealed class GuestAdditionSettings
    {
        public bool RequireGuestConfirmation { get; set; }

        public bool ByPhoneNumberWithSmsVerification { get; set; }

        public bool ByPhoneNumberWithoutVerification { get; set; }

        public bool ByDynamicCodes { get; set; }

        public bool ByStaticCodes { get; set; }
    }

    public sealed class ReceiptQr
    {
        /// <summary>1 precheque, 2 fiscal cheque, 3 delivery invoice, 4 payment receipt.</summary>
        public List<int> ReceiptTypes { get; set; } = new List<int>();

        public string CallToActionText { get; set; }

        public string QrLink { get; set; }
    }

    public sealed class OrderState
    {
        public Guid Id { get; set; }

        public Guid? GuestId { get; set; }

        /// <summary>The last order snapshot received.</summary>
        public OrderDto Order { get; set; }

        public JObject Delivery { get; set; }

        public int? DeliveryStatus { get; set; }

        public DateTimeOffset? ActualDeliveryTime { get; set; }

        /// <summary>Remembered gift selections (reward id, order item id).</summary>
        public List<SelectedReward> Selections { get; set; } = new List<SelectedReward>();

        /// <summary>Bonuses held for the order (pre-hold of a preset).</summary>
        public decimal Reservation { get; set; }

        public bool Closed { get; set; }

        public bool Aborted { get; set; }

        /// <summary>Cashback accrued at close.</summary>
        public decimal Accrued { get; set; }
    }

    public sealed class SelectedReward
    {
        /// <summary>Reward id of the gift campaign.</summary>
        public Guid Id { get; set; }

        public Guid OrderItemPositionId { get; set; }
    }

    public enum PaymentState
    {
        Debited,
        Cancelled,
        Refunded,
    }

    public sealed class Payment
    {
        public Guid TransactionId { get; set; }

        public Guid OrderId { get; set; }

        public Guid GuestId { get; set; }

        public Guid WalletId { get; set; }

        public decimal Sum { get; set; }

        public PaymentState State { get; set; }
    }

    public sealed class SentCode
    {
        public string Code { get; set; }

        public Guid GuestId { get; set; }

        /// <summary>"sms" or "vk".</summary>
        public string Channel { get; set; }

        public DateTimeOffset ExpiresAt { get; set; }

        public bool Used { get; set; }
    }

    /// <summary>Body of register-payment-type, kept as sent.</summary>
    public sealed class PaymentTypeRegistration
    {
        public string CrmId { get; set; }

        public string PaymentSystemKey { get; set; }

        public string PaymentSystemName { get; set; }
    }

    /// <summary>A registered terminal; also the body of terminal register and login.</summary>
    public sealed class Terminal
    {
        public string CrmId { get; set; }

        public string TerminalId { get; set; }

        public string Secret { get; set; }
    }

    public sealed class Token
    {
        public string Value { get; set; }

        public string CrmId { get; set; }

        public string TerminalId { get; set; }

        public DateTimeOffset ExpiresAt { get; set; }
    }

    public sealed class OrderDto
    {
        public Guid Id { get; set; }

        public List<OrderItemDto> Items { get; set; } = new List<OrderItemDto>();

        public int Number { get; set; }

        public string OpenTimeString { get; set; }

        public string CloseTimeString { get; set; }

        public string ExternalNumber { get; set; }

        public decimal? SumAfterAllDiscounts { get; set; }
    }

    public sealed class OrderItemDto
    {
        public Guid? Id { get; set; }

        public Guid? ParentId { get; set; }

        public string ProductCode { get; set; }

        public string ProductName { get; set; }

        public string ProductCategory { get; set; }

        public string Size { get; set; }

        public decimal Amount { get; set; }

        /// <summary>Cost before discounts.</summary>
        public decimal Sum { get; set; }

        public decimal? SumAfterAllDiscounts { get; set; }

        /// <summary>0 product, 1 compound component, 2 modifier, 3 common modifier.</summary>
        public int ItemType { get; set; }
    }

    /// <summary>Body of create, update and close of table and delivery orders.</summary>
    public sealed class OrderRequest
    {
        public OrderDto Order { get; set; }

        public JObject Delivery { get; set; }

        public Guid? GuestId { get; set; }

        public List<SelectedReward> SelectedRewards { get; set; }

        public string GuestPhoneNumber { get; set; }
    }

    /// <summary>Body of pay, cancel-payment, refund, abort and remove-guest-from-order.</summary>
    public sealed class PaymentRequest
    {
        public Guid OrderId { get; set; }

        public WalletPayment Payment { get; set; }

        public Guid TransactionId { get; set; }
    }

    public sealed class WalletPayment
    {
        public Guid WalletId { get; set; }

        public decimal Sum { get; set; }
    }

    public sealed class DeliveryStatusRequest
    {
        public Guid OrderId { get; set; }

        public int DeliveryStatus { get; set; }

        public DateTimeOffset? ActualDeliveryTime { get; set; }
    }

    /// <summary>Body of guest-comment and of the SMS and VK send-code routes.</summary>
    public sealed class GuestRequest
    {
        public Guid GuestId { get; set; }

        public string Comment { get; set; }
    }
}
