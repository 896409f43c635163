/*
 * Reads one XML configuration string whose root element is BrivoTra and copies its settings into
 * static StateService properties. It also registers download parts, prerequisites, slides,
 * strings, button images and links through ResourceService. Init is the only entry point that
 * reads XML; ReplaceCustomValues, IsNumeric and AreClose are helpers around it.
 * ReplaceCustomValues fills placeholders from the tracking custom values, so inside Init the
 * Tracking section and GameName must be read before any text that is expanded. Layout blocks are
 * resolved in a fixed order because some default positions are computed from controls resolved
 * earlier. Any exception during parsing is reported to TrackingService and turned into a false
 * result.
 */
namespace BrivoTra.Services
{
    using BrivoTra.Classes.XMLObjects;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;
    using System.Linq;
    using System.Management;
    using System.Security.Cryptography;
    using System.Windows;
    using System.Windows.Controls;
    using System.Xml;

    /// <summary>
    /// Keeps only one piece of state of its own, IgnoreTracking; everything Init parses is written
    /// into StateService and ResourceService, which outlive the call.
    /// </summary>
    public static class XMLService
    {
        /// <summary>
        /// Returns true only when every step ran without throwing. Nothing is rolled back, so
        /// values assigned before a failing step stay in StateService and ResourceService when
        /// false is returned.
        /// </summary>
        public static bool Init(string xml)
        {
            // Malformed XML, a missing required element or attribute, and text that int.Parse,
            // long.Parse, float.Parse or bool.Parse rejects all surface as exceptions inside this
            // block, so one bad value makes the whole call return false.
            try
            {
                // A new XmlDocument object is created to allow the base XML to be
                // read and parsed into new child nodes, containing the config informaiton.
                XmlDocument xmlDoc = new XmlDocument();
                // A new ThicknessConverter is created to allow the margin="x,x,x,x" property to be
                // parsed and used when defining sizes and positions of UI elements.
                ThicknessConverter converter = new ThicknessConverter();

                // The root XML element nodes are parsed into it's parts, such as Tracking, WebsiteOnComplete etc
                xmlDoc.LoadXml(xml);

                // After a document with a Tracking element has been read, later Init calls skip
                // this block, so the first tracking setup stays and its custom values are not
                // added a second time.
                if (!IgnoreTracking)
                {
                    // Configure the Tracking parts of the downloader, using either the struct value presets or parsing them from the XML file itself.
                    XmlNode xTracking = xmlDoc.SelectSingleNode("BrivoTra/Tracking");
                    if (xTracking != null)
                    {
                        // The flag is raised before any attribute is read, so even a Tracking
                        // element that fails to parse below blocks tracking from being read on a
                        // later call.
                        IgnoreTracking = true;
                        StateService.TrackingEnabled = true;
                        // Both url and method are required here: a missing attribute makes the
                        // indexer return null and reading Value throws.
                        StateService.TrackingURL = xTracking.Attributes["url"].Value;
                        // Only the exact text "GET" selects GET; "get", "Get" or any other value
                        // falls through to POST.
                        StateService.TrackingHTTPMethod = xTracking.Attributes["method"].Value == "GET" ? TrackingHTTPMethod.GET : TrackingHTTPMethod.POST;
                        // Both progress elements must exist and hold whole numbers, parsed with
                        // the current culture; "50" works, "50%" throws.
                        StateService.TrackingDownloadProgress = int.Parse(xTracking.SelectSingleNode("TrackDownloadProgress").InnerText);
                        StateService.TrackingInstallProgress = int.Parse(xTracking.SelectSingleNode("TrackInstallProgress").InnerText);
                        XmlNodeList xCustomValues = xTracking.SelectNodes("TrackCustomValue");
                        if (xCustomValues != null)
                        {
                            // Each TrackCustomValue supplies a name attribute and inner text as
                            // value; these pairs are what "{custom:name}" resolves to in
                            // ReplaceCustomValues, which is why they are loaded before any
                            // expanded field below.
                            foreach (XmlNode xKeyValue in xCustomValues)
                            {
                                StateService.TrackingCustomValues.Add(xKeyValue.Attributes["name"].Value, xKeyValue.InnerText);
                            }
                        }
                    }
                }

                // Configure the other parts of the downloader for use afterwards.
                XmlNode xCreateDebugFile = xmlDoc.SelectSingleNode("BrivoTra/CreateDebugFile");
                // The element is optional; when it is absent, CreateDebugFile keeps the value
                // StateService already held.
                if (xCreateDebugFile != null)
                {
                    string setDebugFile = xmlDoc.SelectNodes("BrivoTra/CreateDebugFile")[0].InnerText;
                    // Only the exact lowercase text "yes" turns the flag on; "Yes" or "true" leave
                    // it unchanged, and nothing here ever sets it back to false.
                    if (setDebugFile.Equals("yes") == true)
                    {
                        StateService.CreateDebugFile = true;
                    }
                }

                // Then move on to parse all the required XmlNode parts, as they are, as the config must contain all the information listed below, or the crash.
                StateService.GameName = xmlDoc.SelectNodes("BrivoTra/GameName")[0].InnerText;

                // GameVersion is optional; without the element, StateService keeps its previous
                // GameVersion.
                XmlNode xGameversion = xmlDoc.SelectSingleNode("BrivoTra/GameVersion");
                if (xGameversion != null)
                {
                    StateService.GameVersion = xmlDoc.SelectNodes("BrivoTra/GameVersion")[0].InnerText;
                }

                // Any "{gamename}" in this text resolves to the GameName assigned just above, so
                // GameName has to stay ahead of this line.
                StateService.WebsiteOnComplete = XMLService.ReplaceCustomValues(xmlDoc.SelectNodes("BrivoTra/WebsiteOnComplete")[0].InnerText);
                // DefaultDir is required and taken literally, with no placeholder expansion.
                StateService.DefaultInstallPath = xmlDoc.SelectNodes("BrivoTra/DefaultDir")[0].InnerText;

                // DefaultParentDir is optional; when it is missing, the parent path is explicitly
                // set to null rather than left at its prior value.
                StateService.DefaultInstallParentPath = xmlDoc.SelectNodes("BrivoTra/DefaultParentDir").Count > 0 ? xmlDoc.SelectNodes("BrivoTra/DefaultParentDir")[0].InnerText : null;
                
                // Follows the same rule as CreateDebugFile: optional, switched on only by the
                // exact text "yes", never switched off here.
                XmlNode xShowGameRequiresAdmin = xmlDoc.SelectSingleNode("BrivoTra/ShowGameRequiresAdmin");
                if (xShowGameRequiresAdmin != null)
                {
                    string setRequiresAdmin = xmlDoc.SelectNodes("BrivoTra/ShowGameRequiresAdmin")[0].InnerText;                   
                    if (setRequiresAdmin.Equals("yes") == true)
                    {
                        StateService.ShowGameRequiresAdmin = true;
                    }
                }

                // Both shortcut names go through placeholder expansion, while RunOnComplete and
                // CreateShortcutTarget are stored exactly as written.
                StateService.ResumeShortcutName = XMLService.ReplaceCustomValues(xmlDoc.SelectNodes("BrivoTra/ResumeShortcutName")[0].InnerText);
                StateService.RunOnComplete = xmlDoc.SelectNodes("BrivoTra/RunOnComplete")[0].InnerText;
                StateService.CreateShortcutName = XMLService.ReplaceCustomValues(xmlDoc.SelectNodes("BrivoTra/CreateShortcutName")[0].InnerText);
                StateService.CreateShortcutTarget = xmlDoc.SelectNodes("BrivoTra/CreateShortcutTarget")[0].InnerText;
                // MaxDownloadThreads is required and must be a whole number; text such as "4.0"
                // throws and Init returns false.
                StateService.MaxDownloadThreads = int.Parse(xmlDoc.SelectNodes("BrivoTra/MaxDownloadThreads")[0].InnerText);
              
                // Collects every Part under ClientContainer; each one becomes a set of numbered
                // download parts plus one container box in the loop below.
                XmlNodeList xClientPartFiles = xmlDoc.SelectNodes("BrivoTra/ClientContainer/Part");

                // ClientContainer itself is required: if it is absent, SelectSingleNode yields
                // null and reading Attributes throws. Its two size attributes are optional and
                // parsed as long, so values beyond the int range are accepted.
                if (xmlDoc.SelectSingleNode("BrivoTra/ClientContainer").Attributes["clientContainerSize"] != null)
                {
                    StateService.ClientContainer.ContainerDownloadSize = long.Parse(xmlDoc.SelectSingleNode("BrivoTra/ClientContainer").Attributes["clientContainerSize"].Value);
                }
                if (xmlDoc.SelectSingleNode("BrivoTra/ClientContainer").Attributes["clientInstallSize"] != null)
                {
                    StateService.ClientContainer.ClientInstallSize = long.Parse(xmlDoc.SelectSingleNode("BrivoTra/ClientContainer").Attributes["clientInstallSize"].Value);
                }
                
                // installAfterExtract is read with Convert.ToBoolean, which accepts "true" or
                // "False" in any letter case but throws on "yes" or "1". When absent, the previous
                // InstallAfterExtract value is kept and still decides whether the App* section at
                // the end is read.
                if (xmlDoc.SelectSingleNode("BrivoTra/ClientContainer").Attributes["installAfterExtract"] != null)
                {
                    StateService.ClientContainer.InstallAfterExtract = Convert.ToBoolean(xmlDoc.SelectSingleNode("BrivoTra/ClientContainer").Attributes["installAfterExtract"].Value);
                }
                // Each Part must carry numFiles and containername; the explicit checks give a
                // clear message instead of a bare null failure.
                foreach (System.Xml.XmlNode item in xClientPartFiles)
                {
                    if (item.Attributes == null)
                        throw new Exception("Unable to parse ClientContainer - All Attributes are missing!!!");

                    if (item.Attributes["numFiles"] == null)
                        throw new Exception("Unable to parse ClientContainer - Attribute: numFiles is missing/empty!");

                    if (item.Attributes["containername"] == null)
                        throw new Exception("Unable to parse ClientContainer - Attribute: containername is missing/empty!");

                    // The inner text is used as a URL prefix and joined directly with the
                    // container name, so it needs its own trailing separator.
                    string baseURL = item.InnerText;
                    string name = item.Attributes["containername"].Value;
                    // A numFiles of zero or below registers no parts, but the container box is
                    // still added with that count.
                    int numFiles = int.Parse(item.Attributes["numFiles"].Value);
                    // noextract and nocleanup work by presence alone: noextract="false" still
                    // counts as present and marks the part as not extracted.
                    bool extracted = item.Attributes["noextract"] == null;
                    string path = item.Attributes["path"] == null ? "" : item.Attributes["path"].Value;
                    bool nocleanup = item.Attributes["nocleanup"] != null;

                    // Extracted containers get one numbered file per index, zero-padded to two
                    // digits. For example, base B, name "client" and numFiles 12 give B +
                    // "client_00.ga" up to B + "client_09.ga", then "client_10.ga" and
                    // "client_11.ga"; an index of 100 or more has three digits.
                    for (int i = 0; i < numFiles; i++)
                    {
                        // Non-extracted containers register numFiles entries that all point at the
                        // same URL, baseURL plus name, with the configured path. Only the index
                        // string differs, and nocleanup is always passed as false for them.
                        if (extracted) ResourceService.AddContainerPart(baseURL + name + "_" + (i <= 9 ? "0" + i.ToString() : i.ToString()) + ".ga", i.ToString(), name, "", nocleanup);
                        else ResourceService.AddContainerPart(baseURL + name, i.ToString(), name, path, false);
                    }

                    // The box is added after all of its parts, with the same numFiles count used
                    // in the loop.
                    ResourceService.AddContainerBox(name, numFiles);
                }



                // Every Prerequisites/Part yields one PreReqs from its inner text and its optional
                // param attribute. A missing param becomes an empty string, which still passes
                // through ReplaceCustomValues unchanged.
                XmlNodeList xPreReqFiles = xmlDoc.SelectNodes("BrivoTra/Prerequisites/Part");
                foreach (XmlNode item in xPreReqFiles)
                {
                    //Check to see if there is a param which we would like to grab, default is empty
                    string params_string = "";
                    if (item.Attributes != null && item.Attributes["param"] != null) { params_string = item.Attributes["param"].Value; }
                    StateService.Prerequisites.Add(new PreReqs(item.InnerText, XMLService.ReplaceCustomValues(params_string)));
                }

                // These coordinates seed the fallback layout below. PathSelectorInfo defaults to
                // 400,140 with width 340, ImageSliderInfo to 370,120, and the SystemInformation
                // and GameSetup positions are derived from them.
                const int defaultX = 400; // Default 400
                const int defaultY = 140; // Default 140
                const int defaultWidth = 340; // Default 340
                // Fallback colors and opacity are used wherever a layout element or one of its
                // attributes is missing; setFontColor may still change to Black for the Dark
                // design.
                string setBackColor = "Transparent";
                float setBackOpacity = 1;
                string setFontColor = "White";

                // DefaultDesign is optional, but the Equals call below needs
                // StateService.DefaultDesign to be non-null whether or not the element was
                // present.
                XmlNode xDefaultDesign = xmlDoc.SelectSingleNode("BrivoTra/DefaultDesign");
                if (xDefaultDesign != null)
                {
                    StateService.DefaultDesign = xmlDoc.SelectNodes("BrivoTra/DefaultDesign")[0].InnerText;
                }

                // Only the exact text "Dark" switches the fallback font color. It affects only
                // values that use setFontColor, not the literal "White" passed to the LinkMenu and
                // button constructors.
                if (StateService.DefaultDesign.Equals("Dark") == true)
                {
                    setFontColor = "Black";
                }

                // LinksStartXOffset is required and must be a whole number.
                StateService.LinksStartXOffset = int.Parse(xmlDoc.SelectNodes("BrivoTra/LinksStartXOffset")[0].InnerText);
                XmlNode xBackgroundImage = xmlDoc.SelectSingleNode("BrivoTra/BackgroundImage");
                // For each image element, margin falls back to "0,0,0,0". Width and height fall
                // back to 0 unless IsNumeric accepts them, so width="1.5" becomes 0 instead of
                // throwing in int.Parse.
                if (xBackgroundImage != null)
                {
                    StateService.MainBackgroundImage = new ImageFile(xBackgroundImage.InnerText,
                        UtilService.ConvertToThickness((xBackgroundImage.Attributes != null && xBackgroundImage.Attributes["margin"] != null) ? xBackgroundImage.Attributes["margin"].Value : "0,0,0,0"),
                        int.Parse((xBackgroundImage.Attributes != null && xBackgroundImage.Attributes["width"] != null && IsNumeric(xBackgroundImage.Attributes["width"].Value) == true) ? xBackgroundImage.Attributes["width"].Value : "0"),
                        int.Parse((xBackgroundImage.Attributes != null && xBackgroundImage.Attributes["height"] != null && IsNumeric(xBackgroundImage.Attributes["height"].Value) == true) ? xBackgroundImage.Attributes["height"].Value : "0"));
                }

                XmlNode xProgressBarBackground = xmlDoc.SelectSingleNode("BrivoTra/ProgressBarBackground");
                // Parsed like the background image: optional element, zero margin, and zero size
                // when width or height is absent or not a whole number.
                if (xProgressBarBackground != null)
                {
                    StateService.ProgressBarBackImage = new ImageFile(xProgressBarBackground.InnerText,
                        UtilService.ConvertToThickness((xProgressBarBackground.Attributes != null && xProgressBarBackground.Attributes["margin"] != null) ? xProgressBarBackground.Attributes["margin"].Value : "0,0,0,0"),
                        int.Parse((xProgressBarBackground.Attributes != null && xProgressBarBackground.Attributes["width"] != null && IsNumeric(xProgressBarBackground.Attributes["width"].Value) == true) ? xProgressBarBackground.Attributes["width"].Value : "0"),
                        int.Parse((xProgressBarBackground.Attributes != null && xProgressBarBackground.Attributes["height"] != null && IsNumeric(xProgressBarBackground.Attributes["height"].Value) == true) ? xProgressBarBackground.Attributes["height"].Value : "0"));
                }

                XmlNode xLinkMenu = xmlDoc.SelectSingleNode("BrivoTra/LinkMenu");

                // When the element is present, only its position and size are read; font color,
                // background and opacity are fixed at White, Transparent and 0 whatever attributes
                // it has.
                if (xLinkMenu != null) 
                {
                    StateService.LinkMenu = new ControlInfos(UtilService.ConvertToThickness((xLinkMenu.Attributes != null && xLinkMenu.Attributes["margin"] != null) ? xLinkMenu.Attributes["margin"].Value : "0,0,0,0"),
                        int.Parse((xLinkMenu.Attributes != null && xLinkMenu.Attributes["width"] != null && IsNumeric(xLinkMenu.Attributes["width"].Value) == true) ? xLinkMenu.Attributes["width"].Value : "0"),
                        int.Parse((xLinkMenu.Attributes != null && xLinkMenu.Attributes["height"] != null && IsNumeric(xLinkMenu.Attributes["height"].Value) == true) ? xLinkMenu.Attributes["height"].Value : "0"),                        
                        "White", // Default Font Color
                        "Transparent", // Default Background
                        0, // Default Opacity
                        true);
                }
                else
                {
                    // Without a LinkMenu element, the menu still gets an object with zero margin
                    // and zero size, so later readers of StateService.LinkMenu do not see null.
                    StateService.LinkMenu = new ControlInfos(new Thickness(0, 0, 0, 0), 0, 0, "White", "Transparent", 0, true);
                }

                XmlNode xProgressBarFill = xmlDoc.SelectSingleNode("BrivoTra/ProgressBarFill");
                if (xProgressBarFill != null)
                {
                    // The fill image follows the same optional-element and zero-fallback rules as
                    // the progress bar background.
                    StateService.ProgressBarFillImage = new ImageFile(xProgressBarFill.InnerText,
                        UtilService.ConvertToThickness((xProgressBarFill.Attributes != null && xProgressBarFill.Attributes["margin"] != null) ? xProgressBarFill.Attributes["margin"].Value : "0,0,0,0"),
                        int.Parse((xProgressBarFill.Attributes != null && xProgressBarFill.Attributes["width"] != null && IsNumeric(xProgressBarFill.Attributes["width"].Value) == true) ? xProgressBarFill.Attributes["width"].Value : "0"),
                        int.Parse((xProgressBarFill.Attributes != null && xProgressBarFill.Attributes["height"] != null && IsNumeric(xProgressBarFill.Attributes["height"].Value) == true) ? xProgressBarFill.Attributes["height"].Value : "0"));
                }

                // Parsed with en-US rules, so "." is the decimal separator on every machine; "3.5"
                // gives 3.5 regardless of the local culture. The opacity values below use the
                // current culture instead.
                StateService.ProgressBarWidthPerPercent = double.Parse(xmlDoc.SelectNodes("BrivoTra/ProgressBarWidthPerPercent")[0].InnerText, CultureInfo.CreateSpecificCulture("en-US"));

                XmlNode xPausePromptImage = xmlDoc.SelectSingleNode("BrivoTra/PausePromptBackgroundImage");
                if (xPausePromptImage != null)
                {
                    // The pause prompt background is optional, with the same zero fallbacks as the
                    // other images.
                    StateService.PausePromptBackgroundImage = new ImageFile(xPausePromptImage.InnerText,
                        UtilService.ConvertToThickness((xPausePromptImage.Attributes != null && xPausePromptImage.Attributes["margin"] != null) ? xPausePromptImage.Attributes["margin"].Value : "0,0,0,0"),
                        int.Parse((xPausePromptImage.Attributes != null && xPausePromptImage.Attributes["width"] != null && IsNumeric(xPausePromptImage.Attributes["width"].Value) == true) ? xPausePromptImage.Attributes["width"].Value : "0"),
                        int.Parse((xPausePromptImage.Attributes != null && xPausePromptImage.Attributes["height"] != null && IsNumeric(xPausePromptImage.Attributes["height"].Value) == true) ? xPausePromptImage.Attributes["height"].Value : "0"));
                }

                XmlNode xPathSelectorInfoNode = xmlDoc.SelectSingleNode("BrivoTra/PathSelectorInfo");
                if (xPathSelectorInfoNode != null)
                {
                    // Attribute fallbacks for PathSelectorInfo: margin "400,140,0,0", width 340,
                    // height 100, the design-based font color, Transparent background and opacity
                    // 1. showWhereText defaults to true and must otherwise be text that bool.Parse
                    // accepts.
                    StateService.PathSelectorInfo = new ControlInfos(UtilService.ConvertToThickness((xPathSelectorInfoNode.Attributes != null && xPathSelectorInfoNode.Attributes["margin"] != null) ? xPathSelectorInfoNode.Attributes["margin"].Value : defaultX + "," + defaultY + ",0,0"),
                            int.Parse((xPathSelectorInfoNode.Attributes != null && xPathSelectorInfoNode.Attributes["width"] != null && IsNumeric(xPathSelectorInfoNode.Attributes["width"].Value) == true) ? xPathSelectorInfoNode.Attributes["width"].Value : defaultWidth.ToString()),
                            int.Parse((xPathSelectorInfoNode.Attributes != null && xPathSelectorInfoNode.Attributes["height"] != null && IsNumeric(xPathSelectorInfoNode.Attributes["height"].Value) == true) ? xPathSelectorInfoNode.Attributes["height"].Value : "100"),
                            (xPathSelectorInfoNode.Attributes != null && xPathSelectorInfoNode.Attributes["fontcolor"] != null) ? xPathSelectorInfoNode.Attributes["fontcolor"].Value : setFontColor,
                            (xPathSelectorInfoNode.Attributes != null && xPathSelectorInfoNode.Attributes["background"] != null) ? xPathSelectorInfoNode.Attributes["background"].Value : setBackColor,
                            float.Parse((xPathSelectorInfoNode.Attributes != null && xPathSelectorInfoNode.Attributes["opacity"] != null) ? xPathSelectorInfoNode.Attributes["opacity"].Value : setBackOpacity.ToString()),
                            bool.Parse((xPathSelectorInfoNode.Attributes["showWhereText"] != null) ? xPathSelectorInfoNode.Attributes["showWhereText"].Value : "true"));
                }
                else
                {
                    // The constructor receives White, Transparent and 0, and these are then
                    // overwritten with the fallback values. The result ends at opacity 1, and
                    // under the Dark design the font color is Black.
                    StateService.PathSelectorInfo = new ControlInfos(new Thickness(defaultX, defaultY, 0, 0), defaultWidth, 100, "White", "Transparent", 0, true);
                    StateService.PathSelectorInfo.BackColor = setBackColor;
                    StateService.PathSelectorInfo.BackOpacity = setBackOpacity;
                    StateService.PathSelectorInfo.FontColor = setFontColor;
                }
                XmlNode xSystemInformationValues = xmlDoc.SelectSingleNode("BrivoTra/SystemInformation");
                if (xSystemInformationValues != null)
                {
                    // This vertical position depends on PathSelectorInfo, which must already be
                    // resolved above. With the defaults, 140 + 100 - 20 = 220, giving a margin of
                    // "400,220,0,0"; a fractional Top is truncated by the int cast.
                    int systemInformationYPos = (int)StateService.PathSelectorInfo.Margin.Top + StateService.PathSelectorInfo.Height - 20;
                    // When the element is present, the fallbacks are width 220, height 75 and
                    // showWhereText false. In the else branch, the constructor passes true for
                    // that last argument instead.
                    StateService.SystemInformation = new ControlInfos(UtilService.ConvertToThickness((xSystemInformationValues.Attributes != null && xSystemInformationValues.Attributes["margin"] != null) ? xSystemInformationValues.Attributes["margin"].Value : defaultX + "," + systemInformationYPos + ",0,0"),
                            int.Parse((xSystemInformationValues.Attributes != null && xSystemInformationValues.Attributes["width"] != null && IsNumeric(xSystemInformationValues.Attributes["width"].Value) == true) ? xSystemInformationValues.Attributes["width"].Value : "220"),
                            int.Parse((xSystemInformationValues.Attributes != null && xSystemInformationValues.Attributes["height"] != null && IsNumeric(xSystemInformationValues.Attributes["height"].Value) == true) ? xSystemInformationValues.Attributes["height"].Value : "75"),
                            (xSystemInformationValues.Attributes != null && xSystemInformationValues.Attributes["fontcolor"] != null) ? xSystemInformationValues.Attributes["fontcolor"].Value : setFontColor,
                            (xSystemInformationValues.Attributes != null && xSystemInformationValues.Attributes["background"] != null) ? xSystemInformationValues.Attributes["background"].Value : setBackColor,
                            float.Parse((xSystemInformationValues.Attributes != null && xSystemInformationValues.Attributes["opacity"] != null) ? xSystemInformationValues.Attributes["opacity"].Value : setBackOpacity.ToString()),
                            bool.Parse((xSystemInformationValues.Attributes["showWhereText"] != null) ? xSystemInformationValues.Attributes["showWhereText"].Value : "false"));
                }
                else
                {
                    // Same position formula as above, so both branches place SystemInformation 20
                    // units above the bottom edge of the path selector.
                    int systemInformationYPos = (int)StateService.PathSelectorInfo.Margin.Top + StateService.PathSelectorInfo.Height - 20;
                    StateService.SystemInformation = new ControlInfos(new Thickness(defaultX, systemInformationYPos, 0, 0), 220, 75, "White", "Transparent", 0, true);
                    StateService.SystemInformation.BackColor = setBackColor;
                    StateService.SystemInformation.BackOpacity = setBackOpacity;
                    StateService.SystemInformation.FontColor = setFontColor;
                }

                XmlNode xImageSliderInfoNode = xmlDoc.SelectSingleNode("BrivoTra/ImageSliderInfo");
                if (xImageSliderInfoNode != null)
                {
                    // Position and size come from ImageSliderInfo itself, with fallbacks
                    // "370,120,0,0", 381 and 213. Font color, background and opacity are read from
                    // the PathSelectorInfo element; the ?. operators let this work when that
                    // element is absent.
                    StateService.ImageSliderInfo = new ControlInfos(UtilService.ConvertToThickness((xImageSliderInfoNode.Attributes != null && xImageSliderInfoNode.Attributes["margin"] != null) ? xImageSliderInfoNode.Attributes["margin"].Value : (defaultX - 30) + "," + (defaultY - 20) + ",0,0"),
                            int.Parse((xImageSliderInfoNode.Attributes != null && xImageSliderInfoNode.Attributes["width"] != null && IsNumeric(xImageSliderInfoNode.Attributes["width"].Value) == true) ? xImageSliderInfoNode.Attributes["width"].Value : "381"),
                            int.Parse((xImageSliderInfoNode.Attributes != null && xImageSliderInfoNode.Attributes["height"] != null && IsNumeric(xImageSliderInfoNode.Attributes["height"].Value) == true) ? xImageSliderInfoNode.Attributes["height"].Value : "213"),
                            (xPathSelectorInfoNode?.Attributes != null && xPathSelectorInfoNode.Attributes["fontcolor"] != null) ? xPathSelectorInfoNode.Attributes["fontcolor"].Value : setFontColor,
                            (xPathSelectorInfoNode?.Attributes != null && xPathSelectorInfoNode.Attributes["background"] != null) ? xPathSelectorInfoNode.Attributes["background"].Value : setBackColor,
                            float.Parse((xPathSelectorInfoNode?.Attributes != null && xPathSelectorInfoNode.Attributes["opacity"] != null) ? xPathSelectorInfoNode.Attributes["opacity"].Value : setBackOpacity.ToString()),
                            true);
                }
                else
                {
                    // Default slider placement sits 30 left of and 20 above the path selector's
                    // default origin. Colors and opacity are then overwritten with the fallbacks,
                    // as for the other controls.
                    StateService.ImageSliderInfo = new ControlInfos(new Thickness(defaultX - 30, defaultY - 20, 0, 0), 381, 213, "White", "Transparent", 0, true);
                    StateService.ImageSliderInfo.BackColor = setBackColor;
                    StateService.ImageSliderInfo.BackOpacity = setBackOpacity;
                    StateService.ImageSliderInfo.FontColor = setFontColor;
                }

                XmlNode xGameSetupControl = xmlDoc.SelectSingleNode("BrivoTra/GameSetup");
                if (xGameSetupControl != null)
                {
                    // GameSetup is stacked below both earlier controls. With the defaults, 140 +
                    // 100 + 75 + 10 = 325, which gives "400,325,0,0"; it therefore has to be
                    // computed after PathSelectorInfo and SystemInformation.
                    int SetupGridYPos = (int)StateService.PathSelectorInfo.Margin.Top + StateService.PathSelectorInfo.Height + StateService.SystemInformation.Height + 10;
                    StateService.GameSetupGridInfo = new ControlInfos(UtilService.ConvertToThickness((xGameSetupControl.Attributes != null && xGameSetupControl.Attributes["margin"] != null) ? xGameSetupControl.Attributes["margin"].Value : defaultX + "," + SetupGridYPos + ",0,0"),
                            int.Parse((xGameSetupControl.Attributes != null && xGameSetupControl.Attributes["width"] != null && IsNumeric(xGameSetupControl.Attributes["width"].Value) == true) ? xGameSetupControl.Attributes["width"].Value : defaultWidth.ToString()),
                            int.Parse((xGameSetupControl.Attributes != null && xGameSetupControl.Attributes["height"] != null && IsNumeric(xGameSetupControl.Attributes["height"].Value) == true) ? xGameSetupControl.Attributes["height"].Value : "100"),
                            (xGameSetupControl.Attributes != null && xGameSetupControl.Attributes["fontcolor"] != null) ? xGameSetupControl.Attributes["fontcolor"].Value : setFontColor,
                            (xGameSetupControl.Attributes != null && xGameSetupControl.Attributes["background"] != null) ? xGameSetupControl.Attributes["background"].Value : setBackColor,
                            float.Parse((xGameSetupControl.Attributes != null && xGameSetupControl.Attributes["opacity"] != null) ? xGameSetupControl.Attributes["opacity"].Value : setBackOpacity.ToString()),
                            true);
                }
                else
                {
                    int SetupGridYPos = (int)StateService.PathSelectorInfo.Margin.Top + StateService.PathSelectorInfo.Height + StateService.SystemInformation.Height + 10;
                    // The literal width 340 matches defaultWidth and the height matches the 100
                    // fallback used in the branch above.
                    StateService.GameSetupGridInfo = new ControlInfos(new Thickness(defaultX, SetupGridYPos, 0, 0), 340, 100, "White", "Transparent", 0, true);
                    StateService.GameSetupGridInfo.BackColor = setBackColor;
                    StateService.GameSetupGridInfo.BackOpacity = setBackOpacity;
                    StateService.GameSetupGridInfo.FontColor = setFontColor;
                }

                // The element is matched by this exact name, so a configuration must spell it
                // BrangindAndVersion for its values to be read.
                XmlNode xBrandingAndVersion = xmlDoc.SelectSingleNode("BrivoTra/BrangindAndVersion");
                if (xBrandingAndVersion != null)
                {
                    // Falls back to zero margin and zero size, with the design-based font color,
                    // Transparent background and opacity 1.
                    StateService.BrangindAndVersionInfo = new ControlInfos(UtilService.ConvertToThickness((xBrandingAndVersion.Attributes != null && xBrandingAndVersion.Attributes["margin"] != null) ? xBrandingAndVersion.Attributes["margin"].Value : "0,0,0,0"),
                        int.Parse((xBrandingAndVersion.Attributes != null && xBrandingAndVersion.Attributes["width"] != null && IsNumeric(xBrandingAndVersion.Attributes["width"].Value) == true) ? xBrandingAndVersion.Attributes["width"].Value : "0"),
                        int.Parse((xBrandingAndVersion.Attributes != null && xBrandingAndVersion.Attributes["height"] != null && IsNumeric(xBrandingAndVersion.Attributes["height"].Value) == true) ? xBrandingAndVersion.Attributes["height"].Value : "0"),
                        (xBrandingAndVersion.Attributes != null && xBrandingAndVersion.Attributes["fontcolor"] != null) ? xBrandingAndVersion.Attributes["fontcolor"].Value : setFontColor,
                                (xBrandingAndVersion.Attributes != null && xBrandingAndVersion.Attributes["background"] != null) ? xBrandingAndVersion.Attributes["background"].Value : setBackColor,
                        float.Parse((xBrandingAndVersion.Attributes != null && xBrandingAndVersion.Attributes["opacity"] != null) ? xBrandingAndVersion.Attributes["opacity"].Value : setBackOpacity.ToString()),
                        true);
                }
                else
                {
                    // Without the element, the control gets zero margin and size and then receives
                    // the fallback colors and opacity.
                    StateService.BrangindAndVersionInfo = new ControlInfos(new Thickness(0, 0, 0, 0), 0, 0, "White", "Transparent", 0, true);
                    StateService.BrangindAndVersionInfo.BackColor = setBackColor;
                    StateService.BrangindAndVersionInfo.BackOpacity = setBackOpacity;
                    StateService.BrangindAndVersionInfo.FontColor = setFontColor;
                }

                // The abort, next, pause, resume and pause-prompt blocks have no else branch: when
                // their element is absent, the matching StateService value keeps whatever it held
                // before Init.
                XmlNode xAbortButtonInfo = xmlDoc.SelectSingleNode("BrivoTra/AbortButtonInfo");
                if (xAbortButtonInfo != null)
                {
                    StateService.AbortButtonInfo = new ControlInfos(UtilService.ConvertToThickness((xAbortButtonInfo.Attributes != null && xAbortButtonInfo.Attributes["margin"] != null) ? xAbortButtonInfo.Attributes["margin"].Value : "0,0,0,0"),
                        int.Parse((xAbortButtonInfo.Attributes != null && xAbortButtonInfo.Attributes["width"] != null && IsNumeric(xAbortButtonInfo.Attributes["width"].Value) == true) ? xAbortButtonInfo.Attributes["width"].Value : "0"),
                        int.Parse((xAbortButtonInfo.Attributes != null && xAbortButtonInfo.Attributes["height"] != null && IsNumeric(xAbortButtonInfo.Attributes["height"].Value) == true) ? xAbortButtonInfo.Attributes["height"].Value : "0"),
                        "White", // Default Font Color
                        "Transparent", // Default Background
                        0, // Default Opacity
                        true);
                }

                XmlNode xNextButtonInfo = xmlDoc.SelectSingleNode("BrivoTra/NextButtonInfo");
                if (xNextButtonInfo != null)
                {
                    // Like AbortButtonInfo, only position and size come from the XML; colors and
                    // opacity are always White, Transparent and 0.
                    StateService.NextButtonInfo = new ControlInfos(UtilService.ConvertToThickness((xNextButtonInfo.Attributes != null && xNextButtonInfo.Attributes["margin"] != null) ? xNextButtonInfo.Attributes["margin"].Value : "0,0,0,0"),
                        int.Parse((xNextButtonInfo.Attributes != null && xNextButtonInfo.Attributes["width"] != null && IsNumeric(xNextButtonInfo.Attributes["width"].Value) == true) ? xNextButtonInfo.Attributes["width"].Value : "0"),
                        int.Parse((xNextButtonInfo.Attributes != null && xNextButtonInfo.Attributes["height"] != null && IsNumeric(xNextButtonInfo.Attributes["height"].Value) == true) ? xNextButtonInfo.Attributes["height"].Value : "0"),
                        "White", // Default Font Color
                        "Transparent", // Default Background
                        0, // Default Opacity
                        true);
                }

                XmlNode xProgressGridInfo = xmlDoc.SelectSingleNode("BrivoTra/ProgressGridInfo");
                if (xProgressGridInfo != null)
                {
                    // Position and size come from ProgressGridInfo, but colors and opacity come
                    // from the PathSelectorInfo element. Their fallbacks here are the literals
                    // White, Transparent and 0 rather than the design-based values.
                    StateService.ProgressGridInfo = new ControlInfos(UtilService.ConvertToThickness((xProgressGridInfo.Attributes != null && xProgressGridInfo.Attributes["margin"] != null) ? xProgressGridInfo.Attributes["margin"].Value : "0,0,0,0"),
                        int.Parse((xProgressGridInfo.Attributes != null && xProgressGridInfo.Attributes["width"] != null && IsNumeric(xProgressGridInfo.Attributes["width"].Value) == true) ? xProgressGridInfo.Attributes["width"].Value : "0"),
                        int.Parse((xProgressGridInfo.Attributes != null && xProgressGridInfo.Attributes["height"] != null && IsNumeric(xProgressGridInfo.Attributes["height"].Value) == true) ? xProgressGridInfo.Attributes["height"].Value : "0"),
                        (xPathSelectorInfoNode?.Attributes != null && xPathSelectorInfoNode.Attributes["fontcolor"] != null) ? xPathSelectorInfoNode.Attributes["fontcolor"].Value : "White",
                        (xPathSelectorInfoNode?.Attributes != null && xPathSelectorInfoNode.Attributes["background"] != null) ? xPathSelectorInfoNode.Attributes["background"].Value : "Transparent",
                        float.Parse((xPathSelectorInfoNode?.Attributes != null && xPathSelectorInfoNode.Attributes["opacity"] != null) ? xPathSelectorInfoNode.Attributes["opacity"].Value : "0"),
                        true);
                }
                else
                {
                    // The default progress grid is 516 by 70 at zero margin and then takes the
                    // fallback colors, so its opacity ends at 1.
                    StateService.ProgressGridInfo = new ControlInfos(new Thickness(0, 0, 0, 0), 516, 70, "White", "Transparent", 0, true);
                    StateService.ProgressGridInfo.BackColor = setBackColor;
                    StateService.ProgressGridInfo.BackOpacity = setBackOpacity;
                    StateService.ProgressGridInfo.FontColor = setFontColor;
                }

                XmlNode xPauseButtonInfo = xmlDoc.SelectSingleNode("BrivoTra/PauseButtonInfo");
                if (xPauseButtonInfo != null)
                {
                    // Pause and resume buttons take only margin, width and height from the XML.
                    StateService.PauseButtonInfo = new ControlInfos(UtilService.ConvertToThickness((xPauseButtonInfo.Attributes != null && xPauseButtonInfo.Attributes["margin"] != null) ? xPauseButtonInfo.Attributes["margin"].Value : "0,0,0,0"),
                        int.Parse((xPauseButtonInfo.Attributes != null && xPauseButtonInfo.Attributes["width"] != null && IsNumeric(xPauseButtonInfo.Attributes["width"].Value) == true) ? xPauseButtonInfo.Attributes["width"].Value : "0"),
                        int.Parse((xPauseButtonInfo.Attributes != null && xPauseButtonInfo.Attributes["height"] != null && IsNumeric(xPauseButtonInfo.Attributes["height"].Value) == true) ? xPauseButtonInfo.Attributes["height"].Value : "0"),
                        "White", // Default Font Color
                        "Transparent", // Default Background
                        0, // Default Opacity
                        true);
                }

                XmlNode xResumeButtonInfo = xmlDoc.SelectSingleNode("BrivoTra/ResumeButtonInfo");
                if (xResumeButtonInfo != null)
                {
                    StateService.ResumeButtonInfo = new ControlInfos(UtilService.ConvertToThickness((xResumeButtonInfo.Attributes != null && xResumeButtonInfo.Attributes["margin"] != null) ? xResumeButtonInfo.Attributes["margin"].Value : "0,0,0,0"),
                        int.Parse((xResumeButtonInfo.Attributes != null && xResumeButtonInfo.Attributes["width"] != null && IsNumeric(xResumeButtonInfo.Attributes["width"].Value) == true) ? xResumeButtonInfo.Attributes["width"].Value : "0"),
                        int.Parse((xResumeButtonInfo.Attributes != null && xResumeButtonInfo.Attributes["height"] != null && IsNumeric(xResumeButtonInfo.Attributes["height"].Value) == true) ? xResumeButtonInfo.Attributes["height"].Value : "0"),
                        "White", // Default Font Color
                        "Transparent", // Default Background
                        0, // Default Opacity
                        true);
                }

                XmlNode xPausePromptGridInfo = xmlDoc.SelectSingleNode("BrivoTra/PausePromptGridInfo");
                if (xPausePromptGridInfo != null)
                {
                    // PausePromptGridInfo follows the same pattern: optional element, position and
                    // size only, fixed White, Transparent and 0.
                    StateService.PausePromptGridInfo = new ControlInfos(UtilService.ConvertToThickness((xPausePromptGridInfo.Attributes != null && xPausePromptGridInfo.Attributes["margin"] != null) ? xPausePromptGridInfo.Attributes["margin"].Value : "0,0,0,0"),
                    int.Parse((xPausePromptGridInfo.Attributes != null && xPausePromptGridInfo.Attributes["width"] != null && IsNumeric(xPausePromptGridInfo.Attributes["width"].Value) == true) ? xPausePromptGridInfo.Attributes["width"].Value : "0"),
                    int.Parse((xPausePromptGridInfo.Attributes != null && xPausePromptGridInfo.Attributes["height"] != null && IsNumeric(xPausePromptGridInfo.Attributes["height"].Value) == true) ? xPausePromptGridInfo.Attributes["height"].Value : "0"),
                    "White", // Default Font Color
                    "Transparent", // Default Background
                    0, // Default Opacity
                        true);
                }

                XmlNodeList xProgressSliderSlides = xmlDoc.SelectNodes("BrivoTra/ProgressSlider/Slide");
                // Each Slide node is turned into an XO_SliderSlide; its Link and URL are expanded
                // with ReplaceCustomValues before the slide is registered.
                foreach (XmlNode item in xProgressSliderSlides)
                {
                    XO_SliderSlide sliderItem = new XO_SliderSlide(item);
                    sliderItem.Link = XMLService.ReplaceCustomValues(sliderItem.Link);
                    sliderItem.URL = XMLService.ReplaceCustomValues(sliderItem.URL);
                    ResourceService.AddSlide(sliderItem);
                }

                XmlNodeList xStringsfile = xmlDoc.SelectNodes("BrivoTra/Strings/String");
                foreach (XmlNode item in xStringsfile)
                {
                    // Every String element needs a key attribute; one without it throws and ends
                    // Init with false.
                    ResourceService.AddString(item.Attributes["key"].Value, item.InnerText);
                }

                XmlNodeList xButtonImages = xmlDoc.SelectNodes("BrivoTra/ButtonImages/ButtonImage");
                foreach (XmlNode item in xButtonImages)
                {
                    string imageURL = item.InnerText;
                    // Images without a key all share the key "Key Not Set".
                    string key = item.Attributes["key"] != null ? item.Attributes["key"].Value : "Key Not Set";
                    Thickness margin = UtilService.ConvertToThickness((item.Attributes["margin"] != null) ? item.Attributes["margin"].Value : "0,0,0,0");
                    // Unlike the layout blocks, width and height here are not checked with
                    // IsNumeric, so a non-integer size throws instead of falling back to 0.
                    ResourceService.AddButton(key, new ImageFile(item.InnerText, UtilService.ConvertToThickness((item.Attributes["margin"] != null) ? item.Attributes["margin"].Value : "0,0,0,0"), int.Parse((item.Attributes != null && item.Attributes["width"] != null) ? item.Attributes["width"].Value : "0"), int.Parse((item.Attributes != null && item.Attributes["height"] != null) ? item.Attributes["height"].Value : "0")));
                }

                // Configure the links system
                XmlNodeList xGameLinks = xmlDoc.SelectNodes("BrivoTra/Links/Link");
                // Each Link node is handed whole to XO_Link, which reads its own fields from the
                // node.
                foreach (XmlNode item in xGameLinks)
                {
                    ResourceService.AddLink(new XO_Link(item));
                }

                // Configure client install after extract
                if (StateService.ClientContainer.InstallAfterExtract)
                {
                    // all pramters are optional
                    StateService.AppName = xmlDoc.SelectNodes("BrivoTra/AppName").Count > 0 ? xmlDoc.SelectNodes("BrivoTra/AppName")[0].InnerText : "";
                    // This whole block runs only when InstallAfterExtract ended up true, either
                    // from the ClientContainer attribute or from a value set before Init. Each
                    // missing element yields an empty string.
                    StateService.AppVersion = xmlDoc.SelectNodes("BrivoTra/AppVersion").Count > 0 ? xmlDoc.SelectNodes("BrivoTra/AppVersion")[0].InnerText : "";
                    StateService.AppUrl = xmlDoc.SelectNodes("BrivoTra/AppUrl").Count > 0 ? xmlDoc.SelectNodes("BrivoTra/AppUrl")[0].InnerText : "";
                    StateService.HelpUrl = xmlDoc.SelectNodes("BrivoTra/HelpUrl").Count > 0 ? xmlDoc.SelectNodes("BrivoTra/HelpUrl")[0].InnerText : "";
                    StateService.AppPublisher = xmlDoc.SelectNodes("BrivoTra/AppPublisher").Count > 0 ? xmlDoc.SelectNodes("BrivoTra/AppPublisher")[0].InnerText : "";
                    StateService.AppDisplayIcon = xmlDoc.SelectNodes("BrivoTra/AppDisplayIcon").Count > 0 ? xmlDoc.SelectNodes("BrivoTra/AppDisplayIcon")[0].InnerText : "";
                    StateService.AppPublisherUrl = xmlDoc.SelectNodes("BrivoTra/AppPublisherUrl").Count > 0 ? xmlDoc.SelectNodes("BrivoTra/AppPublisherUrl")[0].InnerText : "";
                    StateService.AppCopyright = xmlDoc.SelectNodes("BrivoTra/AppCopyright").Count > 0 ? xmlDoc.SelectNodes("BrivoTra/AppCopyright")[0].InnerText : "";
                    StateService.AppStartmenuGroup = xmlDoc.SelectNodes("BrivoTra/AppStartmenuGroup").Count > 0 ? xmlDoc.SelectNodes("BrivoTra/AppStartmenuGroup")[0].InnerText : "";
                    // The AppUninstallLinkName element feeds CreateUninstallShortcutName, and when
                    // it is absent the current value is kept rather than cleared.
                    StateService.CreateUninstallShortcutName = xmlDoc.SelectNodes("BrivoTra/AppUninstallLinkName").Count > 0 ? xmlDoc.SelectNodes("BrivoTra/AppUninstallLinkName")[0].InnerText : StateService.CreateUninstallShortcutName;
                    
                    // required one to check if the game is running before setup game launch
                    if (xmlDoc.SelectNodes("BrivoTra/GameProcessName").Count>0)
                    {
                        // Only the first GameProcessName element is added to ProcessNames.
                        StateService.ProcessNames.Add(xmlDoc.SelectNodes("BrivoTra/GameProcessName")[0].InnerText);
                    }
                    
                }

                // Reached only when every required element and every parsed value succeeded.
                return true;
            }
            catch (Exception ex)
            {
                // With tracking on, every parse failure is reported under the "parseConfig" label
                // with "critical" level before false is returned.
                TrackingService.Exception(ex, "parseConfig", "critical", "");
                // Callers see only false; the exception itself reaches only TrackingService.
                return false;
            }
        }

        /// <summary>
        /// Expands placeholders in configured text. Every "{custom:key}" of the custom tracking
        /// values is substituted first. After that, "{hwuuid}", "{hwid}", "{duid}" and
        /// "{gamename}" are always replaced. SrcText must not be null.
        /// </summary>
        public static string ReplaceCustomValues(string SrcText)
        {
            // The order matters: custom values are substituted first, so a custom value that
            // itself contains "{gamename}" or "{hwid}" is expanded by the later steps. For
            // example, with src = "x_{gamename}", the text "{custom:src}" becomes "x_" followed by
            // GameName.
            string returnText = SrcText;
            foreach (KeyValuePair<string, string> KeyPair in StateService.TrackingCustomValues)
            {
                // Matching is ordinal and case-sensitive, so "{Custom:src}" or "{custom:SRC}"
                // stays untouched.
                if (returnText.Contains("{custom:" + KeyPair.Key + "}") == true)
                {
                    returnText = returnText.Replace("{custom:" + KeyPair.Key + "}", KeyPair.Value);
                }
                
            }

            // GetUUID and GenerateHWID are called on every invocation, even when the text contains
            // neither placeholder.
            returnText = returnText.Replace("{hwuuid}", UtilService.GetUUID());
            returnText = returnText.Replace("{hwid}", UtilService.GenerateHWID());
            returnText = returnText.Replace("{duid}", StateService.RandDUID);
            // When GameName is null, string.Replace removes each "{gamename}" instead of inserting
            // text.
            returnText = returnText.Replace("{gamename}", StateService.GameName);
            return returnText;
        }

        /// <summary>
        /// Treats null and DateTime as non-numeric. Numeric primitives and bool count as numeric.
        /// Anything else is numeric when its text parses as an int, so "1.5" or "1e3" fail the
        /// check and their attribute falls back to its default.
        /// </summary>
        public static bool IsNumeric(object Expression)
        {
            // Null values and dates are never numeric.
            if (Expression == null || Expression is DateTime)
                return false;

            // Numeric primitive types and booleans count as numeric.
            if (Expression is short || Expression is int || Expression is long || Expression is decimal || Expression is float || Expression is double || Expression is bool)
                return true;

            // Anything else is numeric when its text parses as a whole number, as the int.Parse
            // after this check needs.
            int retNum;
            // Parsing follows the current culture's sign symbols.
            return Int32.TryParse(Expression.ToString(), out retNum);
        }

        /// <summary>
        /// Two thicknesses count as close only when all four sides pass the double comparison
        /// below.
        /// </summary>
        public static bool AreClose(Thickness value1, Thickness value2)
        {
            return AreClose(value1.Left, value2.Left) && AreClose(value1.Top, value2.Top) && AreClose(value1.Right, value2.Right) && AreClose(value1.Bottom, value2.Bottom);
        }

        /// <summary>
        /// AreClose - Returns whether or not two doubles are "close".  That is, whether or
        /// not they are within epsilon of each other.
        /// </summary>
        /// <param name="value1"> The first double to compare. </param>
        /// <param name="value2"> The second double to compare. </param>
        public static bool AreClose(double value1, double value2)
        {
            // An absolute tolerance is tried first: 1.00001 and 1.00004 differ by 0.00003, so they
            // count as close.
            if (Math.Abs(value1 - value2) < 0.00005)
            {
                return true;
            }
            else
            {
                // The relative tolerance grows with magnitude. For 1e20 and 1e20 + 40000, eps =
                // (2e20 + 10) * 2.22e-16, about 44409, so they count as close. Below roughly
                // 1.1e11 in size, eps is smaller than 0.00005 and this branch adds nothing beyond
                // the absolute check.
                double eps = (Math.Abs(value1) + Math.Abs(value2) + 10.0) * XMLService.Epsilon;
                double delta = value1 - value2;
                // Both bounds are strict, so a delta exactly equal to eps is not close.
                return (-eps < delta) && (eps > delta);
            }
        }

        // XMLService object's variables.
        public static readonly double Epsilon = 2.220446049250313e-16;
        /// <summary>
        /// Set to true by Init once a Tracking element has been seen and never cleared in this
        /// class, so tracking is configured at most once per process.
        /// </summary>
        private static bool IgnoreTracking = false;
    }
}
