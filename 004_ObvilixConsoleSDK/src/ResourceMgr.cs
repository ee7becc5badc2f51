/*
 * Looks up strings and objects by key in one ResourceManager, always in the UI culture current at
 * the time of the call, and writes an Error trace naming each key that yields nothing.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Reflection;
using System.Resources;

namespace Obvilix.Console.Common
{
    /// <summary>
    /// Reads strings, icons and objects from one resource set of an assembly, in the current UI culture.
    /// </summary>
    public class ResourceMgr
    {
        private ResourceManager m_resourceManager;
        private Tracing m_tracer;

        /// <summary>
        /// The tracer is used only to record failed lookups, so it must not be null for a missing
        /// key to be reported.
        /// </summary>
        public ResourceMgr(string baseName, Assembly assembly, Tracing tracer)
        {
            m_resourceManager = new ResourceManager(baseName, assembly);
            m_tracer = tracer;
        }

        public CultureInfo CurrCulture
        {
            get { return CultureInfo.CurrentUICulture; }
        }

        public string CultureName
        {
            get { return CurrCulture.Name; }
        }

        public string TwoLetterLanguageName
        {
            get { return CurrCulture.TwoLetterISOLanguageName; }
        }

        public string GetString(string key)
        {
            string value = m_resourceManager.GetString(key, CurrCulture);
            if (value == null)
            {
                m_tracer.Error("Resource string not found: " + key);
            }
            return value;
        }

        /// <summary>
        /// A missing key returns null after GetObject's trace; a resource that is not an Icon makes
        /// the cast throw InvalidCastException.
        /// </summary>
        public Icon GetIcon(string key)
        {
            return (Icon)GetObject(key);
        }

        public object GetObject(string key)
        {
            object value = m_resourceManager.GetObject(key, CurrCulture);
            if (value == null)
            {
                m_tracer.Error("Resource not found: " + key);
            }
            return value;
        }
    }
}
