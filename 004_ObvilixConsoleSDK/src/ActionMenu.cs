/*
 * Menus an action can be placed in, valued 0 to 10; Reports is another name for Report, value 2.
 */
using System;

namespace Obvilix.Console.SDK
{
    public enum ActionMenu
    {
        Invalid,
        Basic,
        Report,
        Configuration,
        AdvancedConfiguration,
        None,
        Any,
        Tasks,
        Submenu,
        PopupMenu,
        ManageProducts,
        Reports = Report
    }
}
