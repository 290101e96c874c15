/*
 * Groups a campaign's rewards with PossibleRewardsCount, the cap that the reward screen's
 * converters check selections against.
 */
using System;
using System.Collections.Generic;

namespace Resto.Front.Api.FenviLix.Models.PluginModels;
public sealed class MarketingCampaignRewardInfo
{
    public Guid Id { get; set; }
    public string Name { get; set; }
    public int PossibleRewardsCount { get; set; }

    public List<PluginRewardInfo> Rewards { get; set; }
}
