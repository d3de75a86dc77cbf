/*
 * Each property builds a new BitmapImage from a pack URI naming a file in the application's Images
 * resource folder, so every read yields a separate image object, not a cached one.
 */
using System;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace ACEClientLib
{
    /// <summary>
    /// The pictures CustomPreview shows, read from Images/ in the program's resources (blank
    /// placeholders).
    /// </summary>
    public static class Images
    {
        public static ImageSource Image084_TailoredReportPersonal { get { return Load("084.png"); } }
        public static ImageSource Image085_TailoredReportGlobal { get { return Load("085.png"); } }
        public static ImageSource Image086_StandardReport { get { return Load("086.png"); } }
        public static ImageSource Image092_Graph { get { return Load("092.png"); } }
        public static ImageSource Image093_Columns { get { return Load("093.png"); } }

        private static ImageSource Load(string fileName)
        {
            return new BitmapImage(new Uri("pack://application:,,,/Images/" + fileName));
        }
    }
}
