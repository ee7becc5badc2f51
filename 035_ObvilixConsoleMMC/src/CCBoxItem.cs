/*
 * Pairs a display name with an integer value, both settable. ToString returns a labeled text, for
 * example new CCBoxItem("Low", 1) gives "name: 'Low', value: 1", not the bare name.
 */
using System;

namespace Obvilix.Console.MMC
{
    public class CCBoxItem
    {
        private int val;
        private string name;

        public int Value
        {
            get { return val; }
            set { val = value; }
        }

        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        public CCBoxItem()
        {
        }

        public CCBoxItem(string name, int val)
        {
            this.name = name;
            this.val = val;
        }

        public override string ToString()
        {
            return string.Format("name: '{0}', value: {1}", name, val);
        }
    }
}
