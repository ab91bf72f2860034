/*
 * Adds a "Tax Rate" line to the issue-driven prosperity change of player-owned settlements that
 * have a stored rate. It is -0.1 per point above 100, so 150 gives -5 and 70 gives +3, matching
 * SetTaxVM.ProsperityEffects.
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
    [HarmonyPatch(typeof(DefaultSettlementProsperityModel), "GetSettlementProsperityChangeDueToIssues")]
    class ProsperityChangePatch
    {
        static void Postfix(Settlement settlement, ref ExplainedNumber result)
        {
            if (SettlementTaxBehavior.TaxRate.TryGetValue(settlement, out int rate) && settlement.OwnerClan == Hero.MainHero.Clan)
            {
                result.Add((rate - 100) * -0.1f, new TextObject("Tax Rate"));
            }

        }
    }
}
