using System.Drawing;
using System.Reflection;
using Obvilix.Console.Common;
using System.Globalization;

namespace Obvilix.Console.MMC
{
	public static class PowerSaveResourceMgr
	{

        #region Public Properties

        /// <summary>
        /// Trace output from the resource manager goes under "Loadins" / "PowerSave".
        /// </summary>
        private static Tracing m_tracer = new Tracing("Loadins", "PowerSave");

        private static ResourceMgr m_resourceMgr = null;

        public static CultureInfo CurrCulture { get { return m_resourceMgr.CurrCulture; } }

        private static bool m_bInitDone = false;

        #endregion

        #region Public Methods

        /// <summary>
        /// Must run before any other member here, since each one dereferences m_resourceMgr and
        /// would fail while it is null.
        /// </summary>
        public static void Initialize(string resxRootName, Assembly assembly)
        {
            m_resourceMgr = new ResourceMgr(resxRootName, assembly, m_tracer);
            // Set after the manager exists.
            m_bInitDone = true;
        }

		/// <summary>
		/// Retrieve a string object from the from the resources
		/// </summary>
		/// <param name="key">The resource identifier</param>
		/// <returns>The resource as a string object</returns>
		public static string GetString(string key)
		{
			// Forwards to the shared manager; the key must exist in the resources named at
			// Initialize.
			return m_resourceMgr.GetString(key);
		}

		/// <summary>
		/// Retrieve an icon from the from the resources
		/// </summary>
		/// <param name="key">The resource identifier</param>
		/// <returns>The resource as an Icon object</returns>
		public static Icon GetIcon(string key)
		{
			return m_resourceMgr.GetIcon(key);
		}
		
		/// <summary>
		/// Retrieve generic object from the from the resources
		/// </summary>
		/// <param name="key">The resource identifier</param>
		/// <returns>The resource as a generice object</returns>
		public static object GetObject(string key)
		{
			return m_resourceMgr.GetObject(key);
		}
        public static string CultureName
        {
            get { return m_resourceMgr.CultureName; }
        }
        public static string TwoLetterLanguageName
        {
            get { return m_resourceMgr.TwoLetterLanguageName; }
        }
        #endregion
    }
}
