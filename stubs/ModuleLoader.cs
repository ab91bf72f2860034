// Stand-in for the game: its sub-module base and module loader.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Xml.Linq;
using TaleWorlds.Core;

namespace TaleWorlds.MountAndBlade
{
    public abstract class MBSubModuleBase
    {
        protected internal virtual void OnSubModuleLoad() { }
        protected internal virtual void OnBeforeInitialModuleScreenSetAsRoot() { }
        protected internal virtual void OnGameStart(Game game, IGameStarter gameStarterObject) { }
    }

    /// <summary>The game's module loader: reads each module's SubModule.xml, loads its DLL and runs its sub-modules' hooks.</summary>
    public static class ModuleLoader
    {
        public static List<string> Folders { get; } = new List<string>();
        private static readonly List<MBSubModuleBase> SubModules = new List<MBSubModuleBase>();

        /// <summary>Loads every module in the first Modules folder found at or above the program's folder.</summary>
        public static void LoadModules()
        {
            var dir = new DirectoryInfo(AppContext.BaseDirectory);
            while (!Directory.Exists(Path.Combine(dir.FullName, "Modules")))
                dir = dir.Parent ?? throw new DirectoryNotFoundException("No Modules folder: build src/ first.");
            foreach (string folder in Directory.GetDirectories(Path.Combine(dir.FullName, "Modules")))
                LoadModule(folder);
        }

        public static void LoadModule(string folder)
        {
            Folders.Add(folder);
            foreach (XElement subModule in XElement.Load(Path.Combine(folder, "SubModule.xml")).Descendants("SubModule"))
            {
                Assembly assembly = Assembly.LoadFrom(Path.Combine(folder, (string)subModule.Element("DLLName").Attribute("value")));
                var instance = (MBSubModuleBase)Activator.CreateInstance(assembly.GetType((string)subModule.Element("SubModuleClassType").Attribute("value"), true));
                SubModules.Add(instance);
                instance.OnSubModuleLoad();
                instance.OnBeforeInitialModuleScreenSetAsRoot();
            }
        }

        /// <summary>Starts a game: each loaded sub-module's OnGameStart.</summary>
        public static void StartGame(Game game, IGameStarter gameStarter) => SubModules.ForEach(subModule => subModule.OnGameStart(game, gameStarter));
    }
}
