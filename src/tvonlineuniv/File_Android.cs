using System;
using System.IO;

namespace TVOnlineSpain
{
    /// <summary>
    /// Paths of the app's own files in its Personal folder.
    /// </summary>
    class File_Android
    {
        static File_Android item;
        internal static File_Android Instance
        {
            get
            {
                if (item == null)
                {
                    item = new File_Android();
                }
                return item;
            }
        }

        /// <summary>
        /// The path of a private icon; the icons folder is made when missing.
        /// </summary>
        public String rutaIconPrivado(String name)
        {
            String carpeta = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "icons");
            Directory.CreateDirectory(carpeta);
            return Path.Combine(carpeta, name);
        }
    }
}
