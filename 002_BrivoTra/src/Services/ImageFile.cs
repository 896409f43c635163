/*
 * Stores a button image's URL together with its margin and pixel size. ResourceService keeps one
 * of these per button key and returns its values through its getters. The properties are plain and
 * have no validation.
 */
using System.Windows;

namespace BrivoTra.Services
{
    public class ImageFile
    {
        /// <summary>
        /// By the time ResourceService.LoadImage uses it, this must be an absolute URI, because new
        /// Uri(url) rejects relative strings.
        /// </summary>
        private string _url = "";
        private Thickness _margin = new Thickness(0, 0, 0, 0);
        private int _width;
        private int _height;
        

        public string Url
        {
            get
            {
                return _url;
            }
            set
            {
                _url = value;
            }
        }

        public Thickness Margin
        {
            get
            {
                return _margin;
            }
            set
            {
                _margin = value;
            }
        }
        public int Width
        {
            get
            {
                return _width;
            }
            set
            {
                _width = value;
            }
        }

        public int Height
        {
            get
            {
                return _height;
            }
            set
            {
                _height = value;
            }
        }


        /// <summary>
        /// Copies all four values through the setters without checking them, so null or negative
        /// values are kept as given.
        /// </summary>
        public ImageFile(string url, Thickness margin, int width, int height)
        {
            Url = url;
            Margin = margin;
            Width = width;
            Height = height;
        }
    }
}
