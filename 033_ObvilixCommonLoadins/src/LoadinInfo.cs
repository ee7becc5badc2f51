/*
 * Locates and instantiates a loadin and its action handler from their DLLs, extending the loadin
 * description with paths, discovered types and a flag. The DLL paths must be set first.
 * ExtractLoadinInfoFromDll and ExtractActionInfoFromDll then load each assembly, record the
 * matching exported type and take the version from the loadin assembly. CreateLoadinObject and
 * CreateActionHandlerObject build instances from those recorded types, so they work only after the
 * extract calls have found a type.
 */
using Obvilix.Console.Common;
using Obvilix.Console.SDK;
using Obvilix.Common.Services;
using System;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;
using System.Resources;
using System.Windows.Forms;


namespace Obvilix.Common.Loadins
{
    public class LoadinInfo : LoadinDescription
    {
        Type LoadinType { get; set; }
        Type ActionHandlerType { get; set; }
        internal String LoadinDllPath { get; set; }
        internal String ActionHandlerDllPath { get; set; }
        internal Boolean LoadinAlsoImplementsIActionHandler{ get; set; }

        /// <summary>
        /// True only when ProductId matches the core constant, so ProductId must first come from
        /// SetProductId, the copy constructor or CreateLoadinObject.
        /// </summary>
        public override Boolean IsCoreLoadin
        {
            get
            {
                return (ProductId == ObvilixCoreConstants.CoreLoadinProductId);
            }
        }

        public LoadinInfo() { }

        internal void SetVersion(Version version) { Version = new VersionNumber(version); }
        internal void SetProductId(Console.Common.ProductId product) { ProductId = product; }

        /// <summary>
        /// Copies the five description fields only; DLL paths, types and the flag stay unset.
        /// </summary>
        public LoadinInfo(LoadinDescription src)
        {
            ProductId = src.ProductId;
            DisplayName = src.DisplayName;
            MaximumConsoleVersion = src.MaximumConsoleVersion;
            MinimumConsoleVersion = src.MinimumConsoleVersion;
            Version = src.Version;
        }

        /// <summary>
        /// Calls the loadin's constructor that takes a culture and a Boolean, then replaces four
        /// description fields with the instance's ProductInfo values; Version keeps the value read
        /// from the assembly.
        /// </summary>
        internal Loadin CreateLoadinObject(CultureInfo localeForLoadins, Boolean bAllowLoadinUi)
        {
            Loadin storedLoadinObject = (Loadin)Activator.CreateInstance(LoadinType, localeForLoadins, bAllowLoadinUi);
            ProductId = storedLoadinObject.ProductInfo.ProductId;
            DisplayName = storedLoadinObject.ProductInfo.DisplayName;
            MaximumConsoleVersion = storedLoadinObject.ProductInfo.MaximumConsoleVersion;
            MinimumConsoleVersion = storedLoadinObject.ProductInfo.MinimumConsoleVersion;
            return storedLoadinObject;
        }

        /// <summary>
        /// Uses the handler type's public parameterless constructor.
        /// </summary>
        internal IActionHandler CreateActionHandlerObject()
        {
            return (IActionHandler)Activator.CreateInstance(ActionHandlerType);
        }

        internal void ExtractLoadinInfoFromDll()
        {
            // Load the dll representing the loadin and extract information from it's various other types
            Assembly assem = Assembly.LoadFrom(LoadinDllPath);
            Type[] types = assem.GetExportedTypes();

            // grab the name of the loadin
            foreach (Type typ in types)
            {
                // When several exported types derive from Loadin, the last one in the returned
                // order wins; when none does, LoadinType keeps its previous value.
                if (typ.IsSubclassOf(typeof(Loadin)))
                {
                    LoadinType = typ;
                }
            }

            // extract the version number
            Version version = assem.GetName().Version;
            Version = new VersionNumber(version);
        }

        internal void ExtractActionInfoFromDll()
        {
            Assembly assem = Assembly.LoadFrom(ActionHandlerDllPath);
            Type[] types = assem.GetExportedTypes();

            foreach (Type typ in types)
            {
                // Interfaces are matched by simple name alone, and the last matching type becomes
                // the handler.
                Type typInterface = typ.GetInterface("IActionHandler");
                if (null != typInterface)
                {
                    ActionHandlerType = typ;
                    if (typ.IsSubclassOf(typeof(Loadin)))
                    {
                        LoadinAlsoImplementsIActionHandler = true;
                    }
                }
            }
        }
    }
}
