/*
 * Keeps the program's resources in static collections: localised strings, navigation links, slider
 * slides, button images by key and three background bitmaps. AddString and AddButton pass values
 * through XMLService.ReplaceCustomValues before storing them, and a repeated key replaces the
 * earlier entry. Links and slides are simply appended. Getters fall back for unknown keys: the key
 * itself for strings, null for an image, and zero margin and size for buttons. Init loads the
 * bitmaps on the main window's dispatcher, so StateService must hold the image URLs by the time
 * that queued work runs.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media.Imaging;
using BrivoTra.Classes.XMLObjects;

using BrivoTra.Classes;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;


namespace BrivoTra.Services
{
    /// <summary>
    /// This service class contains InstallSystem resources (images, strings ect.)
    /// </summary>
    public static class ResourceService
    {
        private static Dictionary<string, string> Strings = new Dictionary<string, string>();
        private static List<XO_Link> Links = new List<XO_Link>();
        private static List<XO_SliderSlide> SliderSlides = new List<XO_SliderSlide>();
        private static Dictionary<string, ImageFile> ButtonImageURLs = new Dictionary<string, ImageFile>();

        internal static BitmapImage MW_BackgroundImage;
        internal static BitmapImage PB_BackgroundImage;
        internal static BitmapImage PB_FillImage;
       

        /// <summary>
        /// Returns the stored list itself, so changes made by a caller alter the slides held here.
        /// </summary>
        internal static List<XO_SliderSlide> GetSliderList()
        {
            return SliderSlides;
        }

        internal static XO_SliderSlide GetSlide(int index)
        {
            // An index outside the list throws ArgumentOutOfRangeException.
            return SliderSlides[index];
        }

        internal static void Init()
        {
            // BeginInvoke queues the work and returns at once. The URLs are read and the fields
            // filled only when the dispatcher runs it, so code reading the images must run after
            // that.
            StateService.MainWindow.Dispatcher.BeginInvoke(
                new MethodInvoker(
                   () =>
                   {
                       MW_BackgroundImage = (ResourceService.LoadImage(StateService.MainBackgroundImage.Url));
                       PB_BackgroundImage = (ResourceService.LoadImage(StateService.ProgressBarBackImage.Url));
                       PB_FillImage = (ResourceService.LoadImage(StateService.ProgressBarFillImage.Url));
                   }
                   )
            );
        }


        internal static string GetXMLLoadError()
        {
            // Unknown codes fall back to English. For example, "de" gives the German entry, while
            // a code with no entry gives the "en" text.
            if (!XMLLoadErrorByLanguage.ContainsKey(UtilService.GetCountryCode()))
            {
                return XMLLoadErrorByLanguage["en"];
            }
            else
            {
                return XMLLoadErrorByLanguage[UtilService.GetCountryCode()];
            }
        }


        //Strings
        internal static void AddString(string key, string value)
        {
            // Substitution happens when the string is stored, so GetString returns the final text
            // without further processing.
            if (Strings.ContainsKey(key))
            {
                Strings[key] = XMLService.ReplaceCustomValues(value);
            }
            else
            {
                Strings.Add(key, XMLService.ReplaceCustomValues(value));
            }
        }

        //Slides
        internal static void AddSlide(XO_SliderSlide slide)
        {
            // No duplicate check is made; adding the same slide twice gives it two indexes.
            SliderSlides.Add(slide);
        }

        //Button
        internal static void AddButton(string key, ImageFile imageFile)
        {
            // A new ImageFile with the substituted URL is stored, so later changes to the caller's
            // object do not reach the stored entry.
            if (ButtonImageURLs.ContainsKey(key))
            {
                ButtonImageURLs[key] = new ImageFile(XMLService.ReplaceCustomValues(imageFile.Url), imageFile.Margin, imageFile.Width, imageFile.Height);
            }
            else
            {
                ButtonImageURLs.Add(key, new ImageFile(XMLService.ReplaceCustomValues(imageFile.Url), imageFile.Margin, imageFile.Width, imageFile.Height));
            }
        }

        /// <summary>
        /// Each call builds a new BitmapImage from the URL; results are not cached.
        /// </summary>
        internal static BitmapImage GetButtonImage(string key)
        {
            if (ButtonImageURLs.ContainsKey(key))
                return ResourceService.LoadImage(ButtonImageURLs[key].Url);
            else
                return null;
        }

        /// <summary>
        /// These defaults match what ApperanceService treats as unset: a zero margin here, and a
        /// width or height of 0 in the two getters below.
        /// </summary>
        internal static Thickness GetButtonMargin(string key)
        {
            if (ButtonImageURLs.ContainsKey(key))
                return ButtonImageURLs[key].Margin;
            else
                return new Thickness(0, 0, 0, 0);
        }
        internal static int GetButtonWidth(string key)
        {
            if (ButtonImageURLs.ContainsKey(key))
                return ButtonImageURLs[key].Width;
            else
                return 0;
        }
        internal static int GetButtonHeight(string key)
        {
            if (ButtonImageURLs.ContainsKey(key))
                return ButtonImageURLs[key].Height;
            else
                return 0;
        }

        /// <summary>
        /// Returns a specific string cached by the InstallSystem. If the specific string could not be found, the string name will be returned.
        /// </summary>
        /// <param name="key">Name of the specific string</param>
        /// <returns>Returns the specific string</returns>
        public static string GetString(string key)
        {
            // A missing key returns the key itself. For example, GetString("Title") with no entry
            // gives "Title".
            return Strings.ContainsKey(key) ? Strings[key] : key;
        }

        //Links
        internal static void AddLink(XO_Link link)
        {
            Links.Add(link);
        }

        internal static List<XO_Link> GetLinkList()
        {
            return Links;
        }

        //Images
        internal static BitmapImage LoadImage(string url)
        {
            BitmapImage bitmapImage = new BitmapImage();
            bitmapImage.BeginInit();
            // new Uri throws UriFormatException for a relative or malformed string. EndInit then
            // starts loading from that address.
            bitmapImage.UriSource = new Uri(url);
            bitmapImage.EndInit();
            return bitmapImage;

        }

        /// <summary>
        /// Keys are compared with UtilService.GetCountryCode(). The "en" entry must stay, because
        /// GetXMLLoadError indexes it directly as the fallback.
        /// </summary>
        private static Dictionary<string, string> XMLLoadErrorByLanguage = new Dictionary<string, string>()
        {
            { "en", "Failed to load downloader settings. Please contact talmenia support." },
            { "de", "Es konnte keine Verbindung zum Server hergestellt werden. Bitte überprüfe deine Internetverbindung." },
            { "es", "Error al cargar las opciones de la descarga. Por favor contacta con el soporte de talmenia." },
            { "fr", "Erreur de chargement des paramètres. Veuillez contacter le support de talmenia." },
            { "pl", "Problem z zaladowaniem ustawien. Prosze sie skontaktowac z supportem talmenia." },
            { "ru", "Не удалось загрузить параметры загрузчика. Обратитесь в службу поддержки talmenia." },
            { "it", "Impossibile caricare le impostazioni del downloader. Si prega di contattare il supporto talmenia." }

        };
    }
}
