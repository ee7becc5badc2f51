/*
 * Rule with a name and two switches; a new one starts with an empty name, Readonly true and
 * GenerateName true.
 */
using System;

using Obvilix.Console.Common;

namespace Obvilix.Console.SDK.Groups
{
    [Serializable]
    public abstract class PublicRule : Rule
    {
        #region Implementation

        public virtual String Name { get; set; }
        public Boolean GenerateName { get; set; }
        public Boolean Readonly { get; set; }

        #endregion

        #region Constructors

        protected PublicRule()
            : base ()
        {
            Name = String.Empty;
            Readonly = true;
            GenerateName = true;
        }

        #endregion
    }
}
