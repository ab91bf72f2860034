/*
 * Backs the tax dialog for one settlement: it holds a pending rate and shows its effect on
 * loyalty, prosperity and income. The constructor loads the stored rate or 100, builds the display
 * texts and the loyalty and prosperity rows, and sets up the income tooltip. Each change to
 * CurrentTaxRate recomputes the percent, effect and gold texts from the new rate. Close and Apply
 * both tear the dialog down through SettlementTaxBehavior.DeleteVMLayer. Only Apply writes the
 * rate into SettlementTaxBehavior.TaxRate and refreshes the clan screen row.
 */
using System;
using System.Collections.Generic;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.ViewModelCollection;
using TaleWorlds.CampaignSystem.ViewModelCollection.ArmyManagement;
using TaleWorlds.CampaignSystem.ViewModelCollection.ClanManagement;
using TaleWorlds.CampaignSystem.ViewModelCollection.SiegeManagement;
using TaleWorlds.Core;
using TaleWorlds.Core.ViewModelCollection;
using TaleWorlds.Library;
using TaleWorlds.Localization;




namespace SetSettlementTaxes
{
    public class SetTaxVM : ViewModel
    {
        private Settlement _settlement;
        /// <summary>
        /// Pending rate in percent, where 100 means no change. It is kept apart from the stored
        /// rate until Apply runs.
        /// </summary>
        private int _current_tax_rate;
        private string _current_tax_rate_text;
        private MBBindingList<SelectableFiefItemPropertyVM> _itemProperties;
        private string _loyalty_effects_text;
        private string _prosperity_effects_text;
        private string _gold_text;
        private BasicTooltipViewModel _base_gold_tooltip;
        /// <summary>
        /// The clan screen row that opened the dialog; Apply refreshes it so the row shows the new
        /// rate.
        /// </summary>
        private ClanSettlementItemVM _clan_settlement_itemVM;

        public SetTaxVM(Settlement settlement, ClanSettlementItemVM clanSettlementItemVM)
        {
            _clan_settlement_itemVM = clanSettlementItemVM;
            ItemProperties = new MBBindingList<SelectableFiefItemPropertyVM>();
            _settlement = settlement;
            // A settlement with no stored rate starts at 100, so every effect reads 0.0 and the
            // gold text shows base × 100%.
            if (SettlementTaxBehavior.TaxRate.TryGetValue(_settlement, out int rate))
            {
                _current_tax_rate = rate;
            }
            else
            {
                _current_tax_rate = 100;
            }
            _current_tax_rate_text = _current_tax_rate.ToString() + "%";
            // Only positive values get a "+" prefix, because negatives already carry "-" from
            // ToString. A rate of 100 shows "0.0".
            LoyaltyEffectsText = (LoyaltyEffects > 0f ? "+" : "") + LoyaltyEffects.ToString("0.0");
            ProsperityEffectsText = (ProsperityEffects > 0f ? "+" : "") + ProsperityEffects.ToString("0.0");
            // Shows base income times rate, e.g. "200.0 X 150% = 300.0". This is the full taxed
            // income, while ClanFinancePatch adds only the part above or below the base.
            GoldText = Basegold().ToString("0.0") + " X " + CurrentTaxRateText + " = " + (Basegold() * CurrentTaxRate/100f).ToString("0.0");
            // The lambda runs each time the hint opens, so the tooltip reflects current town and
            // village figures rather than those at construction.
            _base_gold_tooltip = new BasicTooltipViewModel(() => goldHint());
            RefreshValues();
        }
        /// <summary>
        /// Lists the town tax and each bound village's income as separate entries. The total passed
        /// beside them comes from Basegold, which sums the same parts.
        /// </summary>
        private List<TooltipProperty> goldHint()
        {
            ExplainedNumber explainedNumber = new ExplainedNumber(0f, true);
            explainedNumber.Add(TownTaxes(), _settlement.Name);
            foreach (var village in _settlement.BoundVillages)
            {
                explainedNumber.Add(villageIncome(village), village.Name);
            }
            return CampaignUIHelper.GetTooltipForAccumulatingProperty("Base Tax", Basegold(), explainedNumber);
            
        }
        public void ExecuteBeginHint() => _base_gold_tooltip.ExecuteBeginHint();

        public void ExecuteEndHint() => _base_gold_tooltip.ExecuteEndHint();
        public override void RefreshValues()
        {
            base.RefreshValues();
            UpdateProperties();
        }
        private void UpdateProperties()
        {

            // Clearing first keeps repeated RefreshValues calls from stacking duplicate rows.
            ItemProperties.Clear();
            var loyaltyTooltip = new BasicTooltipViewModel(() => CampaignUIHelper.GetTownLoyaltyTooltip(this._settlement.Town));
            // The int cast drops the fraction of the change, so a change of -0.7 shows as 0.
            int town_loyalty_change = (int)this._settlement.Town.LoyaltyChange;
            // The warning flag is raised only for towns, not castles, and only while loyalty is
            // below the model's rebellion threshold.
            bool isWarning = _settlement.IsTown && _settlement.Town.Loyalty < Campaign.Current.Models.SettlementLoyaltyModel.RebelliousStateStartLoyaltyThreshold;
            ItemProperties.Add(new SelectableFiefItemPropertyVM(GameTexts.FindText("str_loyalty").ToString(), string.Format("{0:0.#}", this._settlement.Town.Loyalty), town_loyalty_change, SelectableItemPropertyVM.PropertyType.Loyalty, loyaltyTooltip, isWarning));
            var prosperityTooltip = new BasicTooltipViewModel(() => CampaignUIHelper.GetTownProsperityTooltip(this._settlement.Town));
            int town_prosperity_change = (int)this._settlement.Town.ProsperityChange;
            // The prosperity row appears only for fortifications; the loyalty row above is always
            // added.
            if (this._settlement.IsFortification)
                ItemProperties.Add(new SelectableFiefItemPropertyVM(GameTexts.FindText("str_prosperity").ToString(), this._settlement.Prosperity.ToString(), town_prosperity_change, SelectableItemPropertyVM.PropertyType.Prosperity, prosperityTooltip, false));
        }

        [DataSourceProperty]
        public int CurrentTaxRate
        {
            get
            {
                return this._current_tax_rate;
            }
            set
            {
                // An unchanged value returns early, so no texts are rebuilt or notified.
                if (value == this._current_tax_rate)
                    return;
                this._current_tax_rate = value;
                this.OnPropertyChangedWithValue(value, "CurrentTaxRate");
                // The field is set before the texts are rebuilt because LoyaltyEffects and
                // ProsperityEffects read _current_tax_rate. A stale field would show the previous
                // rate's effects.
                this.CurrentTaxRateText = this._current_tax_rate.ToString() + "%";
                this.LoyaltyEffectsText = (LoyaltyEffects > 0f ? "+" : "") + LoyaltyEffects.ToString("0.0");
                this.ProsperityEffectsText = (ProsperityEffects > 0f ? "+" : "") + ProsperityEffects.ToString("0.0");
                // With a base of 200 and a rate of 120 this gives "200.0 X 120% = 240.0". Basegold
                // is evaluated twice, recomputing town and village income each time.
                GoldText = Basegold().ToString("0.0") + " X " + CurrentTaxRateText + " = " + (Basegold() * CurrentTaxRate/ 100f).ToString("0.0");
            }
        }
        /// <summary>
        /// Base income at rate 100: the town tax plus each bound village's income, with no tax-rate
        /// adjustment applied.
        /// </summary>
        public float Basegold()
		{
            float taxes = TownTaxes();
            foreach (var village in _settlement.BoundVillages)
			{
                taxes += villageIncome(village);
			}
            return taxes;
		}
        private float TownTaxes()
		{
            // The tax model's result is cut to a whole number before being returned as a float, so
            // both the preview and ClanFinancePatch start from the same integer.
            return (int)Campaign.Current.Models.SettlementTaxModel.CalculateTownTax(_settlement.Town, false).ResultNumber;
        }
        private float villageIncome(Village village)
		{
            // Raided or looted villages count as 0. Otherwise it takes a fifth of accumulated
            // trade tax, for example 503 → 100. Each governor perk then adds its rounded
            // percentage of that amount.
            int income = village.VillageState == Village.VillageStates.Looted || village.VillageState == Village.VillageStates.BeingRaided ? 0 : (int)(village.TradeTaxAccumulated / 5.0);
            if (village.Bound.Town != null && village.Bound.Town.Governor != null && village.Bound.Town.Governor.GetPerkValue(DefaultPerks.Scouting.ForestKin))
                income += MathF.Round(income * DefaultPerks.Scouting.ForestKin.SecondaryBonus * 0.01f);
            if (village.Bound?.Town?.Governor != null && village.Bound.Town.Governor.GetPerkValue(DefaultPerks.Steward.Logistician))
                income += MathF.Round(income * DefaultPerks.Steward.Logistician.SecondaryBonus * 0.01f);
            return income;
        }

        [DataSourceProperty]
        public string CurrentTaxRateText
        {
            get
            {
                return this._current_tax_rate_text;
            }
            set
            {
                if (value == this._current_tax_rate_text)
                    return;
                this._current_tax_rate_text = value;
                this.OnPropertyChangedWithValue(value, "CurrentTaxRateText");
            }
        }
        [DataSourceProperty]
        public string GoldText
        {
            get
            {
                return this._gold_text;
            }
            set
            {
                if (value == this._gold_text)
                    return;
                this._gold_text = value;
                this.OnPropertyChangedWithValue(value, "GoldText");
            }
        }
        [DataSourceProperty]
        public float LoyaltyEffects
        {
            get
            {
                // At a rate of 150 this is (50) × -0.03 = -1.5; at 100 it is 0.
                return (float)((this._current_tax_rate - 100) * -0.03);
            }
        }

        [DataSourceProperty]
        public string LoyaltyEffectsText
        {
            get
            {
                return this._loyalty_effects_text;
            }
            set
            {
                if (value == this._loyalty_effects_text)
                    return;
                this._loyalty_effects_text = value;
                this.OnPropertyChangedWithValue(value, "LoyaltyEffectsText");
            }
        }
        [DataSourceProperty]
        public float ProsperityEffects
        {
            get
            {
                // At a rate of 150 this is (50) × -0.1 = -5.0; at 60 it is +4.0.
                return (float)((this._current_tax_rate - 100) * -0.1);
            }
        }

        [DataSourceProperty]
        public string ProsperityEffectsText
        {
            get
            {
                return this._prosperity_effects_text;
            }
            set
            {
                if (value == this._prosperity_effects_text)
                    return;
                this._prosperity_effects_text = value;
                this.OnPropertyChangedWithValue(value, "ProsperityEffectsText");
            }
        }
        [DataSourceProperty]
        public MBBindingList<SelectableFiefItemPropertyVM> ItemProperties
        {
            get
            {
                return this._itemProperties;
            }
            set
            {
                if (value == this._itemProperties)
                    return;
                this._itemProperties = value;
                this.OnPropertyChangedWithValue(value, "ItemProperties");
            }
        }
        /// <summary>
        /// Closing discards the pending rate; the stored rate, if any, stays as it was.
        /// </summary>
        public void Close() => SettlementTaxBehavior.DeleteVMLayer();
        public void Apply()
        {
            // The old entry is removed first because Dictionary.Add throws when the key already
            // exists.
            if (SettlementTaxBehavior.TaxRate.TryGetValue(this._settlement, out _))
            {
                SettlementTaxBehavior.TaxRate.Remove(this._settlement);
            }
            SettlementTaxBehavior.TaxRate.Add(this._settlement, CurrentTaxRate);
            SettlementTaxBehavior.DeleteVMLayer();
            // The row is refreshed after the dialog is removed so the clan screen picks up the
            // saved rate.
            _clan_settlement_itemVM.RefreshValues();
        }

    }
}
