/*
 * Serializable manifest holding the export version string and the zip entry names it lists.
 */
using System;
using System.Collections.ObjectModel;

namespace DorvoMex
{
    [Serializable]
    class ExportInfoBase
    {
        public String Version { get; set; }
        public ReadOnlyCollection<String> FilesList { get; set; }
    }
}
