/*
 * Serves as the in-memory store for the downloader's configurable resources: text strings, links,
 * slider slides, container parts and boxes, and button images, plus three bitmaps for the window
 * background and progress bar. Callers fill the stores through the Add methods and read them back
 * through the Get methods. All state is static and shared by the whole process, and none of the
 * collections is locked. Strings and button URLs pass through XMLService.ReplaceCustomValues when
 * stored, so readers get the substituted text.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Imaging;
using BrivoTra.Classes.XMLObjects;
using System.Windows.Threading;
using System.Windows.Interop;

namespace BrivoTra.Services
{
    public static class ResourceService
    {
        private static Dictionary<string, string> Strings = new Dictionary<string, string>();
        private static List<XO_Link> Links = new List<XO_Link>();
        internal static List<XO_ContainerPart> ClientContainerParts = new List<XO_ContainerPart>();
        internal static List<XO_ContainerBox> ClientContainerBoxes = new List<XO_ContainerBox>();
        private static List<XO_SliderSlide> SliderSlides = new List<XO_SliderSlide>();
        private static Dictionary<string, ImageFile> ButtonImageURLs = new Dictionary<string, ImageFile>();

        /// <summary>
        /// These messages are built in, so they are still available when the configurable Strings
        /// store could not be filled.
        /// </summary>
        private static Dictionary<string, string> XMLLoadErrorByLanguage = new Dictionary<string,string>
        {
            {"en", "Failed to load downloader settings. Please contact talmenia support."},
            {"de", "Es konnte keine Verbindung zum Server hergestellt werden. Bitte überprüfe deine Internetverbindung."},
            {"es", "Error al cargar las opciones de la descarga. Por favor contacta con el soporte de talmenia."},
            {"fr", "Erreur de chargement des paramètres. Veuillez contacter le support de talmenia."},
            {"pl", "Problem z zaladowaniem ustawien. Prosze sie skontaktowac z supportem talmenia."},
            {"ru", "Не удалось загрузить параметры загрузчика. Обратитесь в службу поддержки talmenia."},
            {"it", "Impossibile caricare le impostazioni del downloader. Si prega di contattare il supporto talmenia."}
        };

        internal static BitmapImage MW_BackgroundImage;
        internal static BitmapImage PB_BackgroundImage;
        internal static BitmapImage PB_FillImage;

        // Should be called to initialize all ressources
        internal static void Init()
        {
            // The images are loaded on the main window's dispatcher thread, and BeginInvoke
            // returns at once, so the three bitmaps stay null until that queued work runs.
            // StateService.MainWindow and the three ImageFile settings must already be set when
            // Init is called.
            StateService.MainWindow.Dispatcher.BeginInvoke(new System.Windows.Forms.MethodInvoker(() =>
            {
                // Main Window and Progress Bar images
                MW_BackgroundImage = LoadImage(StateService.MainBackgroundImage.Url);
                PB_BackgroundImage = LoadImage(StateService.ProgressBarBackImage.Url);
                PB_FillImage = LoadImage(StateService.ProgressBarFillImage.Url);
            }));
        }

        #region ClientContainerParts

        /// <summary>
        /// Parts are kept in insertion order, and a duplicate is simply added again.
        /// </summary>
        internal static void AddContainerPart(string PartURL, String Offset, string prefix, string sPath = "", bool keepAfterExtract = false)
        {
            ClientContainerParts.Add(new XO_ContainerPart(PartURL, Offset, prefix, sPath, keepAfterExtract));
        }

        #endregion

        #region ClientContainerBoxes

        internal static void AddContainerBox(string sPrefix, int nCount)
        {
            ClientContainerBoxes.Add(new XO_ContainerBox(sPrefix, nCount));
        }

        #endregion

        #region Strings

        internal static void AddString(string key, string value)
        {
            // A repeated key replaces the earlier value, so the last definition wins.
            if (Strings.ContainsKey(key))
            {
                Strings[key] = XMLService.ReplaceCustomValues(value);            
            }
            else
            {
                Strings.Add(key, XMLService.ReplaceCustomValues(value));
            }
        }

        /// <summary>
        /// Fixed English text, not looked up in Strings.
        /// </summary>
        public static String GeneralDownloadError()
        {
            return "An error has occured. The error message was send to talmenia. Please try restarting the download.";
        }

        #endregion

        #region Slider

        internal static void AddSlide(XO_SliderSlide slide)
        {
            SliderSlides.Add(slide);       
        }

        internal static List<XO_SliderSlide> GetSliderList()
        {
            // Returns the live list rather than a copy, so any change a caller makes is seen by
            // every later reader.
            return SliderSlides;
        }

        internal static XO_SliderSlide GetSlide(int index)
        {
            // An index outside the list throws ArgumentOutOfRangeException.
            return SliderSlides[index];
        }

        #endregion

        #region Buttons

        internal static void AddButton(string key, ImageFile imageFile)
        {
            // The caller's ImageFile is not stored. A new one is built from the URL after
            // custom-value replacement, with the same margin and size. A repeated key replaces the
            // earlier entry.
            if (ButtonImageURLs.ContainsKey(key))
            {
                ButtonImageURLs[key] = new ImageFile(XMLService.ReplaceCustomValues(imageFile.Url), 
                                                     imageFile.Margin, imageFile.Width, imageFile.Height);
            }
            else
            {
                ButtonImageURLs.Add(key, new ImageFile(XMLService.ReplaceCustomValues(imageFile.Url), 
                                                       imageFile.Margin, imageFile.Width, imageFile.Height));
            }
        }

        internal static BitmapImage GetButtonImage(string key)
        {
            // A new BitmapImage is created on every call, and an unknown key gives null.
            return ButtonImageURLs.ContainsKey(key) ? LoadImage(ButtonImageURLs[key].Url) : null;
        }

        internal static Thickness GetButtonMargin(string key)
        {
            // An unknown key falls back to a zero margin, and the width and height getters below
            // fall back to 0.
            return ButtonImageURLs.ContainsKey(key) ? ButtonImageURLs[key].Margin : new Thickness(0.0, 0.0, 0.0, 0.0);
        }

        internal static int GetButtonWidth(string key)
        {
            return ButtonImageURLs.ContainsKey(key) ? ButtonImageURLs[key].Width : 0;
        }

        internal static int GetButtonHeight(string key)
        {
            return ButtonImageURLs.ContainsKey(key) ? ButtonImageURLs[key].Height : 0;
        }

        #endregion      

        #region Links

        internal static void AddLink(XO_Link link)
        {
            Links.Add(link);       
        }

        internal static List<XO_Link> GetLinkList()
        {
            return Links;
        }

        #endregion
        
        // GetString
        public static String GetString(string key)
        {
            // A missing key returns the key itself, so a lookup never fails and an unconfigured
            // string shows its key text.
            return Strings.ContainsKey(key) ? Strings[key] : key;
        }

        internal static String GetXMLLoadError()
        {
            // The country code selects the language, and any code without an entry, for example
            // pt, falls back to English.
            return XMLLoadErrorByLanguage.ContainsKey(UtilService.GetCountryCode()) ? XMLLoadErrorByLanguage[UtilService.GetCountryCode()] : XMLLoadErrorByLanguage["en"];
        }

        internal static BitmapImage LoadImage(string url)
        {
            BitmapImage bmpImage = new BitmapImage();

            bmpImage.BeginInit();
            // new Uri throws UriFormatException for a relative or malformed URL and
            // ArgumentNullException for null.
            bmpImage.UriSource = new Uri(url);                            
            bmpImage.EndInit();

            return bmpImage;
        }
    }
}
