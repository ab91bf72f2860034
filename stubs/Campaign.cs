// Stand-in for the game: the campaign, its fiefs, clans, heroes, perks, behaviours and save.
using System.Collections.Generic;
using System.Linq;
using TaleWorlds.CampaignSystem.SandBox.GameComponents;
using TaleWorlds.Core;
using TaleWorlds.Localization;

namespace TaleWorlds.CampaignSystem
{
    public class Campaign : GameType
    {
        public static Campaign Current { get; private set; }
        public GameModels Models { get; } = new GameModels();
        public CampaignGameStarter Starter { get; } = new CampaignGameStarter();
        public Campaign() { Current = this; }

        public DataStore Save()
        {
            var store = new DataStore { IsSaving = true };
            Starter.Behaviors.ForEach(behavior => behavior.SyncData(store));
            return store;
        }

        public void Load(DataStore store)
        {
            store.IsSaving = false;
            Starter.Behaviors.ForEach(behavior => behavior.SyncData(store));
        }
    }

    public class GameModels
    {
        public DefaultSettlementTaxModel SettlementTaxModel { get; } = new DefaultSettlementTaxModel();
        public DefaultSettlementLoyaltyModel SettlementLoyaltyModel { get; } = new DefaultSettlementLoyaltyModel();
        public DefaultSettlementProsperityModel SettlementProsperityModel { get; } = new DefaultSettlementProsperityModel();
        public DefaultClanFinanceModel ClanFinanceModel { get; } = new DefaultClanFinanceModel();
    }

    /// <summary>A number with the named lines that make it up; lines are kept only when descriptions are asked for.</summary>
    public struct ExplainedNumber
    {
        private readonly List<(string Name, float Value)> _lines;
        private float _added;
        public float BaseNumber { get; }
        public float ResultNumber => BaseNumber + _added;
        public IReadOnlyList<(string Name, float Value)> Lines => _lines;

        public ExplainedNumber(float baseNumber = 0f, bool includeDescriptions = false)
        {
            BaseNumber = baseNumber;
            _added = 0f;
            _lines = includeDescriptions ? new List<(string, float)>() : null;
        }

        public void Add(float value, TextObject description = null)
        {
            _added += value;
            _lines?.Add((description?.ToString(), value));
        }

        public override string ToString() => string.Join("\n", (_lines ?? new List<(string, float)>()).Select(line => $"{line.Name}: {line.Value:+0.##;-0.##;0}").Concat(new[] { $"= {ResultNumber:0.##}" }));
    }

    public class Clan
    {
        public List<Settlement> Settlements { get; } = new List<Settlement>();
    }

    public class Hero
    {
        public static Hero MainHero { get; set; }
        public Clan Clan { get; set; }
        public HashSet<PerkObject> Perks { get; } = new HashSet<PerkObject>();
        public bool GetPerkValue(PerkObject perk) => Perks.Contains(perk);
    }

    public class PerkObject
    {
        public float SecondaryBonus { get; }
        public PerkObject(float secondaryBonus) { SecondaryBonus = secondaryBonus; }
    }

    public static class DefaultPerks
    {
        public static class Scouting { public static PerkObject ForestKin { get; } = new PerkObject(20f); }
        public static class Steward { public static PerkObject Logistician { get; } = new PerkObject(10f); }
    }

    public class Settlement
    {
        public TextObject Name { get; }
        public Clan OwnerClan { get; }
        public Town Town { get; internal set; }
        public List<Village> BoundVillages { get; } = new List<Village>();
        public float Prosperity { get; set; }
        public bool IsTown => Town != null && !Town.IsCastle;
        public bool IsCastle => Town != null && Town.IsCastle;
        public bool IsFortification => Town != null;

        public Settlement(string name, Clan ownerClan)
        {
            Name = new TextObject(name);
            OwnerClan = ownerClan;
            ownerClan.Settlements.Add(this);
        }
    }

    public class Town
    {
        public Settlement Settlement { get; }
        public bool IsCastle { get; }
        public Clan OwnerClan => Settlement.OwnerClan;
        public Hero Governor { get; set; }
        public float Loyalty { get; set; }
        public float LoyaltyChange => Campaign.Current.Models.SettlementLoyaltyModel.CalculateLoyaltyChange(this).ResultNumber;
        public float ProsperityChange => Campaign.Current.Models.SettlementProsperityModel.CalculateProsperityChange(this).ResultNumber;

        public Town(Settlement settlement, bool isCastle)
        {
            Settlement = settlement;
            IsCastle = isCastle;
            settlement.Town = this;
        }
    }

    public class Village
    {
        public enum VillageStates { Normal, BeingRaided, Looted }
        public TextObject Name { get; }
        public Settlement Bound { get; }
        public VillageStates VillageState { get; set; }
        public int TradeTaxAccumulated { get; set; }

        public Village(string name, Settlement bound)
        {
            Name = new TextObject(name);
            Bound = bound;
            bound.BoundVillages.Add(this);
        }
    }

    public abstract class CampaignBehaviorBase
    {
        public abstract void RegisterEvents();
        public abstract void SyncData(IDataStore dataStore);
    }

    public interface IDataStore
    {
        void SyncData<T>(string key, ref T data);
    }

    /// <summary>The game's save, kept in memory: saving keeps each value by its key, loading gives it back.</summary>
    public class DataStore : IDataStore
    {
        /// <summary>
        /// Values are kept by reference here rather than serialized as the game's save is, so a
        /// saved collection that is changed in place afterwards also changes what Load gives back.
        /// </summary>
        private readonly Dictionary<string, object> _saved = new Dictionary<string, object>();
        public bool IsSaving { get; set; }

        public void SyncData<T>(string key, ref T data)
        {
            if (IsSaving)
                _saved[key] = data;
            else if (_saved.TryGetValue(key, out object value))
                data = (T)value;
        }
    }

    public class CampaignGameStarter : IGameStarter
    {
        public List<CampaignBehaviorBase> Behaviors { get; } = new List<CampaignBehaviorBase>();
        public void AddBehavior(CampaignBehaviorBase campaignBehavior) => Behaviors.Add(campaignBehavior);
    }
}

// Namespaces that src/ names only in a using.
namespace TaleWorlds.CampaignSystem.MapEvents { public class MapEvent { } }
namespace TaleWorlds.CampaignSystem.Party { public class MobileParty { } }
namespace TaleWorlds.CampaignSystem.SandBox.View.Map { public class MapScreen { } }
namespace TaleWorlds.CampaignSystem.ViewModelCollection.ArmyManagement { public class ArmyManagementVM { } }
namespace TaleWorlds.CampaignSystem.ViewModelCollection.SiegeManagement { public class SiegeManagementVM { } }
namespace TaleWorlds.GauntletUI.PrefabSystem { public class WidgetPrefab { } }
