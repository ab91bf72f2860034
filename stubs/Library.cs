// Stand-in for the game: its base libraries (view models, texts, messages, input), only what src/ calls.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using TaleWorlds.Core.ViewModelCollection;
using TaleWorlds.Localization;

namespace TaleWorlds.Library
{
    public abstract class ViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        public virtual void RefreshValues() { }
        protected void OnPropertyChangedWithValue(object value, string propertyName) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
    public class MBBindingList<T> : List<T> { }
    public class DataSourceProperty : Attribute { }
    public enum InputUsageMask { None, All }
    public static class MathF
    {
        public static int Round(float f) => (int)Math.Round(f);
    }
}

namespace TaleWorlds.Localization
{
    public class TextObject
    {
        private readonly string _text;
        public TextObject(string text) { _text = text; }
        public override string ToString() => _text;
    }
}

namespace TaleWorlds.Core
{
    public class GameType { }
    public interface IGameStarter { }
    public class Game
    {
        public GameType GameType { get; }
        public Game(GameType gameType) { GameType = gameType; }
    }
    public static class GameTexts
    {
        private static readonly Dictionary<string, string> Texts = new Dictionary<string, string> { ["str_loyalty"] = "Loyalty", ["str_prosperity"] = "Prosperity" };
        /// <summary>
        /// The variation argument is ignored here, and an unknown id throws KeyNotFoundException;
        /// the game uses the variation to pick a variant of the text.
        /// </summary>
        public static TextObject FindText(string id, string variation = null) => new TextObject(Texts[id]);
    }
    public class InformationMessage
    {
        public string Information { get; }
        public InformationMessage(string information) { Information = information; }
    }
    public static class InformationManager
    {
        /// <summary>The tooltip on screen, or null.</summary>
        public static List<TooltipProperty> Tooltip { get; internal set; }
        /// <summary>
        /// The message goes to the console here instead of the game's on-screen message list.
        /// </summary>
        public static void DisplayMessage(InformationMessage message) => Console.WriteLine(message.Information);
    }
}

namespace TaleWorlds.Core.ViewModelCollection
{
    public class TooltipProperty
    {
        public string DefinitionLabel { get; }
        public string ValueLabel { get; }
        public TooltipProperty(string definitionLabel, string valueLabel) { DefinitionLabel = definitionLabel; ValueLabel = valueLabel; }
        public override string ToString() => DefinitionLabel + ": " + ValueLabel;
    }
    public class BasicTooltipViewModel : TaleWorlds.Library.ViewModel
    {
        private readonly Func<List<TooltipProperty>> _build;
        public BasicTooltipViewModel(Func<List<TooltipProperty>> build) { _build = build; }
        public void ExecuteBeginHint() => TaleWorlds.Core.InformationManager.Tooltip = _build();
        public void ExecuteEndHint() => TaleWorlds.Core.InformationManager.Tooltip = null;
    }
    public class SelectableItemPropertyVM : TaleWorlds.Library.ViewModel
    {
        public enum PropertyType { None, Loyalty, Prosperity }
    }
}

namespace TaleWorlds.InputSystem
{
    public enum InputKey { LeftShift, RightShift }
    public static class Input
    {
        private static readonly HashSet<InputKey> Down = new HashSet<InputKey>();
        public static bool IsDown(InputKey key) => Down.Contains(key);
        /// <summary>The game's part: holds a key down or lets it go.</summary>
        public static void SetKeyDown(InputKey key, bool isDown) { if (isDown) Down.Add(key); else Down.Remove(key); }
    }
}
