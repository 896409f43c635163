/*
 * Describes one image to display: its URL string plus the margin, width and height to place it
 * with. ResourceService stores button images as these, and StateService holds the background,
 * progress bar and pause prompt images the same way. ResourceService.LoadImage later turns the Url
 * into a bitmap, so the Url must be an absolute URI.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace BrivoTra.Services
{
    public class ImageFile
    {
        private String _url = "";
        private Thickness _margin = new Thickness(0.0, 0.0, 0.0, 0.0);
        private Int32 _width = 0;
        private Int32 _height = 0;

        /// <summary>
        /// Values are stored unchanged; the URL is neither checked nor normalized here.
        /// </summary>
        public ImageFile(String url, Thickness margin, Int32 width, Int32 height)
        {
            Url = url;
            Margin = margin;
            Width = width;
            Height = height;
        }

        public String Url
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

        public Int32 Width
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

        public Int32 Height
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
    }
}
