/*
 * Runs xUnit checks on the loaded module against the stubbed game. The module initializer loads
 * the module once. Each test's constructor builds a fresh campaign and starts it through
 * ModuleLoader so the module can add its behaviour. It also lays out a player clan with a town, a
 * working village, a looted village and a castle, plus one town of another clan. Tax rates, the
 * dialog layer, the top screen and the main hero are static, so the constructor resets them, and
 * tests run one at a time. Tests open the dialog as a player would, by shift-clicking a fief row,
 * and read it only through what its view binds.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using HarmonyLib;
using SetSettlementTaxes;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.ViewModelCollection.ClanManagement;
using TaleWorlds.Core;
using TaleWorlds.Engine.GauntletUI;
using TaleWorlds.Engine.Screens;
using TaleWorlds.GauntletUI.Data;
using TaleWorlds.InputSystem;
using TaleWorlds.MountAndBlade;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class ModuleTests
{
    // The game loads the module once, before any test reaches its types.
    [ModuleInitializer]
    internal static void LoadModule() => ModuleLoader.LoadModules();

    /// <summary>
    /// Campaign's constructor sets Campaign.Current, so the models and stubs of each test reach
    /// this test's campaign.
    /// </summary>
    private readonly Campaign campaign = new Campaign();
    private readonly Clan clan = new Clan(), otherClan = new Clan();
    private readonly Town town, castle, otherTown;

    public ModuleTests()
    {
        ModuleLoader.StartGame(new Game(campaign), campaign.Starter);
        Hero.MainHero = new Hero { Clan = clan };
        town = new Town(new Settlement("Town", clan) { Prosperity = 4000 }, false) { Loyalty = 50 };
        new Village("Village", town.Settlement) { TradeTaxAccumulated = 500 };
        new Village("Looted", town.Settlement) { TradeTaxAccumulated = 500, VillageState = Village.VillageStates.Looted };
        castle = new Town(new Settlement("Castle", clan) { Prosperity = 1000 }, true);
        otherTown = new Town(new Settlement("Other town", otherClan) { Prosperity = 4000 }, false);
        // Kept rates and the open dialog are static and outlive a test; without these two calls, a
        // rate or layer left by one test would change the next.
        SettlementTaxBehavior.DeleteVMLayer();
        SettlementTaxBehavior.TaxRate.Clear();
        ScreenManager.TopScreen = new ScreenBase();
    }

    private static GauntletMovie ShiftClick(Settlement settlement)
    {
        var row = new ClanSettlementItemVM(settlement);
        // Holding a shift key turns the click into the tax dialog; the assertion below checks that
        // the normal selection did not also happen.
        Input.SetKeyDown(InputKey.RightShift, true);
        row.OnSettlementSelection();
        Input.SetKeyDown(InputKey.RightShift, false);
        Assert.False(row.IsSelected);
        // The dialog is the single movie on the top screen's last layer; Single throws if the
        // click opened none or several.
        return ((GauntletLayer)ScreenManager.TopScreen.Layers.Last()).Movies.Single();
    }

    /// <summary>
    /// Skips the lines the stub models add themselves, so only the module's lines remain. For this
    /// clan's income those are four lines: Town 200, Village 100, Looted 0 and Castle 50.
    /// </summary>
    private static IEnumerable<(string, float)> AddedLines(ExplainedNumber number, int baseLines) => number.Lines.Skip(baseLines);

    [Fact]
    public void LoadingPatchesTheModelsAndAddsTheBehaviorToCampaignsOnly()
    {
        // The four stub methods must be among all the methods Harmony has patched; each carries
        // NoInlining so that a patch takes hold.
        Assert.Subset(Harmony.GetAllPatchedMethods().Select(method => method.Name).ToHashSet(), new HashSet<string> { "CalculateClanIncomeInternal", "CalculateLoyaltyChangeInternal", "GetSettlementProsperityChangeDueToIssues", "OnSettlementSelection" });
        Assert.IsType<SettlementTaxBehavior>(Assert.Single(campaign.Starter.Behaviors));
        var otherStarter = new CampaignGameStarter();
        // A game whose type is not a Campaign gets no behaviour from the module.
        ModuleLoader.StartGame(new Game(new GameType()), otherStarter);
        Assert.Empty(otherStarter.Behaviors);
    }

    [Fact]
    public void IncomeFollowsKeptRatesOfThePlayersFiefsOnly()
    {
        SettlementTaxBehavior.TaxRate[town.Settlement] = 150;
        SettlementTaxBehavior.TaxRate[castle.Settlement] = 50;
        SettlementTaxBehavior.TaxRate[otherTown.Settlement] = 150;
        var income = campaign.Models.ClanFinanceModel.CalculateClanIncome(clan, true);
        // The base lines are 200 + 100 + 0 + 50 = 350. At 150%, the town and its villages gain
        // half again (100, 50, 0), and the castle at 50% loses half (-25), so 350 + 125 = 475. The
        // other clan's town gets no added line even though its rate is kept.
        Assert.Equal(new[] { ("Town", 100f), ("Village", 50f), ("Looted", 0f), ("Castle", -25f) }, AddedLines(income, 4));
        Assert.Equal(475f, income.ResultNumber);
        Assert.Single(campaign.Models.ClanFinanceModel.CalculateClanIncome(otherClan, true).Lines);

        town.Governor = new Hero { Perks = { DefaultPerks.Scouting.ForestKin, DefaultPerks.Steward.Logistician } };
        // With both perks, the village's 100 becomes 120 and then 132, with 10% of 120 rounded.
        // Half of 132 gives 66, so the added line follows the perk-raised income.
        Assert.Contains(("Village", 66f), AddedLines(campaign.Models.ClanFinanceModel.CalculateClanIncome(clan, true), 4));
    }

    [Fact]
    public void LoyaltyAndProsperityFollowKeptRatesOfThePlayersFiefsOnly()
    {
        SettlementTaxBehavior.TaxRate[town.Settlement] = 150;
        SettlementTaxBehavior.TaxRate[otherTown.Settlement] = 150;
        // At 150%, the lines are -1.5 loyalty and -5 prosperity; the same per-point figures give
        // -0.9 and -3.0 at 130 in the preview test. The other town and the castle, which has no
        // kept rate here, keep only the stub's own line.
        Assert.Equal(("Tax Rate", -1.5f), campaign.Models.SettlementLoyaltyModel.CalculateLoyaltyChange(town, true).Lines.Last());
        Assert.Equal(("Tax Rate", -5f), campaign.Models.SettlementProsperityModel.CalculateProsperityChange(town, true).Lines.Last());
        Assert.Single(campaign.Models.SettlementLoyaltyModel.CalculateLoyaltyChange(otherTown, true).Lines);
        Assert.Single(campaign.Models.SettlementProsperityModel.CalculateProsperityChange(otherTown, true).Lines);
        Assert.Single(campaign.Models.SettlementLoyaltyModel.CalculateLoyaltyChange(castle, true).Lines);
    }

    [Fact]
    public void ShiftClickOpensOneDialogAtTheKeptRate()
    {
        // A plain click keeps the normal selection and opens no layer.
        var row = new ClanSettlementItemVM(town.Settlement);
        row.OnSettlementSelection();
        Assert.True(row.IsSelected);
        Assert.Empty(ScreenManager.TopScreen.Layers);
        SettlementTaxBehavior.TaxRate[castle.Settlement] = 120;
        var dialog = ShiftClick(castle.Settlement);
        Assert.Equal("Taxes", dialog.MovieName);
        Assert.Equal(120, Assert.IsType<SetTaxVM>(dialog.DataSource).CurrentTaxRate);
        // A second shift-click while a dialog is open returns the same dialog rather than stacking
        // another layer.
        Assert.Same(dialog, ShiftClick(town.Settlement));
        Assert.Single(ScreenManager.TopScreen.Layers);
        dialog.Execute("Close");
        // A view that fails to load leaves nothing behind that blocks or fills the next dialog.
        var folders = ModuleLoader.Folders.ToArray();
        // With no module folders, the view cannot be found. The test expects that failure to reach
        // the click as InvalidOperationException, and the next dialog must still open, at 100, for
        // a town with no kept rate.
        ModuleLoader.Folders.Clear();
        Assert.Throws<System.InvalidOperationException>(() => ShiftClick(castle.Settlement));
        ModuleLoader.Folders.AddRange(folders);
        Assert.Equal(100, ShiftClick(town.Settlement).GetValue("CurrentTaxRate"));
    }

    [Fact]
    public void TheDialogPreviewsARate()
    {
        var dialog = ShiftClick(town.Settlement);
        dialog.SetValue("CurrentTaxRate", 130);
        // At 130%, a base tax of 300 becomes 390: the town gives 200 and the village 100, while
        // the looted village adds nothing. Loyalty and prosperity show the effect of 30 points
        // over 100.
        Assert.Equal(new object[] { "130%", "-0.9", "-3.0", "300.0 X 130% = 390.0" }, new[] { "CurrentTaxRateText", "LoyaltyEffectsText", "ProsperityEffectsText", "GoldText" }.Select(dialog.GetValue));
        dialog.Execute("ExecuteBeginHint");
        Assert.Equal(new[] { "Base Tax: 300", "Town: +200", "Village: +100", "Looted: 0" }, InformationManager.Tooltip.Select(line => line.ToString()));
        // Moving the slider and showing the tooltip keep no rate; only Apply does.
        Assert.Empty(SettlementTaxBehavior.TaxRate);
    }

    [Fact]
    public void ApplyKeepsTheRateAndCloseDropsIt()
    {
        SettlementTaxBehavior.TaxRate[town.Settlement] = 120;
        var dialog = ShiftClick(town.Settlement);
        dialog.SetValue("CurrentTaxRate", 140);
        // Apply keeps the slider's value and removes the dialog's layer.
        dialog.Execute("Apply");
        Assert.Empty(ScreenManager.TopScreen.Layers);
        Assert.Equal(140, SettlementTaxBehavior.TaxRate[town.Settlement]);
        dialog = ShiftClick(town.Settlement);
        Assert.Equal(140, dialog.GetValue("CurrentTaxRate"));
        dialog.SetValue("CurrentTaxRate", 60);
        // Close drops the slider's 60 and leaves the kept 140 in place.
        dialog.Execute("Close");
        Assert.Empty(ScreenManager.TopScreen.Layers);
        Assert.Equal(140, SettlementTaxBehavior.TaxRate[town.Settlement]);
    }

    [Fact]
    public void KeptRatesSurviveSaveAndLoad()
    {
        SettlementTaxBehavior.TaxRate[town.Settlement] = 130;
        var save = campaign.Save();
        // Replacing the dictionary rather than clearing it leaves untouched anything the save
        // holds by reference, so the 130 read back can only come from the save.
        SettlementTaxBehavior.TaxRate = new Dictionary<Settlement, int>();
        campaign.Load(save);
        Assert.Equal(130, SettlementTaxBehavior.TaxRate[town.Settlement]);
        var newCampaign = new Campaign();
        // Starting a new campaign empties the kept rates, so rates from the earlier campaign do
        // not carry over.
        ModuleLoader.StartGame(new Game(newCampaign), newCampaign.Starter);
        Assert.Empty(SettlementTaxBehavior.TaxRate);
    }
}
