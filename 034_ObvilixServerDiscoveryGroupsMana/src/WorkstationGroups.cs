/*
 * Stores a serializable group object of type T in a file chosen by group category, writing and
 * reading it with BinaryFormatter. The constructor checks that T is serializable and looks up the
 * configured file name and format for the category; SaveGroup and LoadGroup then work against that
 * file. Reads go through LdapSerializationBinder. LoadGroup also folds in an LDAPGroups.bin from
 * an upgrade folder, appending its groups and rewriting the configured file. A static lock
 * serializes file access in both directions.
 */
namespace Obvilix.Server.DiscoveryGroupsManager
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Runtime.Serialization;
    using System.Runtime.Serialization.Formatters.Binary;
    using System.Security;

    using Obvilix.Console.Common;

    public class WorkstationGroups<T>
    {
        /// <summary>
        /// Private, so instances can only be made through the category constructor.
        /// </summary>
        private WorkstationGroups()
        {
        }

        private Tracing m_tracer;

        #region   A D M I N I S T R A T I O N

        private bool isSerializable;

        GroupCategory grpCat;

        private string m_persistFileName;

        private SerializationFormat m_persistFileFormat;

        /// <summary>
        /// Because it is static in a generic class, there is one lock per closed type T. Instances
        /// for two different types don't block each other, while all instances of one T share this
        /// lock.
        /// </summary>
        private readonly static object fileAccessLock = new object();

        public WorkstationGroups(GroupCategory grpCat)
        {
            m_tracer = new Tracing("CoreConsole", "DataStoreAccess");

            // Validate that the group is serializable before getting started.
            isSerializable = typeof(T).IsSerializable;
            // Checks T itself only. A non-serializable member still fails later in SaveGroup as a
            // SerializationException, which is caught and logged.
            if (!isSerializable)
            {
                m_tracer.Error("The group isn't serializable and can't be stored in the database.");
                throw new System.Exception("The group isn't serializable and can't be stored in the database.");
            }

            this.grpCat = grpCat;
            // GetGroupFileData throws for any category other than LDAP or Neighbourhood, so
            // construction fails too.
            m_persistFileName = GetGroupFileData(grpCat, out m_persistFileFormat);
        }

        /// <summary>
        /// Main business entry for this class.
        /// 
        /// Administration would be when the user decides to save the current collection.
        /// </summary>
        public bool SaveGroup(T grp)
        {
            return this.SaveGroup(grp, m_persistFileName);
        }

        /// <summary>
        /// Save the group to disk in a serialized manner.
        /// </summary>
        public bool SaveGroup(T grp, string serializedGroupsFilepath)
        {
            // For a value-type T this comparison is always false, so only reference types can take
            // this early return.
            if (grp == null)
            {
                m_tracer.Error("The call to save a group on non existing instance of a group is not valid. The group will not be saved.");
                return false;
            }

            Stream stream = null;

            try
            {
                lock (fileAccessLock)
                {
                    // FileMode.Create replaces an existing file, and FileShare.None keeps other
                    // handles out while writing. The static lock covers only threads in this
                    // process.
                    stream = new FileStream(serializedGroupsFilepath, FileMode.Create, FileAccess.Write, FileShare.None);
                    BinaryFormatter bf = new BinaryFormatter();
                    bf.Serialize(stream, grp);
                    stream.Close();
                    stream = null;
                    // Returning inside the lock still runs the finally, where stream is already
                    // null.
                    return true;
                }
            }
            catch (SerializationException ex)
            {
                m_tracer.Error("Error while saving a group file", ex);
                if (stream != null)
                {
                    stream.Close();
                }
            }
            catch (UnauthorizedAccessException ex)
            {
                m_tracer.Error("Error while saving a group file", ex);
                if (stream != null)
                {
                    stream.Close();
                }
            }
            catch (ArgumentException ex)
            {
                m_tracer.Error("Error while saving a group file", ex);
                if (stream != null)
                {
                    stream.Close();
                }
            }
            catch (SecurityException ex)
            {
                m_tracer.Error("Error while saving a group file", ex);
                if (stream != null)
                {
                    stream.Close();
                }
            }
            catch (IOException ex)
            {
                m_tracer.Error("Error while saving a group file", ex);
                if (stream != null)
                {
                    stream.Close();
                }
            }
            finally
            {
                if (stream != null)
                {
                    stream.Close();
                }
            }
            // Reached only after one of the listed exceptions; any other exception type propagates
            // to the caller.
            return false;
        }

        #endregion
        #region Business Domain Methods

        /// <summary>
        /// Load a serialized file from the disk to restore a object.
        /// </summary>
        public T LoadGroup(string sFileName)
        {
            // Load the group that is present in the configured LDAP.bin.
            T DefaultLdapGroup = RestoreLdapGroupFromDisk(sFileName);


            // Figure if we have any one that exists from a migration from .net 3.5 to .net 4.7
            string old35LDAP_BIN_filePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\Obvilix\\Obvilix Core 3\\Server\\Upgrade", "LDAPGroups.bin");

            // Nothing is merged or rewritten unless the upgrade file exists. The merged result is
            // saved to the file chosen at construction, which may differ from sFileName.
            if (File.Exists(old35LDAP_BIN_filePath))
            {
                // Load the old LDAP configuration for the customer
                T old_35_LDAP_group_configuration = RestoreLdapGroupFromDisk(old35LDAP_BIN_filePath);

                // Null when the old file was empty or unreadable, or holds a different type.
                LdapSerializedGroupData oldGroup = old_35_LDAP_group_configuration as LdapSerializedGroupData;

                // Merge collections
                if (DefaultLdapGroup != null)
                {
                    // When both files hold data, the old groups are appended after the current
                    // ones.
                    if (oldGroup != null)
                    {
                        (DefaultLdapGroup as LdapSerializedGroupData).Groups.AddRange(oldGroup.Groups);
                    }
                }
                else
                {
                    // With no current data, the old object is used as it is.
                    DefaultLdapGroup = old_35_LDAP_group_configuration;
                }

                // Serialize back the old content in the current file; the old file is kept when
                // that fails.
                if (this.SaveGroup(DefaultLdapGroup))
                {
                    // Delete the File, It's no longer needed.
                    File.Delete(old35LDAP_BIN_filePath);
                }
            }

            // Without an upgrade file this is just the content of sFileName, or default(T) when
            // that file is empty or unreadable.
            return DefaultLdapGroup;
        }

        private T RestoreLdapGroupFromDisk(string sFileName)
        {
            // Stays default(T) for an empty or new file and for every caught failure, so callers
            // can't tell these cases apart.
            T oResult = default(T);

            // Declare our serialization input stream
            FileStream stream = null;

            BinaryFormatter bf = new BinaryFormatter();

            try
            {
                lock (fileAccessLock)
                {
                    // A null name falls back to the configured file. OpenOrCreate creates a
                    // missing file empty, which then yields default(T).
                    stream = new FileStream(sFileName == null ? m_persistFileName : sFileName, FileMode.OpenOrCreate, FileAccess.Read, FileShare.None);
                    if (stream.Length != 0)
                    {
                        // The binder maps older type names to the current ones and rejects any
                        // type outside its allow-list with a SerializationException. The catch
                        // below turns that into default(T).
                        bf.Binder = new LdapSerializationBinder(); // To auto migrate from 3.5 Data structures
                        // A failed cast raises InvalidCastException, which is not among the caught
                        // types and so propagates.
                        oResult = (T)bf.Deserialize(stream);
                    }
                }

                // The stream is closed only after the lock has been released.
                if (stream != null)
                {
                    stream.Close();
                    stream = null;
                }
            }
            catch (SerializationException ex)
            {
                m_tracer.Error("SerializationException while loading a group file", ex);
                if (stream != null)
                {
                    stream.Close();
                }
            }
            catch (UnauthorizedAccessException ex)
            {
                m_tracer.Error("UnauthorizedAccessException while loading a group file", ex);
                if (stream != null)
                {
                    stream.Close();
                }
            }
            catch (ArgumentException ex)
            {
                m_tracer.Error("ArgumentException while loading a group file", ex);
                if (stream != null)
                {
                    stream.Close();
                }
            }
            catch (SecurityException ex)
            {
                m_tracer.Error("SecurityException while loading a group file", ex);
                if (stream != null)
                {
                    stream.Close();
                }
            }
            catch (IOException ex)
            {
                m_tracer.Error("IOException while loading a group file", ex);
                if (stream != null)
                {
                    stream.Close();
                }
            }
            finally
            {
                if (stream != null)
                {
                    stream.Close();
                }
            }

            return oResult;
        }

        public SerializationFormat SerializationFormat
        {
            get
            {
                return m_persistFileFormat;
            }
        }

        public string SerializationFileName
        {
            get
            {
                return m_persistFileName;
            }
        }

        /// <summary>
        /// Provide to the caller access to the file name for serialized object group.
        /// </summary>
        protected string GetGroupFileData(GroupCategory grpCat, out SerializationFormat fileFormat)
        {
            // Stays invalid unless the configured file name ends in .xml or .bin.
            fileFormat = SerializationFormat.invalid;

            string sFileName = null;
            switch (grpCat)
            {
                case GroupCategory.LDAP:
                    sFileName = Server.Common.ServerConfig.Instance.DiscoveryGroupsConfig.LDAPGroupsFile;
                    break;
                case GroupCategory.Neighbourhood:
                    sFileName = Server.Common.ServerConfig.Instance.DiscoveryGroupsConfig.NeighbourhoodGroupsFile;
                    break;
                default:
                    // Category has not been defined
                    throw new Exception("No group category has been defined.");
            }

            // Lower-casing makes the test case-insensitive, so LDAPGroups.BIN maps to binary.
            string sExt = Path.GetExtension(sFileName).ToLower();
            if (sExt == ".xml")
            {
                fileFormat = SerializationFormat.XML;
            }
            else if (sExt == ".bin")
            {
                fileFormat = SerializationFormat.binary;
            }

            // The format is only reported. Saving and loading in this class always use
            // BinaryFormatter, whatever the extension.
            return sFileName;
        }

        #endregion
    }
}
