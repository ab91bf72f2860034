// Plays the game's part: loads the module, starts a campaign, shift-clicks a fief, sets its tax rate, saves and loads.
using System;
using System.Collections.Generic;
using System.Linq;
using SetSettlementTaxes;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.ViewModelCollection.ClanManagement;
using TaleWorlds.Core;
using TaleWorlds.Engine.GauntletUI;
using TaleWorlds.Engine.Screens;
using TaleWorlds.GauntletUI.Data;
using TaleWorlds.InputSystem;
using TaleWorlds.MountAndBlade;

ModuleLoader.LoadModules();
// The optional first argument is the rate in percent, 150 by default; int.Parse throws on text
// that is not a number, and SetValue below throws when the rate lies outside the dialog slider's
// range.
Play(args.Length > 0 ? int.Parse(args[0]) : 150);

// Module types are reached only here, after the loader has loaded the module.
static void Play(int rate)
{
    var campaign = new Campaign();
    // StartGame runs each sub-module's OnGameStart, where the module adds its behaviour to
    // campaign.Starter; Save and Load below work through those behaviours.
    ModuleLoader.StartGame(new Game(campaign), campaign.Starter);
    var clan = new Clan();
    Hero.MainHero = new Hero { Clan = clan };
    // Riverton's base tax is 4000 × 0.05 = 200, and Millford adds 500 / 5 = 100. Looted Ashby adds
    // 0, and castle Stonehold adds 1000 × 0.05 = 50. Eastmarch belongs to another clan, so it adds
    // nothing to this clan's income.
    var town = new Town(new Settlement("Riverton", clan) { Prosperity = 4000 }, false) { Loyalty = 60 };
    new Village("Millford", town.Settlement) { TradeTaxAccumulated = 500 };
    new Village("Ashby", town.Settlement) { TradeTaxAccumulated = 400, VillageState = Village.VillageStates.Looted };
    new Town(new Settlement("Stonehold", clan) { Prosperity = 1000 }, true) { Loyalty = 50 };
    new Town(new Settlement("Eastmarch", new Clan()) { Prosperity = 3000 }, false);
    Console.WriteLine("Clan income:\n" + campaign.Models.ClanFinanceModel.CalculateClanIncome(clan, true));

    // The key is held only across the click, so the module opens the tax dialog instead of the
    // row's normal selection.
    Input.SetKeyDown(InputKey.LeftShift, true);
    ScreenManager.TopScreen = new ScreenBase();
    new ClanSettlementItemVM(town.Settlement).OnSettlementSelection();
    Input.SetKeyDown(InputKey.LeftShift, false);
    var dialog = ((GauntletLayer)ScreenManager.TopScreen.Layers.Last()).Movies.Single();
    Console.WriteLine($"\nTax dialog \"{dialog.MovieName}\" for {town.Settlement.Name}:");
    PrintDialog(dialog);
    // A tooltip exists only between ExecuteBeginHint and ExecuteEndHint, so it is read in between.
    dialog.Execute("ExecuteBeginHint");
    Console.WriteLine("Base tax tooltip:\n  " + string.Join("\n  ", InformationManager.Tooltip));
    dialog.Execute("ExecuteEndHint");
    dialog.SetValue("CurrentTaxRate", rate);
    Console.WriteLine($"\nSlider moved to {rate}:");
    PrintDialog(dialog);
    dialog.Execute("Apply");

    Console.WriteLine($"\nApplied. Clan income:\n{campaign.Models.ClanFinanceModel.CalculateClanIncome(clan, true)}");
    Console.WriteLine($"{town.Settlement.Name} loyalty change:\n{campaign.Models.SettlementLoyaltyModel.CalculateLoyaltyChange(town, true)}");
    Console.WriteLine($"{town.Settlement.Name} prosperity change:\n{campaign.Models.SettlementProsperityModel.CalculateProsperityChange(town, true)}");

    DataStore save = campaign.Save();
    // With a fresh dictionary here, the rate printed after Load can only come from the save.
    SettlementTaxBehavior.TaxRate = new Dictionary<Settlement, int>();
    campaign.Load(save);
    Console.WriteLine($"\nSaved, started again with no rates kept, loaded: {town.Settlement.Name} is taxed at {SettlementTaxBehavior.TaxRate[town.Settlement]}%");
}

static void PrintDialog(GauntletMovie dialog)
{
    foreach (var property in new[] { "CurrentTaxRateText", "LoyaltyEffectsText", "ProsperityEffectsText", "GoldText" })
        Console.WriteLine($"  {property}: {dialog.GetValue(property)}");
    foreach (var item in (IEnumerable<SelectableFiefItemPropertyVM>)dialog.GetValue("ItemProperties"))
        Console.WriteLine("  " + item);
}
