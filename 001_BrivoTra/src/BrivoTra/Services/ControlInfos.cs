/*
 * Holds the placement and appearance settings for one on-screen control: a margin, an integer
 * width and height, font and background colours given as colour names, a background opacity and a
 * flag named showWhereText. StateService keeps one instance per configurable control, such as the
 * path selector and the buttons. The properties store values exactly as given, with no checks, so
 * negative sizes or null colour strings are kept as they are.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace BrivoTra.Services
{
    public class ControlInfos
    {
        /// <summary>
        /// The constructor assigns every field, so these initializers never reach a caller. The
        /// opacity of 1 and the flag value false here differ from the constructor's own defaults of
        /// 0 and true.
        /// </summary>
        private Thickness _margin = new Thickness(0.0,0.0,0.0,0.0);
        private Int32 _width = 0;
        private Int32 _height = 0;
        private String _fontColor = "White";
        private String _backColor = "Transparent";
        private Single _backOpacity = 1;
        private Boolean _bShowWheretext = false;


        /// <summary>
        /// Only margin, width and height are required. A caller that omits the rest gets white text
        /// on a transparent background, with opacity 0 and showWhereText set to true.
        /// </summary>
        public ControlInfos(Thickness margin, Int32 width, Int32 height, String fontColor = "White", String backColor = "Transparent", Single backOpacity = 0, Boolean bShowWhereText = true)
        {
            Margin = margin;
            Width = width;
            Height = height;
            FontColor = fontColor;
            BackColor = backColor;
            BackOpacity = backOpacity;
            showWhereText = bShowWhereText;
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

        public String FontColor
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

        public String BackColor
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

        public Single BackOpacity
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

        public Boolean showWhereText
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
    }
}
