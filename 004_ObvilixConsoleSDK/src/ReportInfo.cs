/*
 * Describes one report: its id, creating product and version, state, repository location, display
 * data, attached actions, string attributes, and the file names and temporary folder used for its
 * HTML. Actions and Attributes are created on first read, so they never come back null. Every
 * assignment to BaseHtmlFilename passes through EscapeFileName, and BaseHtmlFilepath joins the
 * result to TempDir. Clone copies each property into a new instance with its own action list and
 * attribute dictionary.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;

using Obvilix.Console.Common;

namespace Obvilix.Console.SDK
{
    /// <summary>
    /// Public class containing the Report object.
    /// </summary>
    [Serializable]
    public class ReportInfo
    {
        private List<ActionId> m_reportActions;
        private Dictionary<String, String> m_reportAttributes;
        private String m_baseHtmlFilename;
        public ReportId ReportId { get; set; }
        public ProductId Creator { get; set; }
        public VersionNumber CreatorVersion { get; private set; }
        public DateTime CreationDate { get; private set; }
        public EReportState ReportState { get; set; }
        public RepositoryLocation RepositoryLocation { get; set; }
        public String DisplayName { get; set; }
        public String ReportIconTag { get; set; }
        public Boolean IsVisible { get; set; }
        public Boolean IsUpgraded { get; set; }

        public List<ActionId> Actions
        {
            get
            {
                if (m_reportActions == null)
                    m_reportActions = new List<ActionId>();

                return m_reportActions;
            }
        }
        public String BaseHtmlFilename
        {
            get
            {
                return m_baseHtmlFilename;
            }
            set
            {
                m_baseHtmlFilename = EscapeFileName(value);
            }
        }
        /// <summary>
        /// Built on each read with a backslash separator; a null TempDir gives a path that starts
        /// with the backslash.
        /// </summary>
        public String BaseHtmlFilepath { get { return TempDir + "\\" + BaseHtmlFilename; } }

        public String RawDataFilename { get; set; }

        public Dictionary<String, String> Attributes
        {
            get
            {
                if (m_reportAttributes == null)
                    m_reportAttributes = new Dictionary<String, String>();

                return m_reportAttributes;
            }
            private set
            {
                m_reportAttributes = value;
            }
        }
        public String TempDir { get; set; }
        public String UnderConstructionHtml { get; set; }

        /// <summary>
        /// Keeps a name unchanged if, with spaces turned into underscores, it is a well-formed
        /// relative or absolute URI; the spaces themselves stay in the returned name. Any other
        /// name is replaced by the SHA-1 hash of its UTF-16 bytes, with the original extension
        /// appended, so the same input always maps to the same name. Null or empty input is
        /// returned as is.
        /// </summary>
        private static String EscapeFileName(String unescapedName)
        {
            if (String.IsNullOrEmpty(unescapedName))
                return unescapedName;
            if (Uri.IsWellFormedUriString(unescapedName.Replace(" ", "_"), UriKind.RelativeOrAbsolute))
            {
                return unescapedName;
            }
            else
            {
                String extension = System.IO.Path.GetExtension(unescapedName);
                UnicodeEncoding encoding = new UnicodeEncoding();
                byte[] inputData = encoding.GetBytes(unescapedName);
                SHA1CryptoServiceProvider crypto = new SHA1CryptoServiceProvider();
                byte[] hashedBytes = crypto.ComputeHash(inputData);
                String hashedString = BitConverter.ToString(hashedBytes);
                // BitConverter writes hex pairs separated by hyphens; removing them leaves 40
                // uppercase hex characters for the 20-byte hash, followed by the extension such as
                // ".html".
                return hashedString.Replace("-", String.Empty) + extension;
            }
        }

        /// <summary>
        /// Constructor for the Report object.
        /// </summary>
        /// <param name="creator"></param>
        /// <param name="creatorVersion"></param>
        /// <param name="visible"></param>
        /// <param name="displayName"></param>
        /// <param name="iconTag"></param>
        /// <param name="location"></param>
        public ReportInfo(ProductId creator, 
                          VersionNumber creatorVersion, 
                          Boolean visible, 
                          String displayName, 
                          String iconTag,
                          RepositoryLocation location)
        {
            // Each report built here gets a new random id.
            ReportId = new ReportId();
            Creator = creator;
            CreatorVersion = creatorVersion;
            IsVisible = visible;
            IsUpgraded = false;
            DisplayName = displayName;
            ReportIconTag = iconTag;
            CreationDate = new DateTime();
            RepositoryLocation = RepositoryLocation.Invalid;
            RepositoryLocation = location;
        }

        /// <summary>
        /// Leaves every property at its default; ReportId stays null until assigned.
        /// </summary>
        public ReportInfo()
        {
        }

        public ReportInfo Clone()
        {
            ReportInfo clone = new ReportInfo(Creator, CreatorVersion, IsVisible, DisplayName, ReportIconTag, RepositoryLocation);
            clone.Actions.Clear();
            // Copies the entries into the clone's own list, so adding or removing actions on one
            // report does not affect the other.
            clone.Actions.AddRange(Actions);
            if (Attributes != null)
            {
                try
                {
                    // Keeps the source dictionary's comparer, so key lookups behave the same in
                    // the clone.
                    clone.Attributes = new Dictionary<string, string>(Attributes, Attributes.Comparer);
                }
                catch {}
            }
            // Assigned through the setter, so EscapeFileName runs again on the already stored
            // name.
            clone.BaseHtmlFilename = this.BaseHtmlFilename;
            clone.CreationDate = this.CreationDate;
            clone.IsUpgraded = this.IsUpgraded;
            clone.RawDataFilename = this.RawDataFilename;
            // Overwrites the fresh id from the constructor, so the clone shares the same ReportId
            // and compares as the same report.
            clone.ReportId = this.ReportId;
            clone.ReportState = this.ReportState;
            clone.TempDir = this.TempDir;
            clone.UnderConstructionHtml = this.UnderConstructionHtml;
            return clone;
        }
    } // public class ReportInfo
} // namespace Obvilix.Console.SDK
