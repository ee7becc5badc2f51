/*
 * Application exception for data store failures that offers five free-form text properties.
 */
#region Using Directives

using System;

#endregion

namespace Obvilix.Console.Common
{
    [Serializable]
    public class DataStoreException : ApplicationException
    {
        public DataStoreException() {}
        public DataStoreException(string message) : base(message) {}
        public DataStoreException(string message, Exception inner) : base(message, inner) {}

        #region Properties
            /// <summary>
            /// The constructors set none of these; callers fill them in after creating the
            /// exception, and otherwise they stay null.
            /// </summary>
            public string DESCRIPTION { get; set; }
            public string FILENAME { get; set; }
            public string FUNCTION { get; set; }
            public string ORIGINALDESCRIPTION { get; set; }
            public string ORIGINALEXCEPTIONCLASS { get; set; }
        #endregion
    }
}
