/*
 * Adds the player's tax-rate adjustments to the clan's income after the game's own income
 * calculation. The postfix acts only for the main hero's clan. For each town or castle with a
 * stored rate, it adds the gain or loss against base income as separate lines, named after the
 * settlement and each bound village. Rates below 100 add negative amounts.
 */
using HarmonyLib;
using System;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.SandBox.GameComponents;
using TaleWorlds.Library;




namespace SetSettlementTaxes
{
    [HarmonyPatch(typeof(DefaultClanFinanceModel), "CalculateClanIncomeInternal")]
    class ClanFinancePatch
    {
        static void Postfix(Clan clan, ref ExplainedNumber goldChange, bool applyWithdrawals = false)
        {
            if (clan != Hero.MainHero.Clan)
                return;
            foreach (var settlement in clan.Settlements)
			{
                if ((settlement.IsTown || settlement.IsCastle) && SettlementTaxBehavior.TaxRate.TryGetValue(settlement, out int value))
				{
                    // With a rate of 150 and a town tax of 200, the bonus is 0.5 × 200 = 100. With
                    // a rate of 80 it is -0.2 × 200 = -40, and the int cast cuts toward zero.
                    int bonus = (int)(((value - 100) / 100f) * TownTaxes(settlement.Town));
                    goldChange.Add(bonus, settlement.Name);
					foreach (var boundvillage in settlement.BoundVillages)
					{
                        int villagebonus = (int)(((value - 100) / 100f) * villageIncome(boundvillage));
                        goldChange.Add(villagebonus, boundvillage.Name);
                    }
				}
			}
        }
        static float TownTaxes(Town town)
        {
            return (int)Campaign.Current.Models.SettlementTaxModel.CalculateTownTax(town, false).ResultNumber;
        }
        private static float villageIncome(Village village)
        {
            // Looted or raided villages give 0. Otherwise income is a fifth of accumulated trade
            // tax, raised by the governor's perks. SetTaxVM.villageIncome takes the same steps for
            // its preview.
            int income = village.VillageState == Village.VillageStates.Looted || village.VillageState == Village.VillageStates.BeingRaided ? 0 : (int)(village.TradeTaxAccumulated / 5.0);
            if (village.Bound.Town != null && village.Bound.Town.Governor != null && village.Bound.Town.Governor.GetPerkValue(DefaultPerks.Scouting.ForestKin))
                income += MathF.Round(income * DefaultPerks.Scouting.ForestKin.SecondaryBonus * 0.01f);
            if (village.Bound?.Town?.Governor != null && village.Bound.Town.Governor.GetPerkValue(DefaultPerks.Steward.Logistician))
                income += MathF.Round(income * DefaultPerks.Steward.Logistician.SecondaryBonus * 0.01f);
            return income;
        }
    }
}
