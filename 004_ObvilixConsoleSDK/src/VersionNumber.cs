using System;

namespace Obvilix.Console.SDK
{
  /// <summary>
  /// This class represents a version number in the form nn.nn.nn.nnnn.
  /// </summary>
  [Serializable]
  public class VersionNumber
  {
    private int m_major;
    public int Major
    {
      get
      {
        return m_major;
      }
      set
      {
        m_major = value;
      }
    }

    private int m_minor;
    public int Minor
    {
      get
      {
        return m_minor;
      }
      set
      {
        m_minor = value;
      }
    }

    private int m_hotfix;
    public int Hotfix
    {
      get
      {
        return m_hotfix;
      }
      set
      {
        m_hotfix = value;
      }
    }

    private int m_productCode;
    public int ProductCode
    {
      get
      {
        return m_productCode;
      }
      set
      {
        m_productCode = value;
      }
    }

    private int m_build;
    public int Build
    {
      get
      {
        return m_build;
      }
      set
      {
        m_build = value;
      }
    }

    /// <summary>
    /// Converts a VersionNumber object into a string in the form nn.nn.nn.nnnn for display.
    /// </summary>
    /// <returns>String representation of the VersionNumber object.</returns>
    public override string ToString()
    {
      // The middle field packs minor and hotfix as 10*Minor+Hotfix, so Minor 2, Hotfix 3 prints as
      // 4.23.x.x; a Hotfix of 10 or more would no longer round-trip through the string
      // constructor.
      return string.Format( "{0}.{1}.{2}.{3}", Major, 10*Minor+Hotfix, ProductCode, Build );
    }

    /// <summary>
    /// Creates a version number based on its individual components.
    /// </summary>
    /// <param name="major">Major version number.</param>
    /// <param name="minor">Minor version number.</param>
    /// <param name="hotfix">Hotfix version number.</param>
    /// <param name="productCode">Product code.</param>
    /// <param name="buildNumber">Build number.</param>
    public VersionNumber( int major, int minor, int hotfix, int productCode, int buildNumber )
    {
      m_major = major;
      m_minor = minor;
      m_hotfix = hotfix;
      m_productCode = productCode;
      m_build = buildNumber;
    }
    /// <summary>
    /// Constructs a VersionObject.  The version string passed in must be of the form nn.nn.nn.nnnn.
    /// </summary>
    /// <param name="versionString">String representation of the version number (of the form nn.nn.nn.nnnn).</param>
    public VersionNumber( string versionString )
    {
      // Any string that does not split into at least four integer parts yields -1 in every field
      // instead of throwing; extra parts beyond the fourth are checked as numbers but otherwise
      // ignored.
      string[] parts = versionString.Split( '.' );
      if ( !IsValidVersionNumber( parts ) )
      {
        m_major = -1;
        m_minor = -1;
        m_hotfix = -1;
        m_productCode = -1;
        m_build = -1;
        return;
      }
      // Splits the second field back into minor and hotfix by its last decimal digit, e.g. "23"
      // gives Minor 2 and Hotfix 3, and "5" gives Minor 0 and Hotfix 5.
      int minorhotfix = int.Parse( parts[1] );
      m_major = int.Parse( parts[0] );
      m_minor = minorhotfix / 10;
      m_hotfix = minorhotfix % 10;
      m_productCode = int.Parse( parts[2] );
      m_build = int.Parse( parts[3] );
    }

    /// <summary>
    /// Goes through the string form, so a System.Version with fewer than four components becomes
    /// the all -1 value.
    /// </summary>
    public VersionNumber( System.Version version )
      : this( version.ToString() )
    {
    }
    /// <summary>
    /// CopyTo constructor.
    /// </summary>
    /// <param name="src">VersionNumber object to copy.</param>
    public VersionNumber( VersionNumber src )
    {
      m_major = src.m_major;
      m_minor = src.m_minor;
      m_hotfix = src.m_hotfix;
      m_productCode = src.m_productCode;
      m_build = src.m_build;
    }

    public VersionNumber Clone()
    {
      return new VersionNumber( this );
    }

    public override bool Equals( object other )
    {
      VersionNumber vn = other as VersionNumber;
      // The cast selects the overloaded == operator, which handles the null case without recursing
      // into Equals.
      if ( vn == ( VersionNumber ) null )
      {
        return false;
      }
      return Equals( vn );
    }
    public bool Equals( VersionNumber other )
    {
      return Equals( other, true );
    }

    /// <summary>
    /// Throws if other is null; with bIncludeBuildNumber false, versions differing only in Build
    /// compare equal.
    /// </summary>
    public bool Equals( VersionNumber other, bool bIncludeBuildNumber )
    {
      bool equal = Major == other.Major
                && Minor == other.Minor
                && Hotfix == other.Hotfix
                && ProductCode == other.ProductCode;

      if ( equal && bIncludeBuildNumber )
      {
        equal = Build == other.Build;
      }

      return equal;
    }

    /// <summary>
    /// Compares fields in order Major, Minor, Hotfix, ProductCode, then Build only when requested;
    /// a later field is checked only while all earlier ones are equal.
    /// </summary>
    public static bool LessThan( VersionNumber left, VersionNumber right, bool includeBuildNumber )
    {
      bool bResult = false;

      int result = left.Major.CompareTo( right.Major );
      if ( result < 0 )
      {
        bResult = true;
      }
      else if ( result == 0 )
      {
        result = left.Minor.CompareTo( right.Minor );
        if ( result < 0 )
        {
          bResult = true;
        }
        else if ( result == 0 )
        {
          result = left.Hotfix.CompareTo( right.Hotfix );
          if ( result < 0 )
          {
            bResult = true;
          }
          else if ( result == 0 )
          {
            result = left.ProductCode.CompareTo( right.ProductCode );
            if ( result < 0 )
            {
              bResult = true;
            }
            else if ( result == 0 )
            {
              if ( includeBuildNumber )
              {
                result = left.Build.CompareTo( right.Build );
                if ( result < 0 )
                {
                  bResult = true;
                }
              }
            }
          }
        }
      }

      return bResult;
    }

    /// <summary>
    /// Implemented by swapping the arguments, so equal versions are neither less nor greater.
    /// </summary>
    public static bool GreaterThan( VersionNumber left, VersionNumber right, bool includeBuildNumber )
    {
      return LessThan( right, left, includeBuildNumber );
    }

    public static bool operator <( VersionNumber left, VersionNumber right )
    {
      return LessThan( left, right, true );
    }

    public static bool operator >( VersionNumber left, VersionNumber right )
    {
      // Always includes the build number, like operator <.
      return ( right < left );
    }

    public static bool operator ==( VersionNumber a, VersionNumber b )
    {
      // If both are null, or both are same instance, return true.
      if ( System.Object.ReferenceEquals( a, b ) )
      {
        return true;
      }

      // If one is null, but not both, return false.
      if ( ( (object) a == null ) || ( (object) b == null ) )
      {
        return false;
      }

      // Return true if the fields match:
      return a.Equals( b );
    }

    public static bool operator !=( VersionNumber a, VersionNumber b )
    {
      return !( a == b );
    }

    /// <summary>
    /// Left for serializers and never called by the shown code.
    /// </summary>
    private VersionNumber()
    {
    }

    /// <summary>
    /// Requires at least four parts and that every part parses as a 32-bit integer, so an empty
    /// part or one that overflows int fails the check.
    /// </summary>
    private bool IsValidVersionNumber( string[] parts )
    {
      if ( parts == null || parts.Length < 4 )
        return false;

      //check if all parts are numbers
      int tempStore;
      foreach ( string thisPart in parts )
      {
        if ( !Int32.TryParse( thisPart, out tempStore ) )
          return false;
      }

      return true;
    }
  }
}
