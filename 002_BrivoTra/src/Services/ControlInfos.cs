/*
 * Holds layout and colour settings for one window area, as ApperanceService reads them: margin,
 * width and height in pixels, font and background colours as BrushConverter strings, a background
 * opacity and a show flag. The properties are plain get/set with no validation.
 */
using System.Windows;

namespace BrivoTra.Services
{
    public class ControlInfos
    {
        private Thickness _margin = new Thickness(0,0,0,0);
        /// <summary>
        /// The progress and button setters read a width or height of 0 as "leave the control's size
        /// unchanged".
        /// </summary>
        private int _width;
        private int _height;
        private string _fontColor = "White";
        private string _backColor = "Transparent";
        /// <summary>
        /// Passed straight to WPF Opacity, where 0 is invisible and 1 is fully opaque; no range
        /// check is made.
        /// </summary>
        private float _backOpacity = 1;
        private bool _bShowWheretext;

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

        public string FontColor
        {
            get
            {
                return _fontColor;
            }
            set
            {
                _fontColor = value;
            }
        }

        public string BackColor
        {
            get
            {
                return _backColor;
            }
            set
            {
                _backColor = value;
            }
        }

        public float BackOpacity
        {
            get
            {
                return _backOpacity;
            }
            set
            {
                _backOpacity = value;
            }
        }


        public bool showWhereText
        {
            get
            {
                return _bShowWheretext;
            }
            set
            {
                _bShowWheretext = value;
            }
        }
        /// <summary>
        /// Every field initialiser is overwritten here. The default backOpacity is 0.0f, not the
        /// field's 1, so omitting it gives Opacity 0 wherever the object is applied. The default
        /// bShowWhereText is true, although the field would otherwise start false.
        /// </summary>
        public ControlInfos(Thickness margin, int width, int height, string fontColor = "White", string backColor = "Transparent", float backOpacity = 0.0f, bool bShowWhereText = true)
        {
            Margin = margin;
            Width = width;
            Height = height;
            FontColor = fontColor;
            BackColor = backColor;
            BackOpacity = backOpacity;
            showWhereText = bShowWhereText;
        }
    }
}
