using System;
using System.Collections.Generic;
using System.Linq;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.SandBox.View.Map;
using TaleWorlds.CampaignSystem.ViewModelCollection.ClanManagement;
using TaleWorlds.Core;
using TaleWorlds.Engine.GauntletUI;
using TaleWorlds.Engine.Screens;
using TaleWorlds.GauntletUI.Data;
using TaleWorlds.GauntletUI.PrefabSystem;
using TaleWorlds.Library;




namespace SetSettlementTaxes
{
    public class SettlementTaxBehavior : CampaignBehaviorBase
    {
        /// <summary>
        /// Keyed by settlement with percent values where 100 is neutral. It is static, so it is
        /// shared by all instances; each campaign starts it empty (SubModule.OnGameStart) and loading
        /// replaces it through SyncData.
        /// </summary>
        public static Dictionary<Settlement, int> TaxRate = new Dictionary<Settlement, int>();
        private static GauntletLayer layer;


        private static GauntletMovie gauntletMovie;

        private static SetTaxVM setTaxVM;


        public override void RegisterEvents()
        {
        }

        public static void CreateVMLayer(Settlement settlement, ClanSettlementItemVM clanSettlementItemVM)
        {
            try
            {
                // Only one dialog can be open at a time; further shift-clicks while it is open are
                // ignored.
                if (layer != null)
                    return;
                layer = new GauntletLayer(1000, "GauntletLayer", false);
                // DeleteVMLayer clears setTaxVM, so a new dialog always builds a fresh view model
                // for the settlement clicked.
                if (setTaxVM == null)
                    setTaxVM = new SetTaxVM(settlement, clanSettlementItemVM);
                // Loads the Gauntlet movie named "Taxes", which has to exist as a prefab in the
                // module.
                gauntletMovie = (GauntletMovie)layer.LoadMovie("Taxes", setTaxVM);
                // Takes all input so that clicks do not reach the clan screen underneath while the
                // dialog is open.
                layer.InputRestrictions.SetInputRestrictions(true, InputUsageMask.All);
                ScreenManager.TopScreen.AddLayer(layer);
                layer.IsFocusLayer = true;
                ScreenManager.TrySetFocus(layer);





            }
            catch (Exception ex)
            {
                // Exceptions are shown in game and logged instead of being rethrown, so a failed
                // dialog does not end the campaign; the half-built dialog is removed so a later
                // shift-click can open it again.
                InformationManager.DisplayMessage(new InformationMessage(ex.ToString()));
                Console.WriteLine(ex);
                DeleteVMLayer();
            }
        }

        public static void DeleteVMLayer()
        {
            if (layer != null)
            {
                layer.InputRestrictions.ResetInputRestrictions();
                layer.IsFocusLayer = false;
                if (gauntletMovie != null)
                {
                    layer.ReleaseMovie(gauntletMovie);
                }
                ScreenManager.TopScreen.RemoveLayer(layer);
            }
            // The static fields are cleared even when no layer exists, so CreateVMLayer can always
            // open again afterwards.
            layer = null;
            gauntletMovie = null;
            setTaxVM = null;
        }



        public override void SyncData(IDataStore dataStore)
        {
            // The key "_tax_rate" is part of the save format; renaming it loses the rates stored
            // in existing saves.
            dataStore.SyncData<Dictionary<Settlement, int>>("_tax_rate", ref TaxRate);
        }



    }

}
