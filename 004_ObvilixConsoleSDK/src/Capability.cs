/*
 * Holds a named capability with an optional value. Both constructors pass a check that the name is
 * a key of ObvilixCoreConstants.g_DefinedCoreCapabilities to the tracer's Assert, and
 * IsCoreCapability repeats that lookup for an existing instance.
 */
using System;
using System.Linq;
using Obvilix.Console.Common;

namespace Obvilix.Console.SDK
{
    public class Capability
    {
        protected static Tracing g_tracer =
            new Tracing("CoreConsole", "SDK");

        protected String _name;
        protected Object _value;

        public string Name
        {
            get { return _name; }
        }

        public Object Value
        {
            get { return _value; }
        }

        public Boolean IsCoreCapability()
        {
            return(ObvilixCoreConstants.g_DefinedCoreCapabilities.Keys.Contains(_name));
        }

        public Capability(string name)
        {
            g_tracer.Assert(ObvilixCoreConstants.g_DefinedCoreCapabilities.Keys.Contains(name));
            _name = name;
            // A capability built from a name alone keeps a null Value.
            _value = null;
        }

        public Capability(string name, object value)
        {
            g_tracer.Assert(ObvilixCoreConstants.g_DefinedCoreCapabilities.Keys.Contains(name));
            _name = name;
            _value = value;
        }
    }
}
