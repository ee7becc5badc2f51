using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Resources;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Xml;

using Obvilix.Console.Common;
using Obvilix.Console.SDK;


namespace Obvilix.Common.Loadins
{
    /// <summary>
    /// Builds the list of modules to load: the core module first, then one entry per readable
    /// descriptor file.
    /// </summary>
    class LoadinInfoManager
    {
        internal static LoadinInfo GenerateCoreLoadinInfo()
        {
            LoadinInfo rv = new LoadinInfo();

            // The core module serves as both module and action-handler library, so both paths
            // point to the same file.
            String loadinDllPath = ConsoleConstants.SnapinDllExecutionDir() + "CoreLoadin.dll";
            rv.LoadinDllPath = loadinDllPath;
            rv.ActionHandlerDllPath = loadinDllPath;
            rv.SetProductId(ObvilixCoreConstants.CoreLoadinProductId);
            rv.SetVersion(new Version(ConsoleConstants.AssemblyVersion));
            return rv;
        }

        internal static List<LoadinInfo> ParseLoadinXmlFiles(ICoreConsole consoleForShowingDialogs)
        {
            Tracing TraceLog = new Tracing("CoreCommon", "LoadinInfo");
            CultureInfo culture = CultureInfo.InvariantCulture;

            List<LoadinInfo> loadins = new List<LoadinInfo>();
            loadins.Add(GenerateCoreLoadinInfo());

            // List objects in folder
            String[] loadinFiles = null;
            // A missing or unreadable descriptor folder is not fatal; only the core module is then
            // returned.
            try { loadinFiles = Directory.GetFiles(ConsoleConstants.LoadinXmlDir, "*.xml"); }
            catch (Exception e) 
            { 
                TraceLog.Warning("Got exception trying to list xml files in ParseLoadinXmlFiles(): " + e.Message); 
                loadinFiles = new String[0];
            }
            
            foreach (String fle in loadinFiles) // Console loading files will already be in the list!
            {
                LoadinInfo info = new LoadinInfo();
                XmlTextReader reader = new System.Xml.XmlTextReader(fle);
                reader.WhitespaceHandling = WhitespaceHandling.None;
                // A null resolver keeps the reader from fetching external DTDs or entities named
                // in the descriptor.
                reader.XmlResolver = null;

                try
                {
                    Boolean bSuccessfullyParsedFile = true;

                    while (reader.Read())
                    {
                        // Every non-end node is checked by name, so an element met twice is read
                        // again and the later value wins.
                        if (reader.NodeType != XmlNodeType.EndElement)
                        {
                            //  Check the load file version
                            switch (reader.Name)
                            {                              
                                case "ObvilixCoreConsoleLoadin":
                                    reader.MoveToAttribute("filever");
                                    // Parsed with the invariant culture so "1.0" reads the same on
                                    // every locale; anything above 1 aborts the whole load via the
                                    // outer catch.
                                    float fver = Convert.ToSingle(reader.Value, culture);
                                    if (1f < fver)
                                        throw new ConsoleException("This console cannot handle load file versions greater than " + 1f);
                                    break;
                                case "LoadinDll":
                                    reader.MoveToAttribute("value");
                                    String loadinDllPath = reader.Value;
                                    if (File.Exists(loadinDllPath)) {
                                        info.LoadinDllPath = loadinDllPath;
                                    }
                                    else { bSuccessfullyParsedFile = false; }
                                    break;
                                case "ActionHandlerDll":
                                    reader.MoveToAttribute("value");
                                    String actionHanderDllPath = reader.Value;
                                    if (File.Exists(actionHanderDllPath))
                                        info.ActionHandlerDllPath = actionHanderDllPath;
                                    else { bSuccessfullyParsedFile = false; }
                                    break;
                            }
                        }
                    }

                    if (bSuccessfullyParsedFile == false) {
                        reader.Close();
                        reader = null;

                        // Sleep for a second to give other process time to finish writing the file
                        Thread.Sleep(1000);

                        HandleLoadinDllNotFound( fle );
                        continue;
                    }

                    // A descriptor lacking either element keeps a null path; it is skipped here so
                    // the remaining modules still load.
                    if (info.LoadinDllPath == null || info.ActionHandlerDllPath == null) {
                        TraceLog.Warning("Skipping load file without module or action handler path: " + fle);
                        continue;
                    }

                    loadins.Add(info);
                }
                catch (FileNotFoundException e) {
                    // Dll not found, we can avoid crashing the console if the user decides to install it later
                    // This fix allows for a console upgrade to be installed first with partial functionality
                    // Note 1: The console must be restarted in order for the loadins to be read whenever the loadin is detected
                    // Note 2: The loadin will not be able to be uninstalled since no action scripts will be read
                    String strErrorMsg = String.Format(ConsoleResourceMgr.GetString("tag_cs_loadin_dll_not_found"), e.FileName);
                    String strMessageTitle = ConsoleResourceMgr.GetString("tag_ErrorMsgBoxTitle");

                    if (consoleForShowingDialogs != null) {
                        consoleForShowingDialogs.ShowMessageBox(strErrorMsg, strMessageTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    } else {
                        TraceLog.Error(strErrorMsg, e);
                    }
                }
                catch (TypeLoadException e) {
                    String strErrorMsg = String.Format("The following file contains the path to an invalid Loadin object: {0}. \r\n\r\nThe exceptions's message is: {1}",
                        fle, e.Message);
                    TraceLog.Error(strErrorMsg, e);
                }
                catch (Exception e) {
                    // Any other failure, such as malformed XML, is wrapped and ends parsing of all
                    // remaining descriptors.
                    throw new ConsoleException("See inner exception", e);
                }               
            }

            return loadins;
        }

        private static void HandleLoadinDllNotFound( string filePath )
        {
            // Make a copy of the console load file in case there's a DLL not found error
            // The next time the console gets launched, then it will be ignored and give an error message
            try {
                if( File.Exists( filePath ) ) {
                    // Replacing every dot, the extension included, means the copy no longer
                    // matches "*.xml" and is skipped on later starts; e.g. "Foo.xml" becomes
                    // "Foo_xml".
                    string safeFileName = Path.GetFileName( filePath ).Replace( ".", "_" );
                    string outFilePath = Path.Combine( Path.GetDirectoryName( filePath ), safeFileName );
                    // Overwrite is true so a copy left from an earlier start does not block the
                    // rename.
                    File.Copy( filePath, outFilePath, true );
                    // Delete the original file after copying it.
                    File.Delete( filePath );
                }
            } catch( Exception ex ) {
                Trace.WriteLine( "***### Got FileNotFoundException excpetion in LoadinInfoManager.HandleFileNotFoundError, Error: " + ex.Message );
            }
        }

        internal static List<LoadinInfo> PrepareLoadins(ICoreConsole console, Boolean bCopyDllsLocally)
        {
            List<LoadinInfo> localLoadins = ParseLoadinXmlFiles(console);  // List contains an instance for the CoreLoadin
            foreach (LoadinInfo info in localLoadins)
            {
                // Module info is read before action info, and both run for the core entry too.
                info.ExtractLoadinInfoFromDll();
                info.ExtractActionInfoFromDll();
            }
            return localLoadins;
        }
    }
}
