using System;
using System.Drawing;

namespace Obvilix.Console.SDK
{
    /// <summary>
    /// An icon a loadin offers, found by its tag.
    /// </summary>
    public class IconInfo
    {
        public string tag;
        public Icon icon;
    }
}
