/*
 * Declares the reward operations on a host order. It covers applying selected rewards through an
 * operation service, copying rewards onto an order from cached external data, and removing
 * unavailable, applied or chosen rewards. ApplyRewards and RemoveRewards report their outcome as a
 * bool. RemoveRewards takes an optional edit session, which is null when omitted.
 */
using System;
using System.Collections.Generic;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.FenviLix.Models.OrderProcessing.Loyalty;
using Resto.Front.Api.FenviLix.Models.PluginModels;
using Resto.Front.Api.Editors;
using Resto.Front.Api.UI;

namespace Resto.Front.Api.FenviLix.Core.Services.Contracts
{
    public interface IRewardService
    {
        bool ApplyRewards(IOrder order, IOperationService operationService, List<PluginRewardInfo> selectedRewards);

        void ApplyRewardsToExternalOrder(IOrder order, OrderCache cachedRecord, IReadOnlyCollection<AppliedRewardDto> appliedRewards);

        void RemoveUnavailableRewards((IOrder order, IOperationService operationService, IViewManager viewManager) context);

        void RemoveAppliedRewards(OrderCache cachedRecord, IOrder order, IOperationService operationService);

        void RemoveAppliedLoyalty(OrderCache cachedRecord, IOrder order, IOperationService operationService);

        bool RemoveRewards(OrderCache cachedRecord, IOrder order, IOperationService operationService, List<PluginRewardInfo> rewardsToRemove, IEditSession editSession = null);

        /// <summary>
        /// Returns the guest's marketing campaign rewards for the order with this id.
        /// </summary>
        List<MarketingCampaignRewardInfo> GetGuestRewards(Guid orderId);
    }
}
