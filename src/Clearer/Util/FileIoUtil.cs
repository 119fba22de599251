/*
 * Static helpers for reading and writing files in the app's isolated storage: deleting a file,
 * loading and saving bitmaps as JPEG or PNG, and saving objects as XML with XmlSerializer and
 * reading them back. Each call opens its own store and closes it when done. deleteFile and the XML
 * methods catch exceptions, log them with DebugUtil and return false or default, so callers check
 * the result rather than catching.
 */
using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Windows;
using System.Xml.Serialization;
using System.Windows.Media.Imaging;
using ImageTools;
using ImageTools.IO;
using ImageTools.IO.Png;
using System.Linq.Expressions;
using System.Windows.Controls;

namespace Clearer.Util
{
    public class FileIoUtil
    {
        /// <summary>
        /// Returns true only when the file existed and was deleted. A missing file or an exception
        /// gives false.
        /// </summary>
        public static bool deleteFile(string filename)
        {
            try
            {
                using (IsolatedStorageFile isolatedStorage = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    if (isolatedStorage.FileExists(filename))
                    {
                        isolatedStorage.DeleteFile(filename);
                        return true;
                    }
                }
            }
            catch (Exception error)
            {
                AppBuilder.Util.DebugUtil.write(filename + " - Delete file error: " + error.Message + " " + error.StackTrace);
                return false;
            }
            
            return false;
        }

        /// <summary>
        /// Returns a bitmap read from the named file, or an empty BitmapImage if the file does not
        /// exist.
        /// </summary>
        public static BitmapImage readBitmapFromFile(string filename)
        {
            BitmapImage bitmap = new BitmapImage();
            // With no create options the image is decoded during SetSource, before the using block
            // closes the stream it reads from.
            bitmap.CreateOptions = BitmapCreateOptions.None;
            using (IsolatedStorageFile isolatedStorage = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (isolatedStorage.FileExists(filename))
                {
                    using (IsolatedStorageFileStream fileStream = isolatedStorage.OpenFile(filename, FileMode.Open, FileAccess.Read))
                    {
                        bitmap.SetSource(fileStream);
                    }
                }
            }

            return bitmap;
        }

        /// <summary>
        /// Replaces any existing file with a JPEG at the bitmap's full pixel size. quality goes
        /// straight to SaveJpeg, which takes 0 to 100.
        /// </summary>
        public static void writeBitmapAsJPG(BitmapImage bitmap, string fileName, int quality)
        {
            using (IsolatedStorageFile isolatedStorage = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (isolatedStorage.FileExists(fileName))
                {
                    isolatedStorage.DeleteFile(fileName);
                }

                WriteableBitmap wb = new WriteableBitmap(bitmap);
                using (IsolatedStorageFileStream fs = isolatedStorage.CreateFile(fileName))
                {
                    wb.SaveJpeg(fs, bitmap.PixelWidth, bitmap.PixelHeight, 0, quality);
                    fs.Close();
                }
            }
        }

        /// <summary>
        /// Same as writeBitmapAsJPG but for a WriteableBitmap, with quality fixed at 85.
        /// </summary>
        public static void writeWriteableBitmapAsJPG(WriteableBitmap bitmap, string fileName)
        {
            using (IsolatedStorageFile isolatedStorage = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (isolatedStorage.FileExists(fileName))
                {
                    isolatedStorage.DeleteFile(fileName);
                }

                WriteableBitmap wb = new WriteableBitmap(bitmap);
                using (IsolatedStorageFileStream fs = isolatedStorage.CreateFile(fileName))
                {
                    wb.SaveJpeg(fs, bitmap.PixelWidth, bitmap.PixelHeight, 0, 85);
                    fs.Close();
                }
            }
        }

        public static void writeBitmapAsPNG(BitmapImage bitmap, string fileName)
        {
            FileIoUtil.writeWriteableBitmapAsPNG(new WriteableBitmap(bitmap), fileName);
        }

        /// <summary>
        /// Encodes through ImageTools because WriteableBitmap can save only JPEG. ToImage converts
        /// the pixels and PngEncoder writes them to the file.
        /// </summary>
        public static void writeWriteableBitmapAsPNG(WriteableBitmap bitmap, string fileName)
        {
            using (IsolatedStorageFile isolatedStorage = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (isolatedStorage.FileExists(fileName))
                {
                    isolatedStorage.DeleteFile(fileName);
                }

                ImageTools.ExtendedImage pngImage = bitmap.ToImage();
                PngEncoder encoder = new PngEncoder();
                using (var fs = new IsolatedStorageFileStream(fileName, FileMode.Create, isolatedStorage))
                {
                    encoder.Encode(pngImage, fs);
                    fs.Close();
                }
            }
        }
        
        /// <summary>
        /// Serializes obj using its runtime type, so a subclass is written with its own fields.
        /// FileMode.Create replaces an older, longer file, so no stale bytes are left at the end.
        /// Returns false and logs on any exception, including a null obj.
        /// </summary>
        public static bool writeDataAsXml<T>(string filename, T obj, FileMode fileMode)
        {
            try
            {
                using (IsolatedStorageFile isolatedStorage = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    using (IsolatedStorageFileStream fileStream = isolatedStorage.OpenFile(filename, fileMode))
                    {
                        XmlSerializer serializer = new XmlSerializer(obj.GetType());
                        serializer.Serialize(fileStream, obj);
                        return true;
                    }
                }
            }
            catch (Exception error)
            {
                AppBuilder.Util.DebugUtil.write(filename + " - Save data error: " + error.Message + " " + error.StackTrace);
                return false;
            }
        }

        /// <summary>
        /// obj supplies only the type to deserialize, taken from obj.GetType(), and is not filled
        /// in. A missing file, bad XML or any other exception returns default(T), which is null for
        /// reference types, so callers treat null as "no saved data".
        /// </summary>
        public static T readXmlAsData<T>(string filename, T obj)
        {
            try
            {
                using (IsolatedStorageFile isolatedStorage = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    using (IsolatedStorageFileStream fileStream = isolatedStorage.OpenFile(filename, System.IO.FileMode.Open))
                    {
                        XmlSerializer serializer = new XmlSerializer(obj.GetType());
                        return (T)serializer.Deserialize(fileStream);
                    }
                }
            }
            catch (Exception error)
            {
                AppBuilder.Util.DebugUtil.write("Load data error: " + error.Message);
                return default(T);
            }
        }
    }
}
