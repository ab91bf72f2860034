/*
 * Hooks the mod into the game. On module load it applies all Harmony patches in this assembly. On
 * each campaign start it resets the static rate table and registers SettlementTaxBehavior, which
 * saves and loads the rates.
 */
using System.Collections.Generic;
using HarmonyLib;
using TaleWorlds.CampaignSystem;
using TaleWorlds.Core;
using TaleWorlds.MountAndBlade;

namespace SetSettlementTaxes
{
    public class SubModule : MBSubModuleBase
    {

        protected override void OnBeforeInitialModuleScreenSetAsRoot()
        {
            base.OnBeforeInitialModuleScreenSetAsRoot();
        }
        protected override void OnGameStart(Game game, IGameStarter gameStarterObject)
        {
            // Other game types get neither the reset nor the behavior, so rates are neither kept
            // nor saved outside a campaign.
            if (!(game.GameType is Campaign))
                return;
            // The rates are static, so a new campaign must not keep the previous one's.
            SettlementTaxBehavior.TaxRate = new Dictionary<Settlement, int>();
            ((CampaignGameStarter)gameStarterObject).AddBehavior(new SettlementTaxBehavior());
        }



        protected override void OnSubModuleLoad()
        {
            base.OnSubModuleLoad();
            // PatchAll scans this assembly for classes marked with HarmonyPatch and applies each
            // one.
            var harmony = new Harmony("SetSettlementTaxes");
            harmony.PatchAll();
        }
    }
}
