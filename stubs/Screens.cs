// Stand-in for the game: its screens, layers, views (movies), tooltips and the clan screen's rows.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Xml.Linq;
using TaleWorlds.Core;
using TaleWorlds.Core.ViewModelCollection;
using TaleWorlds.GauntletUI.Data;
using TaleWorlds.Library;
using TaleWorlds.MountAndBlade;

namespace TaleWorlds.Engine.Screens
{
    public class InputRestrictions
    {
        public InputUsageMask Mask { get; private set; }
        /// <summary>
        /// Only the mask is kept here and the mouse-visibility argument is ignored, whereas the
        /// game's restrictions also show or hide the cursor.
        /// </summary>
        public void SetInputRestrictions(bool isMouseVisible = true, InputUsageMask mask = InputUsageMask.All) => Mask = mask;
        public void ResetInputRestrictions() => Mask = InputUsageMask.None;
    }

    public class ScreenLayer
    {
        public InputRestrictions InputRestrictions { get; } = new InputRestrictions();
        public bool IsFocusLayer { get; set; }
    }

    public class ScreenBase
    {
        public List<ScreenLayer> Layers { get; } = new List<ScreenLayer>();
        public void AddLayer(ScreenLayer layer) => Layers.Add(layer);
        public void RemoveLayer(ScreenLayer layer)
        {
            Layers.Remove(layer);
            if (ScreenManager.FocusedLayer == layer)
                ScreenManager.FocusedLayer = null;
        }
    }

    public static class ScreenManager
    {
        public static ScreenBase TopScreen { get; set; }
        public static ScreenLayer FocusedLayer { get; internal set; }
        public static void TrySetFocus(ScreenLayer layer) { if (layer.IsFocusLayer) FocusedLayer = layer; }
    }
}

namespace TaleWorlds.Engine.GauntletUI
{
    public class GauntletLayer : TaleWorlds.Engine.Screens.ScreenLayer
    {
        public List<GauntletMovie> Movies { get; } = new List<GauntletMovie>();
        /// <summary>
        /// The constructor ignores its order, category and clearing arguments, which the game uses
        /// to place and handle the layer.
        /// </summary>
        public GauntletLayer(int localOrder, string categoryId = "GauntletLayer", bool shouldClear = false) { }

        /// <summary>Finds GUI/Prefabs/name.xml in the loaded modules' folders; a missing view throws.</summary>
        public IGauntletMovie LoadMovie(string movieName, ViewModel dataSource)
        {
            string path = ModuleLoader.Folders.Select(folder => Path.Combine(folder, "GUI", "Prefabs", movieName + ".xml")).FirstOrDefault(File.Exists)
                ?? throw new FileNotFoundException("No loaded module has the view " + movieName);
            var movie = new GauntletMovie(movieName, XElement.Load(path), dataSource);
            Movies.Add(movie);
            return movie;
        }

        public void ReleaseMovie(IGauntletMovie movie) => Movies.Remove((GauntletMovie)movie);
    }
}

namespace TaleWorlds.GauntletUI.Data
{
    public interface IGauntletMovie
    {
        ViewModel DataSource { get; }
    }

    /// <summary>A view and its data source; the game's part reaches the data source only through what the view binds.</summary>
    public class GauntletMovie : IGauntletMovie
    {
        public string MovieName { get; }
        public XElement View { get; }
        public ViewModel DataSource { get; }

        public GauntletMovie(string movieName, XElement view, ViewModel dataSource) { MovieName = movieName; View = view; DataSource = dataSource; }

        private XAttribute Binding(string name) => View.DescendantsAndSelf().Attributes()
            .FirstOrDefault(a => a.Value == "@" + name || a.Value == "{" + name + "}" || a.Name.LocalName.StartsWith("Command.") && a.Value == name)
            ?? throw new InvalidOperationException($"The view {MovieName} binds no {name}.");

        /// <summary>A click or hover on the widget whose command it is.</summary>
        public void Execute(string command)
        {
            Binding(command);
            DataSource.GetType().GetMethod(command).Invoke(DataSource, null);
        }

        public object GetValue(string property)
        {
            Binding(property);
            return DataSource.GetType().GetProperty(property).GetValue(DataSource);
        }

        /// <summary>A slider moved to a value within its range.</summary>
        public void SetValue(string property, int value)
        {
            XElement widget = Binding(property).Parent;
            if (value < (int?)widget.Attribute("MinValueInt") || value > (int?)widget.Attribute("MaxValueInt"))
                throw new ArgumentOutOfRangeException(property, value, "outside the slider's range");
            DataSource.GetType().GetProperty(property).SetValue(DataSource, value);
        }
    }
}

namespace TaleWorlds.CampaignSystem.ViewModelCollection
{
    public static class CampaignUIHelper
    {
        public static List<TooltipProperty> GetTooltipForAccumulatingProperty(string propertyName, float currentValue, ExplainedNumber explainedNumber)
        {
            var tooltip = new List<TooltipProperty> { new TooltipProperty(propertyName, currentValue.ToString("0.##")) };
            tooltip.AddRange(explainedNumber.Lines.Select(line => new TooltipProperty(line.Name, line.Value.ToString("+0.##;-0.##;0"))));
            return tooltip;
        }

        public static List<TooltipProperty> GetTownLoyaltyTooltip(Town town) =>
            GetTooltipForAccumulatingProperty(GameTexts.FindText("str_loyalty").ToString(), town.Loyalty, Campaign.Current.Models.SettlementLoyaltyModel.CalculateLoyaltyChange(town, true));

        public static List<TooltipProperty> GetTownProsperityTooltip(Town town) =>
            GetTooltipForAccumulatingProperty(GameTexts.FindText("str_prosperity").ToString(), town.Settlement.Prosperity, Campaign.Current.Models.SettlementProsperityModel.CalculateProsperityChange(town, true));
    }
}

namespace TaleWorlds.CampaignSystem.ViewModelCollection.ClanManagement
{
    /// <summary>A fief's row on the clan screen.</summary>
    public class ClanSettlementItemVM : ViewModel
    {
        public Settlement Settlement { get; }
        public bool IsSelected { get; private set; }
        public ClanSettlementItemVM(Settlement settlement) { Settlement = settlement; }

        /// <summary>A click on the row: the game's normal selection.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnSettlementSelection() => IsSelected = true;
    }

    public class SelectableFiefItemPropertyVM : SelectableItemPropertyVM
    {
        public string Name { get; }
        public string Value { get; }
        public int ChangeAmount { get; }
        public bool IsWarning { get; }

        public SelectableFiefItemPropertyVM(string name, string value, int changeAmount, PropertyType type, BasicTooltipViewModel hint, bool isWarning)
        {
            // The property type and hint are dropped here, so a row carries no tooltip; the game's
            // row keeps both.
            Name = name; Value = value; ChangeAmount = changeAmount; IsWarning = isWarning;
        }

        public override string ToString() => $"{Name}: {Value} ({ChangeAmount:+0;-0;0}/day{(IsWarning ? ", warning" : "")})";
    }
}
