using System;
using System.Linq;
using System.IO;
using System.Xml.Serialization;


using LanbeTro;

namespace FenleRix.Models
{
    /// <summary>
    /// Generic loader and saver that maps MODEL to and from XML files named "&lt;name&gt;.xml"
    /// under a base directory. Failures are traced and reported as default(MODEL) or false rather
    /// than thrown.
    /// </summary>
    public class ModelFactory<MODEL>
    {
        /// <summary>
        /// Create MODEL from xml file.
        /// Search the model file from the file paths in order.
        /// Returns MODEL if successful otherwise null.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="basePaths"></param>
        /// <returns></returns>
        public static MODEL CreateModel(string name, params string[] basePaths)
        {
            for (short x = 0; x < basePaths.Length; ++x)
            {
                // A null entry ends the search, so any paths listed after it are never tried.
                if (basePaths[x] == null) { break; }    // end of the list

                MODEL model = default(MODEL);

                XmlSerializer xmlSerializer = new XmlSerializer(typeof(MODEL));
                FileStream fs = null;
                // Example: basePath "C:\Data" and name "Mouse" give "C:\Data\Mouse.xml". A
                // trailing backslash on basePath gives a doubled separator.
                string path = string.Format(@"{0}\{1}.xml", basePaths[x], name);

                if (File.Exists(path))
                {
                    try
                    {
                        fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read);

                        // A file that exists but fails to deserialize is logged and skipped, and
                        // the search moves on to the next path.
                        model = (MODEL)xmlSerializer.Deserialize(fs);
                    }
                    catch (Exception ex)
                    {
                        GarlanixTracer.TraceError(string.Format("ModelFactory.CreateModel - Exception:{0}", ex));
                    }
                    finally
                    {
                        if (fs != null)
                        {
                            fs.Close();
                            fs.Dispose();
                        }
                    }

                    // If the model successfully loaded then return it.
                    if (model != null) { return model; }
                }
            }
            // Reached when no path held a readable file, or when basePaths is empty.
            return default(MODEL);
        }

        /// <summary>
        /// Create MODEL from xml stream.
        /// Returns model if successful otherwise null.
        /// </summary>
        /// <param name="stream"></param>
        /// <returns></returns>
        public static MODEL CreateModel(Stream stream)
        {
            MODEL model = default(MODEL);
            var xmlSerializer = new XmlSerializer(typeof(MODEL));
            try
            {
                // The stream is read from its current position and is never closed here, so the
                // caller keeps ownership of it.
                model = (MODEL)xmlSerializer.Deserialize(stream);
            }
            catch (Exception ex)
            {
                GarlanixTracer.TraceError(string.Format("ModelFactory.CreateModel - Exception:{0}", ex));
            }

            return model == null ? default(MODEL) : model;
        }

        /// <summary>
        /// static method performs serialization of MODEL (object) in a file 
        /// and returns a status flag indicating success or failure
        /// </summary>
        /// <param name="model"></param>
        /// <param name="name"></param>
        /// <param name="basePath"></param>
        /// <returns></returns>
        public static bool SerializeModel(MODEL model, string name, string basePath)
        {
            XmlSerializer xmlSerializer = new XmlSerializer(typeof(MODEL));

            FileStream fs = null;

            string path = string.Format(@"{0}\{1}.xml", basePath, name);

            bool success = true;
            try
            {
                // Ensure that the specified path exists before we can serialize the file
                Directory.CreateDirectory(basePath);

                // FileMode.Create truncates any existing file. If Serialize then throws, the old
                // contents are already gone and a partial file may be left behind.
                fs = new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.ReadWrite);

                // serialize to the stream
                xmlSerializer.Serialize(fs, model);
            }
            catch (Exception ex)
            {
                GarlanixTracer.TraceError(string.Format("SerializeModel<{0}> Caught Exception - {1}", typeof(MODEL).Name, ex.Message));
                success = false;
            }
            finally
            {
                if (fs != null)
                {
                    fs.Close();
                    fs.Dispose();
                }
            }

            return success;
        }

        /// <summary>
        /// Same as SerializeModel(model, name, basePath), except that a backup file is written as
        /// "&lt;name&gt;.bak.xml" beside the model file, which it leaves as it is.
        /// </summary>
        /// <param name="model"></param>
        /// <param name="name"></param>
        /// <param name="basePath"></param>
        /// <param name="isBackupFile"></param>
        /// <returns></returns>
        public static bool SerializeModel(MODEL model, string name, string basePath, bool isBackupFile)
        {
            return SerializeModel(model, isBackupFile ? name + ".bak" : name, basePath);
        }
    }
}
