/*
 * Keeps a directory of numbered image files in step with an XML index stored beside them, and
 * skips duplicate images by the SHA-1 hash of their content. The constructor takes the index path,
 * derives the image directory from it, and either loads the index or, when the index is missing,
 * rebuilds it from files whose names are integers. An in-memory map from id to ImageFileInfo is
 * the state every method shares. Adding an image assigns the next id after the highest one seen,
 * copies the file in and rewrites the whole index. Lookups by id return the stored file re-encoded
 * as BMP bytes.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using System.IO;
using System.Security.Cryptography;
using System.Drawing;

namespace Obvilix.Console.MMC
{
    /// <summary>
    /// One index entry: the numeric id, the file name relative to the image directory, and the
    /// content hash used to detect duplicates.
    /// </summary>
    class ImageFileInfo
    {
        public int m_ImageId;
        public string m_ImageFileName = "";
        public string m_ImageHash = "";

        public ImageFileInfo(int imageId, string imageFileName, string imageHash)
        {
            m_ImageId = imageId;
            m_ImageFileName = imageFileName;
            m_ImageHash = imageHash;
        }
    };

    public class ImageManager
    {
        public ImageManager(string imageConfigXmlPath)
        {
            m_imageConfigXmlPath = imageConfigXmlPath;
            // The image directory is the folder that contains the index file, so the index and the
            // images must live together.
            m_imageDir = System.IO.Path.GetDirectoryName(m_imageConfigXmlPath);
            Initilize();
        }

        private void Initilize()
        {
            if (!System.IO.File.Exists(m_imageConfigXmlPath))
            {
                CreateImageConfigXml();
            }
            else
            {
                FromImageConfigXml();
            }
        }

        /// <summary>
        /// Reads the index as an XML fragment and fills the map from each image element, while the
        /// images element supplies the last assigned id. A missing attribute reads as 0 or as an
        /// empty string.
        /// </summary>
        private void FromImageConfigXml()
        {
            XmlReaderSettings settingsReader = new XmlReaderSettings();
            settingsReader.ConformanceLevel = ConformanceLevel.Fragment;
            settingsReader.IgnoreWhitespace = true;
            settingsReader.IgnoreComments = true;
            XmlReader reader = XmlReader.Create(m_imageConfigXmlPath, settingsReader);

            try
            {
                int imageId = 0;
                string fileName = "";
                string hash = "";

                // Clearing first means a reload replaces the map instead of merging into it.
                m_ImageIdToImageInfo.Clear();
                // A read or parse failure, such as a non-numeric id, ends the loop silently
                // through the empty catch, and entries added before it stay in the map.
                while (reader.Read())
                {
                    if (reader.NodeType != XmlNodeType.EndElement)
                    {
                        switch (reader.Name)
                        {
                            case m_csImages:
                                m_LastImageId = (reader.MoveToAttribute(m_csLastImageId)) ? int.Parse(reader.Value) : 0;
                                break;

                            case m_csImage:
                                imageId = (reader.MoveToAttribute(m_csId)) ? int.Parse(reader.Value) : 0;
                                fileName = (reader.MoveToAttribute(m_csFileName)) ? reader.Value : "";
                                hash = (reader.MoveToAttribute(m_csHash)) ? reader.Value : "";

                                // When two entries share an id, the first one read is kept.
                                if (!m_ImageIdToImageInfo.ContainsKey(imageId))
                                {
                                    m_ImageIdToImageInfo.Add(imageId, new ImageFileInfo(imageId, fileName, hash));
                                }
                                break;

                            default:    
                                break;
                        }
                    }
                }
            }
            catch 
            {
            }
            finally
            {
                reader.Close();
            }
        }

        /// <summary>
        /// Rewrites the whole index from the map as tab-indented UTF-16 XML. The image_info root
        /// carries docVersion 1.0 and holds one images element with the last id, which in turn
        /// holds one image element per entry in dictionary order. Returns false on any exception
        /// and leaves the map unchanged.
        /// </summary>
        private bool ToImageConfigXml()
        {
            XmlWriter writer = null;
            try
            {
                XmlWriterSettings settingsWriter = new XmlWriterSettings();
                settingsWriter.Encoding = Encoding.Unicode;
                settingsWriter.Indent = true;
                settingsWriter.IndentChars = "\t";

                writer = XmlWriter.Create(m_imageConfigXmlPath, settingsWriter);
                writer.WriteStartDocument(true);
                writer.WriteStartElement(m_csImageInfo);
                writer.WriteAttributeString("docVersion", "1.0");

                writer.WriteStartElement(m_csImages);
                writer.WriteAttributeString(m_csLastImageId, m_LastImageId.ToString());
                foreach (ImageFileInfo imageInfo in m_ImageIdToImageInfo.Values)
                {
                    writer.WriteStartElement(m_csImage);

                    writer.WriteAttributeString(m_csId, imageInfo.m_ImageId.ToString());
                    writer.WriteAttributeString(m_csFileName, imageInfo.m_ImageFileName);
                    writer.WriteAttributeString(m_csHash, imageInfo.m_ImageHash);

                    writer.WriteEndElement();
                }

                writer.WriteEndElement();
                writer.WriteEndElement();
            }
            catch(Exception)
            {
                return false;
            }
            finally
            {
                if(writer != null)
                {
                    writer.Close();
                }
            }
            return true;
        }

        private void CreateImageConfigXml()
        {
            // A freshly created directory holds no images, so the method returns without writing
            // an index, and the file is first written when an image is added.
            if (!System.IO.Directory.Exists(m_imageDir))
            {
                System.IO.Directory.CreateDirectory(m_imageDir);
                return;
            }
            else
            {
                string[] fileNames = System.IO.Directory.GetFiles(m_imageDir);
                m_ImageIdToImageInfo.Clear();
                foreach (string @file in fileNames)
                {
                    int imageId = 0;
                    // Only files named by an integer are indexed, and the id comes from the name.
                    // For example, 12.bmp gets id 12, and a later 12.png is skipped because id 12
                    // is already taken.
                    if ( int.TryParse(System.IO.Path.GetFileNameWithoutExtension(@file), out imageId) )
                    {
                        string fileName = System.IO.Path.GetFileName(@file);
                        string hash = GetFileHash(@file);

                        if( !m_ImageIdToImageInfo.ContainsKey(imageId) )
                        {
                            m_ImageIdToImageInfo.Add(imageId, new ImageFileInfo(imageId, fileName, hash));
                        }
                    }
                }

                // The last id becomes the highest indexed id: files 3.bmp and 9.bmp give 9, so the
                // next added image gets 10.
                foreach (int imageId in m_ImageIdToImageInfo.Keys)
                {
                    if (imageId > m_LastImageId)
                        m_LastImageId = imageId;
                }
            }

            // The result of the write is ignored, so a failed write is not reported to the caller.
            ToImageConfigXml();
        }

        /// <summary>
        /// Hashes the file content with SHA-1 and formats it with BitConverter as upper-case hex
        /// pairs joined by dashes, e.g. bytes 0x0A 0xFF become "0A-FF". Returns an empty string
        /// when the file cannot be opened or read.
        /// </summary>
        private string GetFileHash(string @file)
        {
            string hashString = "";
            using(HashAlgorithm hash = new SHA1Managed())
            {
                try
                {
                    using (Stream stream = new FileStream(@file, FileMode.Open, FileAccess.Read))
                    {
                        byte[] hashCode = hash.ComputeHash(stream);
                        hashString = BitConverter.ToString(hashCode);
                    }
                }
                catch
                {
                }

                return hashString;
            }
        }

        /// <summary>
        /// Returns the id of an already stored image with the same content, otherwise copies the
        /// file in under the next id; -1 means that id was already taken, false that the index file
        /// could not be written.
        /// </summary>
        public bool GetImageInfoFormFile(string @file, out int imageId)
        {
            string fileHash = GetFileHash(@file);
            imageId = 0;
            foreach (ImageFileInfo imageInfo in m_ImageIdToImageInfo.Values)
            {
                // Hashes are compared ignoring case, so an index edited to lower-case hex still
                // matches.
                if (imageInfo.m_ImageHash.Equals(fileHash, StringComparison.CurrentCultureIgnoreCase))
                {
                    imageId = imageInfo.m_ImageId;
                    return true;
                }
            }

            // The new id is one past the last assigned id: with m_LastImageId at 7, the file is
            // stored as 8.bmp.
            imageId = m_LastImageId + 1;
            if (!m_ImageIdToImageInfo.ContainsKey(imageId))
            {
                m_LastImageId = imageId;
                string extension = System.IO.Path.GetExtension(@file);
                string destImageFileName = m_imageDir + "\\" + m_LastImageId.ToString() + ".bmp";
                
                // The image is loaded and saved under the new name rather than copied byte for
                // byte. The recorded hash is that of the source file, so passing the same source
                // again finds this entry.
                using (Image destBitmap = Image.FromFile(@file))
                {
                    destBitmap.Save(destImageFileName);
                }

                m_ImageIdToImageInfo.Add(m_LastImageId, new ImageFileInfo(m_LastImageId, System.IO.Path.GetFileName(destImageFileName), fileHash));
                // By now the file is stored and the map is updated, so a false return only means
                // the index on disk is out of date.
                return ToImageConfigXml();
            }
            else
            {
                // m_LastImageId is not advanced here, so every later call computes the same taken
                // id until the index is reloaded.
                imageId = -1;
            }

            return (true);
        }

        public bool GetImageInfoFromId(int imageId, out byte[] imageData)
        {
            ImageFileInfo imageInfo = null;
            MemoryStream memoryStream = new MemoryStream();

            // imageData starts as an empty array, so the out parameter is set even when the id is
            // unknown.
            imageData = memoryStream.ToArray();
            if (!m_ImageIdToImageInfo.TryGetValue(imageId, out imageInfo))
            {
                return false;
            }

            // The stored file is decoded and re-encoded as BMP, so callers get BMP bytes whatever
            // format the file holds. A missing or unreadable file throws from Image.FromFile
            // instead of returning false.
            using (Image image = Image.FromFile(m_imageDir + "\\" + imageInfo.m_ImageFileName))
            {
                image.Save(memoryStream, System.Drawing.Imaging.ImageFormat.Bmp);
            }
            imageData = memoryStream.ToArray();

            return true;
        }

        public string GetImagesDir()
        {
            return m_imageDir;
        }

        /// <summary>
        /// Highest id assigned so far. It is loaded from the index or computed from the directory
        /// scan, and each new image takes the next value.
        /// </summary>
        private int m_LastImageId;
        private string m_imageConfigXmlPath = "";
        private string m_imageDir = "";
        private Dictionary<int, ImageFileInfo> m_ImageIdToImageInfo = new Dictionary<int, ImageFileInfo>();

        //image config xml elements
        private const string m_csImageInfo = "image_info";
        private const string m_csLastImageId = "last_iamge_id";
        private const string m_csImages = "images";
        private const string m_csImage = "image";
        private const string m_csId = "id";
        private const string m_csFileName = "filename";
        private const string m_csHash = "hash";
    };
}
