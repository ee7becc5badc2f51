/*
 * Holds the descriptive and licensing data for one product: identity, release type, expiry date,
 * its version and the console version range it accepts, plus display texts and an image path. Both
 * constructors build new ProductId, version and expiry date values, so the instance does not share
 * those with its input. Only the motto can change afterwards, through SetMotto. DaysUntilExpiry
 * and GetDescriptionSentences derive their results from the stored expiry date and description on
 * each call.
 */
using System;
using System.Linq;

using Obvilix.Console.Common;

namespace Obvilix.Console.SDK
{
    /// <summary>
    /// Class that represents each Obvilix product.
    /// </summary>
    [Serializable]
    public sealed class ProductInfo
    {
        private ProductId m_productId;
        private EReleaseType m_releaseType;
        private DateTime m_expiryDate;
        private VersionNumber m_version;
        private VersionNumber m_minimumConsoleVersion;
        private VersionNumber m_maximumConsoleVersion;
        private string m_localizedProductName;
        private string m_GarteLixId;
        private string m_productDescription;
        private string m_productMotto;
        private string m_productImagePath;
        private string m_workstationProductName;

        public ProductId ProductId      
	    {
		    get 
		    {
			    return m_productId;
		    }
	    } // public ProductId ProductId    

        public EReleaseType ReleaseType 
	    {
		    get 
		    {
			    return m_releaseType;
		    }
	    } // public EReleaseType ReleaseType    

        public VersionNumber Version    
	    {
		    get 
		    {
			    return m_version;
		    }
	    } // public VersionNumber Version    

        public VersionNumber MinimumConsoleVersion   
	    {
		    get 
		    {
			    return m_minimumConsoleVersion;
		    }
	    } // public VersionNumber MinimumConsoleVersion    

        public VersionNumber MaximumConsoleVersion   
	    {
		    get 
		    {
			    return m_maximumConsoleVersion;
		    }
	    } // public VersionNumber MaximumConsoleVersion    

        public string ObvilixLabsId             
        {
            get
            {
                return m_GarteLixId;
            }
        } // public string ObvilixLabsId 

        public string DisplayName       
        {
            get
            {
                return m_localizedProductName;
            }
        } // public string DisplayName         

        public string Motto           
        {
            get
            {
                return m_productMotto;
            }
        } // public string Motto

        public string Description       
        {
            get
            {
                return m_productDescription;
            }
        } // public string Description

        public string ImagePath          
        {
            get
            {
                return m_productImagePath;
            }
        } // public string ImagePath

        public DateTime ExpiryDate
        {
            get
            {
                return m_expiryDate;
            }
        } // public DateTime ExpiryDate

        public int DaysUntilExpiry
        {
            get
            {
                // Works on calendar dates only, using the local clock; once the expiry date has
                // passed the count stays at 0.
                if (DateTime.Now.Date > m_expiryDate.Date)
                {
                    return 0;
                }
                else
                {
                    // Counts today as a day: expiry today gives 1, expiry tomorrow gives 2.
                    return (m_expiryDate.Date - DateTime.Now.Date).Days + 1;
                }
            }
        } // public int DaysUntilExpiry

        public string WorkstationProductName 
        {
            get
            {
                return m_workstationProductName;
            }
        } // public string WorkstationProductName

        /// <summary>
        /// The id and versionObj always go through their copy constructors; the strings are stored
        /// as given, null included.
        /// </summary>
        public ProductInfo(   ProductId id, 
                              string localizedProductName, 
                              EReleaseType relType,
                              DateTime expiryDate, 
                              VersionNumber versionObj,
                              VersionNumber minimumConsoleVersion,
                              VersionNumber maximumConsoleVersion,
                              string GarteLixId,
                              string description,
                              string imagePath, 
                              string workstationProductName
                          )
        {
            m_productId               = new ProductId(id);
            m_localizedProductName    = localizedProductName;
            m_releaseType             = relType;
            // Rebuilding from Ticks keeps the instant but gives DateTimeKind.Unspecified.
            m_expiryDate              = new DateTime(expiryDate.Ticks);
            m_version                 = new VersionNumber(versionObj);
            // A null minimum or maximum console version stays null, so readers of these properties
            // must allow for a missing bound.
            m_minimumConsoleVersion   = null == minimumConsoleVersion ? null : new VersionNumber(minimumConsoleVersion);
            m_maximumConsoleVersion   = null == maximumConsoleVersion ? null : new VersionNumber(maximumConsoleVersion);
            m_GarteLixId               = GarteLixId;
            m_productDescription      = description;
            m_productImagePath        = imagePath;
            m_workstationProductName  = workstationProductName;
            // The motto starts null and is only set later through SetMotto.
            m_productMotto            = null;
        } // public ProductInfo

        /// <summary>
        /// Copy constructor.
        /// </summary>
        /// <param name="src"></param>
        public ProductInfo(ProductInfo src)
        {
            m_productId              = new ProductId(src.m_productId);
            m_localizedProductName   = src.m_localizedProductName;
            m_releaseType            = src.ReleaseType;
            m_expiryDate             = new DateTime(src.m_expiryDate.Ticks);
            m_version                = new VersionNumber(src.m_version);
            // Unlike the main constructor, the minimum and maximum console versions are assigned
            // by reference, so the copy shares those objects with the source.
            m_minimumConsoleVersion  = src.MinimumConsoleVersion;
            m_maximumConsoleVersion  = src.MaximumConsoleVersion;
            m_GarteLixId              = src.m_GarteLixId;
            m_productDescription     = src.m_productDescription;
            m_productImagePath       = src.m_productImagePath;
            m_workstationProductName = src.m_workstationProductName;
            // The copy keeps the source's motto, which the main constructor cannot set.
            m_productMotto           = src.m_productMotto;
        } // public ProductInfo(ProductInfo src)

        /// <summary>
        /// Replaces the motto in place; this is the only setter on an otherwise read-only type.
        /// </summary>
        public void SetMotto(string motto)
        {
            m_productMotto = motto;
        } // public void SetMotto(string motto)

        public string[] GetDescriptionSentences()
        {
            // Splits on line feeds only; a null description throws here.
            string[] sentences = m_productDescription.Split(new char[] { '\n' });

            for (int i = 0; i < sentences.Length; i++)
            {
                // Trim also removes a trailing carriage return, so "First.\r\nSecond.\n" yields
                // "First.", "Second." and a final empty string; empty lines are kept.
                sentences[i] = sentences[i].Trim();
            }

            return sentences;
        }

        /// <summary>
        /// Private default constructor, private to prevent invalid objects 
        /// from being created.
        /// </summary>
        private ProductInfo() { }
    } // public class ProductInfo
} // namespace Obvilix.Console.SDK
