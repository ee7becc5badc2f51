/*
 * Serializable manifest type written on export and accepted on import; adds no members.
 */
using System;

namespace DorvoMex
{
    [Serializable]
    class ExportInfo3 : ExportInfoBase
    {
    }
}
