using System.Drawing;
using System.Reflection;
using System.Globalization;

namespace Obvilix.Console.Common
{
    /// <summary>
    /// The console's and server's shared resources (Obvilix.Console.Common.CoreResources), read
    /// through one ResourceMgr that Initialize creates.
    /// </summary>
    public static class ConsoleResourceMgr
    {
        #region Public Properties

        private static Tracing m_tracer = new Tracing("CoreConsole", "ConsoleCommon");

        private static ResourceMgr m_resourceMgr = null;

        public static CultureInfo CurrCulture { get { return m_resourceMgr.CurrCulture; } }

        private static bool m_bInitDone = false;

        public static bool InitializeDone
        {
            get { return m_bInitDone; }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Must run before any other member here, since each one dereferences m_resourceMgr.
        /// </summary>
        public static void Initialize(string resxRootName, Assembly assembly)
        {
            m_resourceMgr = new ResourceMgr(resxRootName, assembly, m_tracer);
            m_bInitDone = true;
        }

        /// <summary>
        /// Retrieve a string object from the resources
        /// </summary>
        /// <param name="key">The resource identifier</param>
        /// <returns>The resource as a string object</returns>
        public static string GetString(string key)
        {
            return m_resourceMgr.GetString(key);
        }

        /// <summary>
        /// Retrieve an icon from the resources
        /// </summary>
        /// <param name="key">The resource identifier</param>
        /// <returns>The resource as an Icon object</returns>
        public static Icon GetIcon(string key)
        {
            return m_resourceMgr.GetIcon(key);
        }

        /// <summary>
        /// Retrieve generic object from the resources
        /// </summary>
        /// <param name="key">The resource identifier</param>
        /// <returns>The resource as a generic object</returns>
        public static object GetObject(string key)
        {
            return m_resourceMgr.GetObject(key);
        }

        #endregion
    }
}
