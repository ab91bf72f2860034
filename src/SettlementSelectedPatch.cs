/*
 * Opens the tax dialog when a clan-screen settlement row is selected while either Shift key is
 * held. Returning false skips the game's normal selection; without Shift the original method runs.
 */
using HarmonyLib;
using TaleWorlds.CampaignSystem.ViewModelCollection.ClanManagement;
using TaleWorlds.InputSystem;




namespace SetSettlementTaxes
{
    [HarmonyPatch(typeof(ClanSettlementItemVM), "OnSettlementSelection")]
    class SettlementSelectedPatch
    {
        static bool Prefix(ClanSettlementItemVM __instance)
        {
            if (Input.IsDown(InputKey.LeftShift) || Input.IsDown(InputKey.RightShift))
            {
                SettlementTaxBehavior.CreateVMLayer(__instance.Settlement, __instance);
                return false;
            }
            return true;

        }
    }
}
