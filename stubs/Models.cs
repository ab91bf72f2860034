// Stand-in for the game: the campaign rules that the module's patches change, each plain and computed from the campaign's fields.
using System.Linq;
using System.Runtime.CompilerServices;
using TaleWorlds.Library;
using TaleWorlds.Localization;

namespace TaleWorlds.CampaignSystem.SandBox.GameComponents
{
    public class DefaultSettlementTaxModel
    {
        public ExplainedNumber CalculateTownTax(Town town, bool includeDescriptions = false)
        {
            var result = new ExplainedNumber(0f, includeDescriptions);
            // Tax here is a flat 5% of prosperity, so 4000 gives 200; the game's own tax model
            // weighs more factors than prosperity.
            result.Add(town.Settlement.Prosperity * 0.05f, new TextObject("Prosperity"));
            return result;
        }
    }

    public class DefaultClanFinanceModel
    {
        public ExplainedNumber CalculateClanIncome(Clan clan, bool includeDescriptions = false, bool applyWithdrawals = false)
        {
            var goldChange = new ExplainedNumber(0f, includeDescriptions);
            CalculateClanIncomeInternal(clan, ref goldChange, applyWithdrawals);
            return goldChange;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void CalculateClanIncomeInternal(Clan clan, ref ExplainedNumber goldChange, bool applyWithdrawals = false)
        {
            foreach (var settlement in clan.Settlements.Where(settlement => settlement.IsFortification))
            {
                goldChange.Add((int)Campaign.Current.Models.SettlementTaxModel.CalculateTownTax(settlement.Town).ResultNumber, settlement.Name);
                foreach (var village in settlement.BoundVillages)
                    goldChange.Add(VillageIncome(village), village.Name);
            }
        }

        private static int VillageIncome(Village village)
        {
            if (village.VillageState == Village.VillageStates.Looted || village.VillageState == Village.VillageStates.BeingRaided)
                return 0;
            int income = village.TradeTaxAccumulated / 5;
            Hero governor = village.Bound.Town?.Governor;
            foreach (var perk in new[] { DefaultPerks.Scouting.ForestKin, DefaultPerks.Steward.Logistician })
                if (governor != null && governor.GetPerkValue(perk))
                    income += MathF.Round(income * perk.SecondaryBonus * 0.01f);
            return income;
        }
    }

    public class DefaultSettlementLoyaltyModel
    {
        public int RebelliousStateStartLoyaltyThreshold => 25;

        public ExplainedNumber CalculateLoyaltyChange(Town town, bool includeDescriptions = false) => CalculateLoyaltyChangeInternal(town, includeDescriptions);

        [MethodImpl(MethodImplOptions.NoInlining)]
        private ExplainedNumber CalculateLoyaltyChangeInternal(Town town, bool includeDescriptions = false)
        {
            var result = new ExplainedNumber(0f, includeDescriptions);
            result.Add((50f - town.Loyalty) * 0.02f, new TextObject("Drift toward 50"));
            return result;
        }
    }

    public class DefaultSettlementProsperityModel
    {
        public ExplainedNumber CalculateProsperityChange(Town fortification, bool includeDescriptions = false)
        {
            var result = new ExplainedNumber(0f, includeDescriptions);
            result.Add((fortification.Loyalty - 50f) * 0.05f, new TextObject("Loyalty"));
            GetSettlementProsperityChangeDueToIssues(fortification.Settlement, ref result);
            return result;
        }

        /// <summary>The stand-in has no issues (quests), so nothing is added here but by patches.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void GetSettlementProsperityChangeDueToIssues(Settlement settlement, ref ExplainedNumber result) { }
    }
}
