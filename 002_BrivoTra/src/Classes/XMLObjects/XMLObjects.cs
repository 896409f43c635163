/*
 * Holds data read from XML. ClientContainer only stores sizes and a flag through properties.
 * XO_Link and XO_SliderSlide each fill their fields in the constructor from child elements of the
 * XmlNode passed in. Link icon paths and URLs go through XMLService.ReplaceCustomValues, while
 * slide values are kept exactly as written.
 */
using System;
using System.Windows.Media.Imaging;
using System.Xml;
using BrivoTra.Services;

namespace BrivoTra.Classes.XMLObjects
{
    class ClientContainer
    {
        private long _lContainerDownloadSize;
        private long _lClientInstallSize;
        private Boolean _lInstallAfterExtract;

        public long ContainerDownloadSize
        {
            get
            {
                return this._lContainerDownloadSize;
            }
            set
            {
                this._lContainerDownloadSize = value;
            }
        }

        public long ClientInstallSize
        {
            get
            {
                return this._lClientInstallSize;
            }
            set
            {
                this._lClientInstallSize = value;
            }
        }

        public Boolean InstallAfterExtract
        {
            get
            {
                return this._lInstallAfterExtract;
            }
            set
            {
                this._lInstallAfterExtract = value;
            }
        }

        public ClientContainer()
        {
        }
    }

    public class XO_Link
    {
        internal string Text;
        internal string IconPath;
        internal string Color;
        internal string URL;

        public XO_Link(XmlNode link)
        {
            // Each named child element is required. If one is missing, the [0] lookup yields null
            // and reading InnerText throws. When a child appears more than once, only the first is
            // used.
            Text = link.SelectNodes("Text")[0].InnerText;
            IconPath = XMLService.ReplaceCustomValues(link.SelectNodes("Icon")[0].InnerText);
            Color = link.SelectNodes("Color")[0].InnerText;
            URL = XMLService.ReplaceCustomValues(link.SelectNodes("URL")[0].InnerText);
        }
    }

    public class XO_SliderSlide
    {
        internal string URL;
        internal string Title;
        internal string Link;
        internal int Lifetime;
        /// <summary>
        /// The constructor does not set Image, so it stays null until assigned elsewhere.
        /// </summary>
        internal BitmapImage Image;

        public XO_SliderSlide(XmlNode slide)
        {
            URL = slide.SelectNodes("URL")[0].InnerText;
            Title = slide.SelectNodes("Title")[0].InnerText;
            Link = slide.SelectNodes("Link")[0].InnerText;
            // int.Parse uses the current culture and throws FormatException when the Lifetime text
            // is not an integer.
            Lifetime = int.Parse(slide.SelectNodes("Lifetime")[0].InnerText);
        }
    }

}
