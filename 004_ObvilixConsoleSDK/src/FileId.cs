/*
 * Serializable identifier type that adds nothing to UniqueId beyond its type.
 */
using System;
using Obvilix.Console.Common;

namespace Obvilix.Console.SDK
{
    [Serializable]
    public class FileId : UniqueId
    {
        public FileId() : base() {}
    }
}
