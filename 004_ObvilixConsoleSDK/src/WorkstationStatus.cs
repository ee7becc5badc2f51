/*
 * Holds one workstation's status items both as a list and as a dictionary keyed by StatusItemId
 * for lookup. Building from a list drops repeated ids, keeps the first item for each, and traces
 * each repeated id once. Items can be looked up by id, grouped by product, or written as XML
 * grouped by product, with null values left out.
 */
using System;
using System.IO;
using System.Xml;
using System.Management;
using System.Text;
using System.Collections.Generic;
using Obvilix.Console.Common;

namespace Obvilix.Console.SDK
{
  /// <summary>
  /// Represents the current status of a workstation.  This class is used to query the status of a workstation AND to update its status.
  /// </summary>
  [Serializable]
  public class WorkstationStatus
  {
    /// <summary>
    /// Shared by all instances; used only to report duplicate status item ids.
    /// </summary>
    private static Tracing Tracer = new Tracing( "CoreConsole", "SDK" );

    private WorkstationId m_workstationId;
    private List<StatusItem> m_wksStatusItems;
    private Dictionary<StatusItemId, StatusItem> m_wksStatusItemsDict;

    public WorkstationId WorkstationId
    {
      get
      {
        return m_workstationId;
      }
    }

    public List<StatusItem> StatusItems
    {
      get
      {
        return m_wksStatusItems;
      }
    }

    public WorkstationStatus( WorkstationId workstationId )
    {
      m_workstationId = workstationId;
      m_wksStatusItems = new List<StatusItem>();
      m_wksStatusItemsDict = new Dictionary<StatusItemId, StatusItem>();
    }

    /// <summary>
    /// Constructs a WorkstationStatus object.
    /// </summary>
    /// <param name="workstationId">Workstation ID.</param>
    /// <param name="wksStatusItems">Status items.</param>
    public WorkstationStatus( WorkstationId workstationId, List<StatusItem> wksStatusItems )
    {
      // The caller's list is kept by reference, and duplicates are removed from it in place, so
      // the caller sees it shortened; a null list throws at the foreach.
      m_wksStatusItems = wksStatusItems;
      m_workstationId = workstationId;

      m_wksStatusItemsDict = new Dictionary<StatusItemId, StatusItem>();

      // Example: ids a, b, a, a leave a and b in the dictionary, put the second and third a in
      // duplicates, and put a once in duplicateIds, so one trace line is written.
      List<StatusItemId> duplicateIds = new List<StatusItemId>();
      List<StatusItem> duplicates = new List<StatusItem>();

      foreach ( StatusItem s in wksStatusItems )
      {
        if ( m_wksStatusItemsDict.ContainsKey( s.StatusItemId ) )
        {
          if ( !duplicateIds.Contains( s.StatusItemId ) )
          {
            duplicateIds.Add( s.StatusItemId );
          }
          duplicates.Add( s );
        }
        else
        {
          m_wksStatusItemsDict[s.StatusItemId] = s;
        }
      }

      // Removal happens after the loop because changing the list while enumerating it would throw.
      foreach ( StatusItem item in duplicates )
      {
        m_wksStatusItems.Remove( item );
      }
      foreach ( StatusItemId id in duplicateIds )
      {
        Tracer.Trace( string.Format( "WorkstationStatus list contains multiple entries for status item: {0}.  Using first  value found.", id.ToString() ) );
      }
    }

    /// <summary>
    /// Indexer to return a status item based on its ID.
    /// </summary>
    public StatusItem this[ StatusItemId id ]
    {
      get
      {
        StatusItem retVal = null;
        // The null check is needed because TryGetValue throws ArgumentNullException on a null key;
        // both a null id and an unknown id return null.
        if ( ( id != ( StatusItemId ) null ) && m_wksStatusItemsDict.TryGetValue( id, out StatusItem si ) )
        {
          retVal = si;
        }
        return retVal;
      }
    }

    /// <summary>
    /// Products appear in the order they are first seen, and within each product the items keep
    /// their list order.
    /// </summary>
    public Dictionary<ProductId, List<StatusItem>> GetStatusItemsByProduct()
    {
      Dictionary<ProductId, List<StatusItem>> productStatusItems = new Dictionary<ProductId, List<StatusItem>>();

      foreach ( StatusItem s in m_wksStatusItems )
      {
        if ( !productStatusItems.ContainsKey( s.StatusItemId.ProductId ) )
        {
          // Have not seen this product yet, so add it to the dictionary.
          productStatusItems[s.StatusItemId.ProductId] = new List<StatusItem>();
        }
        productStatusItems[s.StatusItemId.ProductId].Add( s );
      }
      return productStatusItems;
    }

    /// <summary>
    /// Returns null both for a missing item and for an item whose Value is null, so callers cannot
    /// tell the two apart.
    /// </summary>
    public object GetStatusItemValue( StatusItemId statusItemId )
    {
      StatusItem statusItem = this[statusItemId];
      if ( statusItem != null )
      {
        return statusItem.Value;
      }
      return null;
    }

    /// <summary>
    /// Removes StatusItems that have a null Value.
    /// </summary>
    /// <returns>True if one or more items were removed.</returns>
    public bool RemoveNullValues()
    {
      // Works only on the list; RemoveAll returns how many items it removed, and any count above
      // zero gives true.
      return m_wksStatusItems.RemoveAll( item => item.Value == null ) > 0;
    }

    /// <summary>
    /// Converts this object to Xml.
    /// </summary>
    /// <returns>The Xml document represented as a string.</returns>
    public string ToXml()
    {
      // With a StringBuilder as the target, the writer produces a .NET string, and the declaration
      // reports UTF-16 whatever Encoding is set to.
      XmlWriterSettings settings = new XmlWriterSettings();
      settings.Encoding = Encoding.Unicode;
      settings.Indent = true;
      settings.IndentChars = "\t";

      StringBuilder builder = new StringBuilder();
      XmlWriter writer = XmlWriter.Create( builder, settings );
      writer.WriteStartDocument();
      writer.WriteStartElement( "ProductStatusInfo" );
      writer.WriteAttributeString( "docVer", "1.0" );
      // The wksId element is left open, so the productId elements nest inside it until it is
      // closed near the end.
      writer.WriteStartElement( "wksId" );
      writer.WriteAttributeString( "value", m_workstationId.ToString() );

      foreach ( KeyValuePair<ProductId, List<StatusItem>> pair in GetStatusItemsByProduct() )
      {
        writer.WriteStartElement( "productId" );
        writer.WriteAttributeString( "value", pair.Key.ToString() );

        foreach ( StatusItem statusTtem in pair.Value )
        {
          // A product whose items all have null values still gets an empty productId element.
          if ( statusTtem.Value == null )
          {
            continue;
          }
          writer.WriteStartElement( "statusItem" );
          writer.WriteAttributeString( "id", statusTtem.StatusItemId.ToString() );

          string typeObjValue = statusTtem.Type.ToString();
          writer.WriteAttributeString( "type", typeObjValue );

          // DateTime values are written in DMTF form, and the cast throws InvalidCastException if
          // Value holds anything else; other types use StatusItem.ToString.
          if ( statusTtem.ItemType == StatusItemType._DateTime )
          {
            var val = ManagementDateTimeConverter.ToDmtfDateTime( ( DateTime ) statusTtem.Value );
            writer.WriteAttributeString( "value", val );
          }
          else
            writer.WriteAttributeString( "value", statusTtem.ToString() );

          writer.WriteEndElement();
        }
        writer.WriteEndElement();
      }

      // Closes wksId and then ProductStatusInfo, in the reverse order of opening.
      writer.WriteEndElement();
      writer.WriteEndElement();
      writer.WriteEndDocument();
      // Close flushes the writer into the builder; reading the builder before this could return
      // incomplete XML.
      writer.Close();

      return builder.ToString();
    }
  }
}
