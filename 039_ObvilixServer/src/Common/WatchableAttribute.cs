/*
 * Attribute that holds one or more names, passed as constructor arguments and stored as a list.
 */
using System;
using System.Collections.Generic;

namespace Obvilix.Server.Common
{
    class WatchableAttribute : Attribute
    {
        public List<string> Names { get; set; }

        public WatchableAttribute(params string[] names)
        {
            // An empty argument list is rejected.
            if (names.Length < 1)
            {
                throw new ArgumentException("Names must contain at least one name");
            }

            Names = new List<string>(names);
        }
    }
}
