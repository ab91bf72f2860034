/*
 * Adds a "Tax Rate" line to the loyalty change of player-owned towns that have a stored rate. It
 * is -0.03 per point above 100, so 150 gives -1.5 and 50 gives +1.5, the same figure
 * SetTaxVM.LoyaltyEffects previews.
 */
using HarmonyLib;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.MapEvents;
using TaleWorlds.CampaignSystem.Party;
using TaleWorlds.CampaignSystem.SandBox.GameComponents;
using TaleWorlds.CampaignSystem.SandBox.View.Map;
using TaleWorlds.Localization;




namespace SetSettlementTaxes
{
    [HarmonyPatch(typeof(DefaultSettlementLoyaltyModel), "CalculateLoyaltyChangeInternal")]
    class LoyaltyPatch
    {
        static void Postfix(Town town, ref ExplainedNumber __result)
        {
            if (SettlementTaxBehavior.TaxRate.TryGetValue(town.Settlement, out int rate) && town.OwnerClan == Hero.MainHero.Clan)
            {
                __result.Add((rate - 100) * -0.03f, new TextObject("Tax Rate"));
            }
        }
    }
}
