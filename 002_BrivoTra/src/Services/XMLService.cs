/*
 * Parses a launcher setup XML string and copies its settings into the static StateService and
 * ResourceService, so those services must not be read for these values until Init has returned
 * true. Init walks the document in one fixed order because later values depend on earlier ones:
 * tracking custom values and GameName must be stored before ReplaceCustomValues expands
 * placeholders, and several layout defaults are computed from controls placed just before them.
 * Any exception inside Init is passed to TrackingService.Exception and turned into a false result.
 * Values assigned before the failing step stay in StateService. IsNumeric guards the integer
 * parses of most width and height attributes, and the AreClose overloads compare doubles and
 * Thickness values with a tolerance.
 */
using BrivoTra.Classes.XMLObjects;
using System;
using System.Globalization;
using System.Windows;
using System.Xml;

namespace BrivoTra.Services
{
    /// <summary>
    /// Reads the embedded setup XML into StateService and ResourceService. Every value is taken
    /// from fixed paths under the BrivoTra root element.
    /// </summary>
    public static class XMLService
    {
        /// <summary>
        /// Latch for the tracking block in Init. It is set to true only when a Tracking element is
        /// found, so the tracking settings and custom values are read at most once per process,
        /// even if Init runs again. When the element is missing, later calls still look for it.
        /// </summary>
        private static bool IgnoreTracking = false;

        /// <summary>
        /// Equals the double machine epsilon, 2^-52. AreClose(double, double) scales it by the
        /// magnitude of the operands for its relative comparison.
        /// </summary>
        public static readonly double Epsilon = 2.220446049250313E-16;

        /// <summary>
        /// Initialise the game window from the embedded XMLDocument in the launcher
        /// </summary>
        /// <param name="xml"></param>
        /// <returns>true on success, otherwise false</returns>
        public static bool Init(string xml)
        {
            // A single try covers every step, so any missing required element, bad number or
            // invalid XML ends the method with false rather than an exception. Required elements
            // are read through SelectNodes(...)[0], which gives null when nothing matches, so
            // reading InnerText on it throws NullReferenceException and lands in the catch below.
            try
            {
                XmlDocument xdoc = new XmlDocument();
                ThicknessConverter tc = new ThicknessConverter();

                // With no resolver, LoadXml does not fetch external DTDs or entities referenced by
                // the document.
                xdoc.XmlResolver = null;
                // Malformed XML throws XmlException here, before any StateService value is
                // written.
                xdoc.LoadXml(xml);

                // The tracking block must run before the first ReplaceCustomValues call, because
                // those calls substitute the TrackCustomValue entries read here.
                if (!IgnoreTracking)
                {
                    XmlNode trackingNode = xdoc.SelectSingleNode("BrivoTra/Tracking");
                    if (trackingNode != null)
                    {
                        // The latch is set before the attributes and child elements below are
                        // parsed, so a failure later in this block still keeps later calls from
                        // reading tracking again.
                        IgnoreTracking = true;
                        StateService.TrackingEnabled = true;
                        // A missing url or method attribute makes the indexer return null and
                        // throws, failing Init.
                        StateService.TrackingURL = trackingNode.Attributes["url"].Value;
                        // The comparison is exact and case-sensitive: only "GET" selects GET, and
                        // any other value, such as "get" or "PUT", selects POST.
                        StateService.TrackingHTTPMethod = trackingNode.Attributes["method"].Value == "GET" ? TrackingHTTPMethod.GET : TrackingHTTPMethod.POST;
                        // Both progress values need a child element holding an integer; a missing
                        // element throws NullReferenceException and text such as "50%" throws
                        // FormatException.
                        StateService.TrackingDownloadProgress = int.Parse(trackingNode.SelectSingleNode("TrackDownloadProgress").InnerText);
                        StateService.TrackingInstallProgress = int.Parse(trackingNode.SelectSingleNode("TrackInstallProgress").InnerText);

                        XmlNodeList ncvArray = trackingNode.SelectNodes("TrackCustomValue");
                        if (ncvArray != null)
                        {
                            foreach (XmlNode node in ncvArray)
                            {
                                // The name attribute becomes the key that ReplaceCustomValues
                                // matches as {custom:name}. For example, name="src" with text
                                // "ads" turns "{custom:src}" into "ads" in every expanded string
                                // below.
                                StateService.TrackingCustomValues.Add(node.Attributes["name"].Value, node.InnerText);
                            }
                        }
                    }
                }

                // Optional flag element. It is checked for presence first so that a missing
                // element does not throw.
                XmlNode createDebugFileNode = xdoc.SelectSingleNode("BrivoTra/CreateDebugFile");
                if (createDebugFileNode != null)
                {
                    string curVal = xdoc.SelectNodes("BrivoTra/CreateDebugFile")[0].InnerText;
                    // Only the exact, case-sensitive text "yes" turns the flag on. Any other text,
                    // or no element, leaves CreateDebugFile at whatever StateService already
                    // holds; it is never set to false here.
                    if (curVal.Equals("yes"))
                    {
                        StateService.CreateDebugFile = true;
                    }
                }
                // Required. It is stored before any ReplaceCustomValues call, so {gamename}
                // placeholders in the strings below expand to this value.
                StateService.GameName = xdoc.SelectNodes("BrivoTra/GameName")[0].InnerText;

                XmlNode gameVersionNode = xdoc.SelectSingleNode("BrivoTra/GameVersion");
                // Optional: without the element, GameVersion keeps its previous value.
                if (gameVersionNode != null)
                    StateService.GameVersion = xdoc.SelectNodes("BrivoTra/GameVersion")[0].InnerText;

                // Expanded with ReplaceCustomValues, unlike DefaultDir, RunOnComplete and
                // CreateShortcutTarget below, whose text is stored as written.
                StateService.WebsiteOnComplete = ReplaceCustomValues(xdoc.SelectNodes("BrivoTra/WebsiteOnComplete")[0].InnerText);
                StateService.DefaultInstallPath = xdoc.SelectNodes("BrivoTra/DefaultDir")[0].InnerText;
                // Optional element: when it is absent, the parent path is set to null rather than
                // left unchanged.
                StateService.DefaultInstallParentPath = (xdoc.SelectNodes("BrivoTra/DefaultParentDir").Count > 0) ? xdoc.SelectNodes("BrivoTra/DefaultParentDir")[0].InnerText : null;

                // Same presence check and exact "yes" rule as CreateDebugFile.
                XmlNode gameRequireAdminNode = xdoc.SelectSingleNode("BrivoTra/ShowGameRequiresAdmin");
                if (gameRequireAdminNode != null)
                {
                    string curVal = xdoc.SelectNodes("BrivoTra/ShowGameRequiresAdmin")[0].InnerText;
                    if (curVal.Equals("yes"))
                    {
                        StateService.ShowGameRequiresAdmin = true;
                    }
                }

                // Both shortcut names get placeholder expansion. All four elements here are
                // required.
                StateService.ResumeShortcutName = ReplaceCustomValues(xdoc.SelectNodes("BrivoTra/ResumeShortcutName")[0].InnerText);
                StateService.RunOnComplete = xdoc.SelectNodes("BrivoTra/RunOnComplete")[0].InnerText;
                StateService.CreateShortcutName = ReplaceCustomValues(xdoc.SelectNodes("BrivoTra/CreateShortcutName")[0].InnerText);
                StateService.CreateShortcutTarget = xdoc.SelectNodes("BrivoTra/CreateShortcutTarget")[0].InnerText;

                // Required, and it must hold plain integer text.
                StateService.MaxDownloadThreads = int.Parse(xdoc.SelectNodes("BrivoTra/MaxDownloadThreads")[0].InnerText);

                XmlNodeList parts = xdoc.SelectNodes("BrivoTra/ClientContainer/Part");
                // The ClientContainer element itself is required, since reading Attributes on a
                // null node throws. Each of its three attributes is optional and is only parsed
                // when present.
                if (xdoc.SelectSingleNode("BrivoTra/ClientContainer").Attributes["clientContainerSize"] != null)
                {
                    // long.Parse, so sizes above the int range are accepted. A non-integer value
                    // throws and fails Init.
                    StateService.ClientContainer.ContainerDownloadSize = long.Parse(xdoc.SelectSingleNode("BrivoTra/ClientContainer").Attributes["clientContainerSize"].Value);
                }
                if (xdoc.SelectSingleNode("BrivoTra/ClientContainer").Attributes["clientInstallSize"] != null)
                {
                    StateService.ClientContainer.ClientInstallSize = long.Parse(xdoc.SelectSingleNode("BrivoTra/ClientContainer").Attributes["clientInstallSize"].Value);
                }
                if (xdoc.SelectSingleNode("BrivoTra/ClientContainer").Attributes["installAfterExtract"] != null)
                {
                    // Convert.ToBoolean on a string accepts "true" or "false" in any letter case;
                    // values such as "1" or "yes" throw FormatException and fail Init.
                    StateService.ClientContainer.InstallAfterExtract = Convert.ToBoolean(xdoc.SelectSingleNode("BrivoTra/ClientContainer").Attributes["installAfterExtract"].Value);
                }
                // Each Part must carry numFiles and containername attributes. Any exception thrown
                // in this loop is caught by Init's catch, which reports it and returns false.
                foreach (XmlNode node in parts)
                {
                    if (node.Attributes == null) throw new Exception("Unable to parse ClientContainer - All Attributes are missing!!!");
                    if (node.Attributes["numFiles"] == null) throw new Exception("Unable to parse ClientContainer - Attribute: numFiles is missing/empty!");
                    if (node.Attributes["containername"] == null) throw new Exception("Unable to parse ClientContainer - Attribute: containername is missing/empty!");

                    string url = node.InnerText;
                    string fileName = node.Attributes["containername"].Value;
                    // numFiles must be integer text; anything else throws FormatException here.
                    int parts_ = int.Parse(node.Attributes["numFiles"].Value);

                    // These three values depend only on whether an attribute is present, so
                    // noextract="false" still gives false for extract, and nocleanup="false" still
                    // gives true for nocleanup.
                    bool extract = (node.Attributes["noextract"] == null);
                    string path = (node.Attributes["path"] == null) ? "" : node.Attributes["path"].Value;
                    bool nocleanup = (node.Attributes["nocleanup"] != null);
                }

                // Each Prerequisites/Part becomes a PreReqs holding the element text and its
                // expanded param attribute. A missing param gives an empty string, which expansion
                // leaves empty.
                XmlNodeList prereqsList = xdoc.SelectNodes("BrivoTra/Prerequisites/Part");
                foreach (XmlNode node in prereqsList)
                {
                    string param = "";
                    if (node.Attributes != null && node.Attributes["param"] != null)
                    {
                        param = node.Attributes["param"].Value;
                    }

                    StateService.Prerequisites.Add(new PreReqs(node.InnerText, ReplaceCustomValues(param)));
                }

                // Uninstall exclusions reuse PreReqs: the dir text is the first value and the
                // expanded key attribute, or an empty string, is the second.
                XmlNodeList uninstallExcludes = xdoc.SelectNodes("BrivoTra/UninstallExcludes/dir");
                foreach (XmlNode node in uninstallExcludes)
                {
                    string root = "";
                    if (node.Attributes != null && node.Attributes["key"] != null)
                    {
                        root = node.Attributes["key"].Value;
                    }

                    StateService.UninstallExcludes.Add(new PreReqs(node.InnerText, ReplaceCustomValues(root)));
                }

                // Shared layout defaults for the dialog controls below. The uninstall dialog sits
                // at (400, 140) with width 340, and the other default positions are offset from
                // these numbers or from that dialog's final size.
                int GameSetupGridXoffset = 400;
                int GameSetupGridYoffset = 140;
                int GameSetupGridWidth = 340;
                string BackgroundColor = "Transparent";
                // Opacity 1 is what every else branch below assigns over the 0 passed to its
                // constructor. The numeric defaults are turned into strings with the current
                // culture and then parsed back with float.Parse.
                float BackgroundOpacity = 1;
                string FontColor = "White";

                XmlNode defaultDesignControl = xdoc.SelectSingleNode("BrivoTra/DefaultDesign");
                if (defaultDesignControl != null)
                {
                    // Without the element, DefaultDesign keeps the value StateService already
                    // holds, and that value is then compared below.
                    StateService.DefaultDesign = xdoc.SelectNodes("BrivoTra/DefaultDesign")[0].InnerText;
                }

                // An exact "Dark" match switches the shared default font color to Black. The
                // change only reaches controls that fall back to FontColor: DialogUninstall,
                // SystemInformation, ImageSliderInfo, GameSetupGridInfo and
                // BrangindAndVersionInfo, plus ProgressGridInfo when its element is absent.
                if (StateService.DefaultDesign.Equals("Dark"))
                {
                    FontColor = "Black";
                }

                // Required integer.
                StateService.LinksStartXOffset = int.Parse(xdoc.SelectNodes("BrivoTra/LinksStartXOffset")[0].InnerText);

                XmlNode bgImageControl = xdoc.SelectSingleNode("BrivoTra/BackgroundImage");
                if (bgImageControl != null)
                {
                    // Image elements follow one pattern: element text is the image, margin falls
                    // back to "0,0,0,0", and width or height fall back to 0 unless IsNumeric
                    // accepts them. Because IsNumeric uses Int32.Parse, width="1.5" or width="abc"
                    // both become 0 instead of throwing.
                    StateService.MainBackgroundImage = new ImageFile(bgImageControl.InnerText,
                                                                     UtilService.ConvertToThickness((bgImageControl.Attributes != null && bgImageControl.Attributes["margin"] != null) ? bgImageControl.Attributes["margin"].Value : "0,0,0,0"),
                                                                     int.Parse((bgImageControl.Attributes != null && bgImageControl.Attributes["width"] != null && IsNumeric(bgImageControl.Attributes["width"].Value)) ? bgImageControl.Attributes["width"].Value : "0"),
                                                                     int.Parse((bgImageControl.Attributes != null && bgImageControl.Attributes["height"] != null && IsNumeric(bgImageControl.Attributes["height"].Value)) ? bgImageControl.Attributes["height"].Value : "0")
                                                                     );
                }

                // Optional. Without the element, ProgressBarBackImage keeps its previous value.
                XmlNode progressBarBackControl = xdoc.SelectSingleNode("BrivoTra/ProgressBarBackground");
                if (progressBarBackControl != null)
                {
                    StateService.ProgressBarBackImage = new ImageFile(progressBarBackControl.InnerText,
                                                                     UtilService.ConvertToThickness((progressBarBackControl.Attributes != null && progressBarBackControl.Attributes["margin"] != null) ? progressBarBackControl.Attributes["margin"].Value : "0,0,0,0"),
                                                                     int.Parse((progressBarBackControl.Attributes != null && progressBarBackControl.Attributes["width"] != null && IsNumeric(progressBarBackControl.Attributes["width"].Value)) ? progressBarBackControl.Attributes["width"].Value : "0"),
                                                                     int.Parse((progressBarBackControl.Attributes != null && progressBarBackControl.Attributes["height"] != null && IsNumeric(progressBarBackControl.Attributes["height"].Value)) ? progressBarBackControl.Attributes["height"].Value : "0")
                                                                     );
                }

                XmlNode linkMenuControl = xdoc.SelectSingleNode("BrivoTra/LinkMenu");
                if (linkMenuControl != null)
                {
                    // Only margin, width and height come from the element. Font color, background
                    // and opacity are always "White", "Transparent" and 0, whatever attributes the
                    // element has.
                    StateService.LinkMenu = new ControlInfos(UtilService.ConvertToThickness((linkMenuControl.Attributes != null && linkMenuControl.Attributes["margin"] != null) ? linkMenuControl.Attributes["margin"].Value : "0,0,0,0"),
                                                             int.Parse((linkMenuControl.Attributes != null && linkMenuControl.Attributes["width"] != null && IsNumeric(linkMenuControl.Attributes["width"].Value)) ? linkMenuControl.Attributes["width"].Value : "0"),
                                                             int.Parse((linkMenuControl.Attributes != null && linkMenuControl.Attributes["height"] != null && IsNumeric(linkMenuControl.Attributes["height"].Value)) ? linkMenuControl.Attributes["height"].Value : "0"),
                                                             "White", "Transparent", 0, true);
                }
                else
                {
                    // Unlike the button controls further down, LinkMenu is always assigned, with a
                    // zero-size control at the origin when the element is missing.
                    StateService.LinkMenu = new ControlInfos(new Thickness(0, 0, 0, 0), 0, 0, "White", "Transparent", 0, true);
                }

                XmlNode progressBarFillControl = xdoc.SelectSingleNode("BrivoTra/ProgressBarFill");
                if (progressBarFillControl != null)
                {
                    StateService.ProgressBarFillImage = new ImageFile(progressBarFillControl.InnerText,
                                                                      UtilService.ConvertToThickness((progressBarFillControl.Attributes != null && progressBarFillControl.Attributes["margin"] != null) ? progressBarFillControl.Attributes["margin"].Value : "0,0,0,0"),
                                                                      int.Parse((progressBarFillControl.Attributes != null && progressBarFillControl.Attributes["width"] != null && IsNumeric(progressBarFillControl.Attributes["width"].Value)) ? progressBarFillControl.Attributes["width"].Value : "0"),
                                                                      int.Parse((progressBarFillControl.Attributes != null && progressBarFillControl.Attributes["height"] != null && IsNumeric(progressBarFillControl.Attributes["height"].Value)) ? progressBarFillControl.Attributes["height"].Value : "0")
                                                                     ); ;
                }

                // Required. Parsed with the en-US culture so "." is always the decimal separator:
                // "5.16" gives 5.16 even on machines whose culture uses a comma.
                StateService.ProgressBarWidthPerPercent = double.Parse(xdoc.SelectNodes("BrivoTra/ProgressBarWidthPerPercent")[0].InnerText, CultureInfo.CreateSpecificCulture("en-US"));

                // Same image pattern as BackgroundImage; the previous value is kept when the
                // element is missing.
                XmlNode pausePromptBackgroundImageControl = xdoc.SelectSingleNode("BrivoTra/PausePromptBackgroundImage");
                if (pausePromptBackgroundImageControl != null)
                {
                    StateService.PausePromptBackgroundImage = new ImageFile(pausePromptBackgroundImageControl.InnerText,
                                                                      UtilService.ConvertToThickness((pausePromptBackgroundImageControl.Attributes != null && pausePromptBackgroundImageControl.Attributes["margin"] != null) ? pausePromptBackgroundImageControl.Attributes["margin"].Value : "0,0,0,0"),
                                                                      int.Parse((pausePromptBackgroundImageControl.Attributes != null && pausePromptBackgroundImageControl.Attributes["width"] != null && IsNumeric(pausePromptBackgroundImageControl.Attributes["width"].Value)) ? pausePromptBackgroundImageControl.Attributes["width"].Value : "0"),
                                                                      int.Parse((pausePromptBackgroundImageControl.Attributes != null && pausePromptBackgroundImageControl.Attributes["height"] != null && IsNumeric(pausePromptBackgroundImageControl.Attributes["height"].Value)) ? pausePromptBackgroundImageControl.Attributes["height"].Value : "0")
                                                                     );
                }

                XmlNode dialogUninstallControl = xdoc.SelectSingleNode("BrivoTra/DialogUninstall");
                if (dialogUninstallControl != null)
                {
                    // Defaults when attributes are absent: margin "400,140,0,0", width 340, height
                    // 100, the shared font and background colors, and opacity "1". Opacity uses
                    // float.Parse with the current culture, unlike ProgressBarWidthPerPercent
                    // above.
                    StateService.DialogUninstall = new ControlInfos(UtilService.ConvertToThickness((dialogUninstallControl.Attributes != null && dialogUninstallControl.Attributes["margin"] != null) ? dialogUninstallControl.Attributes["margin"].Value : GameSetupGridXoffset + "," + GameSetupGridYoffset + ",0,0"),
                                                                     int.Parse((dialogUninstallControl.Attributes != null && dialogUninstallControl.Attributes["width"] != null && IsNumeric(dialogUninstallControl.Attributes["width"].Value)) ? dialogUninstallControl.Attributes["width"].Value : GameSetupGridWidth.ToString()),
                                                                     int.Parse((dialogUninstallControl.Attributes != null && dialogUninstallControl.Attributes["height"] != null && IsNumeric(dialogUninstallControl.Attributes["height"].Value)) ? dialogUninstallControl.Attributes["height"].Value : "100"),
                                                                     (dialogUninstallControl.Attributes != null && dialogUninstallControl.Attributes["fontcolor"] != null) ? dialogUninstallControl.Attributes["fontcolor"].Value : FontColor,
                                                                     (dialogUninstallControl.Attributes != null && dialogUninstallControl.Attributes["background"] != null) ? dialogUninstallControl.Attributes["background"].Value : BackgroundColor,
                                                                     float.Parse((dialogUninstallControl.Attributes != null && dialogUninstallControl.Attributes["opacity"] != null) ? dialogUninstallControl.Attributes["opacity"].Value : BackgroundOpacity.ToString()),
                                                                     bool.Parse(dialogUninstallControl.Attributes["showWhereText"] != null ? dialogUninstallControl.Attributes["showWhereText"].Value : "true")
                                                                    );
                }
                else
                {
                    // The constructor's color and opacity arguments are replaced right after by
                    // the shared defaults. The result is opacity 1, a Transparent background, and
                    // White or Black text depending on DefaultDesign.
                    StateService.DialogUninstall = new ControlInfos(new Thickness(GameSetupGridXoffset, GameSetupGridYoffset, 0, 0), GameSetupGridWidth, 100, "White", "Transparent", 0, true);
                    StateService.DialogUninstall.BackColor = BackgroundColor;
                    StateService.DialogUninstall.BackOpacity = BackgroundOpacity;
                    StateService.DialogUninstall.FontColor = FontColor;
                }

                XmlNode systemInformationControl = xdoc.SelectSingleNode("BrivoTra/SystemInformation");
                if (systemInformationControl != null)
                {
                    // Requires DialogUninstall to be set first, which both branches above ensure.
                    // With defaults, 140 + 100 - 20 = 220, so the panel starts 20 pixels above the
                    // dialog's bottom edge. Width and height default to 220 and 75.
                    int defaultMarginY = ((int)StateService.DialogUninstall.Margin.Top + StateService.DialogUninstall.Height - 20);
                    StateService.SystemInformation = new ControlInfos(UtilService.ConvertToThickness((systemInformationControl.Attributes != null && systemInformationControl.Attributes["margin"] != null) ? systemInformationControl.Attributes["margin"].Value : GameSetupGridXoffset + "," + defaultMarginY + ",0,0"),
                                                                      int.Parse((systemInformationControl.Attributes != null && systemInformationControl.Attributes["width"] != null && IsNumeric(systemInformationControl.Attributes["width"].Value)) ? systemInformationControl.Attributes["width"].Value : "220"),
                                                                      int.Parse((systemInformationControl.Attributes != null && systemInformationControl.Attributes["height"] != null && IsNumeric(systemInformationControl.Attributes["height"].Value)) ? systemInformationControl.Attributes["height"].Value : "75"),
                                                                      (systemInformationControl.Attributes != null && systemInformationControl.Attributes["fontcolor"] != null) ? systemInformationControl.Attributes["fontcolor"].Value : FontColor,
                                                                      (systemInformationControl.Attributes != null && systemInformationControl.Attributes["background"] != null) ? systemInformationControl.Attributes["background"].Value : BackgroundColor,
                                                                      float.Parse((systemInformationControl.Attributes != null && systemInformationControl.Attributes["opacity"] != null) ? systemInformationControl.Attributes["opacity"].Value : BackgroundOpacity.ToString()),
                                                                      bool.Parse(systemInformationControl.Attributes["showWhereText"] != null ? systemInformationControl.Attributes["showWhereText"].Value : "false")
                                                                      );
                }
                else
                {
                    // Same 220 default as above, derived from whichever DialogUninstall values are
                    // now in StateService.
                    int defaultMarginY = ((int)StateService.DialogUninstall.Margin.Top + StateService.DialogUninstall.Height - 20);
                    StateService.SystemInformation = new ControlInfos(new Thickness(GameSetupGridXoffset, defaultMarginY, 0, 0), 220, 75, "White", "Transparent", 0, true);
                    StateService.SystemInformation.BackColor = BackgroundColor;
                    StateService.SystemInformation.BackOpacity = BackgroundOpacity;
                    StateService.SystemInformation.FontColor = FontColor;
                }

                XmlNode imageSliderControl = xdoc.SelectSingleNode("BrivoTra/ImageSliderInfo");
                if (imageSliderControl != null)
                {
                    // The default margin is offset from the grid base: (400 - 30, 140 - 20) gives
                    // (370, 120). The last argument is always true here.
                    StateService.ImageSliderInfo = new ControlInfos(UtilService.ConvertToThickness((imageSliderControl.Attributes != null && imageSliderControl.Attributes["margin"] != null) ? imageSliderControl.Attributes["margin"].Value : (GameSetupGridXoffset - 30) + "," + (GameSetupGridYoffset - 20) + ",0,0"),
                                                                    int.Parse((imageSliderControl.Attributes != null && imageSliderControl.Attributes["width"] != null && IsNumeric(imageSliderControl.Attributes["width"].Value)) ? imageSliderControl.Attributes["width"].Value : "381"),
                                                                    int.Parse((imageSliderControl.Attributes != null && imageSliderControl.Attributes["height"] != null && IsNumeric(imageSliderControl.Attributes["height"].Value)) ? imageSliderControl.Attributes["height"].Value : "213"),
                                                                    (imageSliderControl.Attributes != null && imageSliderControl.Attributes["fontcolor"] != null) ? imageSliderControl.Attributes["fontcolor"].Value : FontColor,
                                                                    (imageSliderControl.Attributes != null && imageSliderControl.Attributes["background"] != null) ? imageSliderControl.Attributes["background"].Value : BackgroundColor,
                                                                    float.Parse((imageSliderControl.Attributes != null && imageSliderControl.Attributes["opacity"] != null) ? imageSliderControl.Attributes["opacity"].Value : BackgroundOpacity.ToString()),
                                                                    true
                                                                    );
                }
                else
                {
                    // Width 381 and height 213, as when the element is present without them.
                    StateService.ImageSliderInfo = new ControlInfos(new Thickness(GameSetupGridXoffset - 30, GameSetupGridYoffset - 20, 0, 0), 381, 213, "White", "Transparent", 0, true);
                    // Same override of constructor colors and opacity as for DialogUninstall.
                    StateService.ImageSliderInfo.BackColor = BackgroundColor;
                    StateService.ImageSliderInfo.BackOpacity = BackgroundOpacity;
                    StateService.ImageSliderInfo.FontColor = FontColor;
                }

                XmlNode gameSetupDialog = xdoc.SelectSingleNode("BrivoTra/GameSetup");
                if (gameSetupDialog != null)
                {
                    // Stacks the setup grid under both earlier panels and depends on their final
                    // sizes. With all defaults, 140 + 100 + 75 + 10 = 325.
                    int defaultMarginY = ((int)StateService.DialogUninstall.Margin.Top + StateService.DialogUninstall.Height + StateService.SystemInformation.Height + 10);
                    StateService.GameSetupGridInfo = new ControlInfos(UtilService.ConvertToThickness((gameSetupDialog.Attributes != null && gameSetupDialog.Attributes["margin"] != null) ? gameSetupDialog.Attributes["margin"].Value : GameSetupGridXoffset + "," + defaultMarginY + ",0,0"),
                                                                    int.Parse((gameSetupDialog.Attributes != null && gameSetupDialog.Attributes["width"] != null && IsNumeric(gameSetupDialog.Attributes["width"].Value)) ? gameSetupDialog.Attributes["width"].Value : GameSetupGridWidth.ToString()),
                                                                    int.Parse((gameSetupDialog.Attributes != null && gameSetupDialog.Attributes["height"] != null && IsNumeric(gameSetupDialog.Attributes["height"].Value)) ? gameSetupDialog.Attributes["height"].Value : "100"),
                                                                     (gameSetupDialog.Attributes != null && gameSetupDialog.Attributes["fontcolor"] != null) ? gameSetupDialog.Attributes["fontcolor"].Value : FontColor,
                                                                    (gameSetupDialog.Attributes != null && gameSetupDialog.Attributes["background"] != null) ? gameSetupDialog.Attributes["background"].Value : BackgroundColor,
                                                                    float.Parse((gameSetupDialog.Attributes != null && gameSetupDialog.Attributes["opacity"] != null) ? gameSetupDialog.Attributes["opacity"].Value : BackgroundOpacity.ToString()),
                                                                    true
                                                                    );
                }
                else
                {
                    int defaultMarginY = ((int)StateService.DialogUninstall.Margin.Top + StateService.DialogUninstall.Height + StateService.SystemInformation.Height + 10);
                    // The literal 340 equals GameSetupGridWidth, and 100 matches the height
                    // default used when the element is present.
                    StateService.GameSetupGridInfo = new ControlInfos(new Thickness(GameSetupGridXoffset, defaultMarginY, 0, 0), 340, 100, "White", "Transparent", 0, true);
                    StateService.GameSetupGridInfo.BackColor = BackgroundColor;
                    StateService.GameSetupGridInfo.BackOpacity = BackgroundOpacity;
                    StateService.GameSetupGridInfo.FontColor = FontColor;
                }

                // The element name is matched with the spelling used here. A document that spells
                // it differently falls back to the zero-size default in the else branch.
                XmlNode brandingAndVersionControl = xdoc.SelectSingleNode("BrivoTra/BrangindAndVersion");
                if (brandingAndVersionControl != null)
                {
                    StateService.BrangindAndVersionInfo = new ControlInfos(UtilService.ConvertToThickness((brandingAndVersionControl.Attributes != null && brandingAndVersionControl.Attributes["margin"] != null) ? brandingAndVersionControl.Attributes["margin"].Value : "0,0,0,0"),
                                                                           int.Parse((brandingAndVersionControl.Attributes != null && brandingAndVersionControl.Attributes["width"] != null && IsNumeric(brandingAndVersionControl.Attributes["width"].Value)) ? brandingAndVersionControl.Attributes["width"].Value : "0"),
                                                                           int.Parse((brandingAndVersionControl.Attributes != null && brandingAndVersionControl.Attributes["height"] != null && IsNumeric(brandingAndVersionControl.Attributes["height"].Value)) ? brandingAndVersionControl.Attributes["height"].Value : "0"),
                                                                           (brandingAndVersionControl.Attributes != null && brandingAndVersionControl.Attributes["fontcolor"] != null) ? brandingAndVersionControl.Attributes["fontcolor"].Value : FontColor,
                                                                           (brandingAndVersionControl.Attributes != null && brandingAndVersionControl.Attributes["background"] != null) ? brandingAndVersionControl.Attributes["background"].Value : BackgroundColor,
                                                                           float.Parse((brandingAndVersionControl.Attributes != null && brandingAndVersionControl.Attributes["opacity"] != null) ? brandingAndVersionControl.Attributes["opacity"].Value : BackgroundOpacity.ToString())
                                                                           , true);
                }
                else
                {
                    // Zero-size default at the origin, with the shared colors and opacity applied
                    // after construction.
                    StateService.BrangindAndVersionInfo = new ControlInfos(new Thickness(0, 0, 0, 0), 0, 0, "White", "Transparent", 0, true);
                    StateService.BrangindAndVersionInfo.BackColor = BackgroundColor;
                    StateService.BrangindAndVersionInfo.BackOpacity = BackgroundOpacity;
                    StateService.BrangindAndVersionInfo.FontColor = FontColor;
                }

                // The four button controls and the pause prompt grid have no else branch: a
                // missing element leaves the existing StateService value in place. Their colors
                // are always fixed to White, Transparent and 0.
                XmlNode abortButtonInfoControl = xdoc.SelectSingleNode("BrivoTra/AbortButtonInfo");
                if (abortButtonInfoControl != null)
                {
                    StateService.AbortButtonInfo = new ControlInfos(UtilService.ConvertToThickness((abortButtonInfoControl.Attributes != null && abortButtonInfoControl.Attributes["margin"] != null) ? abortButtonInfoControl.Attributes["margin"].Value : "0,0,0,0"),
                                                                     int.Parse((abortButtonInfoControl.Attributes != null && abortButtonInfoControl.Attributes["width"] != null && IsNumeric(abortButtonInfoControl.Attributes["width"].Value)) ? abortButtonInfoControl.Attributes["width"].Value : "0"),
                                                                     int.Parse((abortButtonInfoControl.Attributes != null && abortButtonInfoControl.Attributes["height"] != null && IsNumeric(abortButtonInfoControl.Attributes["height"].Value)) ? abortButtonInfoControl.Attributes["height"].Value : "0"),
                                                                     "White", "Transparent", 0, true);
                }

                XmlNode nextButtonInfoControl = xdoc.SelectSingleNode("BrivoTra/NextButtonInfo");
                if (nextButtonInfoControl != null)
                {
                    StateService.NextButtonInfo = new ControlInfos(UtilService.ConvertToThickness((nextButtonInfoControl.Attributes != null && nextButtonInfoControl.Attributes["margin"] != null) ? nextButtonInfoControl.Attributes["margin"].Value : "0,0,0,0"),
                                                                     int.Parse((nextButtonInfoControl.Attributes != null && nextButtonInfoControl.Attributes["width"] != null && IsNumeric(nextButtonInfoControl.Attributes["width"].Value)) ? nextButtonInfoControl.Attributes["width"].Value : "0"),
                                                                     int.Parse((nextButtonInfoControl.Attributes != null && nextButtonInfoControl.Attributes["height"] != null && IsNumeric(nextButtonInfoControl.Attributes["height"].Value)) ? nextButtonInfoControl.Attributes["height"].Value : "0"),
                                                                     "White", "Transparent", 0, true);
                }

                XmlNode progressGridInfoControl = xdoc.SelectSingleNode("BrivoTra/ProgressGridInfo");
                if (progressGridInfoControl != null)
                {
                    // When the element is present, its fallbacks are the literal "White",
                    // "Transparent" and opacity "0", not the shared defaults, so DefaultDesign has
                    // no effect on it here.
                    StateService.ProgressGridInfo = new ControlInfos(UtilService.ConvertToThickness((progressGridInfoControl.Attributes != null && progressGridInfoControl.Attributes["margin"] != null) ? progressGridInfoControl.Attributes["margin"].Value : "0,0,0,0"),
                                                                     int.Parse((progressGridInfoControl.Attributes != null && progressGridInfoControl.Attributes["width"] != null && IsNumeric(progressGridInfoControl.Attributes["width"].Value)) ? progressGridInfoControl.Attributes["width"].Value : "0"),
                                                                     int.Parse((progressGridInfoControl.Attributes != null && progressGridInfoControl.Attributes["height"] != null && IsNumeric(progressGridInfoControl.Attributes["height"].Value)) ? progressGridInfoControl.Attributes["height"].Value : "0"),
                                                                    (progressGridInfoControl.Attributes != null && progressGridInfoControl.Attributes["fontcolor"] != null) ? progressGridInfoControl.Attributes["fontcolor"].Value : "White",
                                                                    (progressGridInfoControl.Attributes != null && progressGridInfoControl.Attributes["background"] != null) ? progressGridInfoControl.Attributes["background"].Value : "Transparent",
                                                                    float.Parse((progressGridInfoControl.Attributes != null && progressGridInfoControl.Attributes["opacity"] != null) ? progressGridInfoControl.Attributes["opacity"].Value : "0"),
                                                                    true
                                                                   );
                }
                else
                {
                    // A missing element gives a 516 by 70 grid at the origin, which then takes the
                    // shared colors and opacity 1.
                    StateService.ProgressGridInfo = new ControlInfos(new Thickness(0, 0, 0, 0), 516, 70, "White", "Transparent", 0, true);
                    StateService.ProgressGridInfo.BackColor = BackgroundColor;
                    StateService.ProgressGridInfo.BackOpacity = BackgroundOpacity;
                    StateService.ProgressGridInfo.FontColor = FontColor;
                }

                // Same fixed-color pattern as AbortButtonInfo.
                XmlNode pauseButtonInfoControl = xdoc.SelectSingleNode("BrivoTra/PauseButtonInfo");
                if (pauseButtonInfoControl != null)
                {
                    StateService.PauseButtonInfo = new ControlInfos(UtilService.ConvertToThickness((pauseButtonInfoControl.Attributes != null && pauseButtonInfoControl.Attributes["margin"] != null) ? pauseButtonInfoControl.Attributes["margin"].Value : "0,0,0,0"),
                                                                     int.Parse((pauseButtonInfoControl.Attributes != null && pauseButtonInfoControl.Attributes["width"] != null && IsNumeric(pauseButtonInfoControl.Attributes["width"].Value)) ? pauseButtonInfoControl.Attributes["width"].Value : "0"),
                                                                     int.Parse((pauseButtonInfoControl.Attributes != null && pauseButtonInfoControl.Attributes["height"] != null && IsNumeric(pauseButtonInfoControl.Attributes["height"].Value)) ? pauseButtonInfoControl.Attributes["height"].Value : "0"),
                                                                     "White", "Transparent", 0, true);
                }

                XmlNode resumeButtonInfoControl = xdoc.SelectSingleNode("BrivoTra/ResumeButtonInfo");
                if (resumeButtonInfoControl != null)
                {
                    StateService.ResumeButtonInfo = new ControlInfos(UtilService.ConvertToThickness((resumeButtonInfoControl.Attributes != null && resumeButtonInfoControl.Attributes["margin"] != null) ? resumeButtonInfoControl.Attributes["margin"].Value : "0,0,0,0"),
                                                                     int.Parse((resumeButtonInfoControl.Attributes != null && resumeButtonInfoControl.Attributes["width"] != null && IsNumeric(resumeButtonInfoControl.Attributes["width"].Value)) ? resumeButtonInfoControl.Attributes["width"].Value : "0"),
                                                                     int.Parse((resumeButtonInfoControl.Attributes != null && resumeButtonInfoControl.Attributes["height"] != null && IsNumeric(resumeButtonInfoControl.Attributes["height"].Value)) ? resumeButtonInfoControl.Attributes["height"].Value : "0"),
                                                                     "White", "Transparent", 0, true);
                }

                // Same fixed-color pattern as AbortButtonInfo; the previous value is kept when the
                // element is missing.
                XmlNode pausePromptGridInfoControl = xdoc.SelectSingleNode("BrivoTra/PausePromptGridInfo");
                if (pausePromptGridInfoControl != null)
                {
                    StateService.PausePromptGridInfo = new ControlInfos(UtilService.ConvertToThickness((pausePromptGridInfoControl.Attributes != null && pausePromptGridInfoControl.Attributes["margin"] != null) ? pausePromptGridInfoControl.Attributes["margin"].Value : "0,0,0,0"),
                                                                     int.Parse((pausePromptGridInfoControl.Attributes != null && pausePromptGridInfoControl.Attributes["width"] != null && IsNumeric(pausePromptGridInfoControl.Attributes["width"].Value)) ? pausePromptGridInfoControl.Attributes["width"].Value : "0"),
                                                                     int.Parse((pausePromptGridInfoControl.Attributes != null && pausePromptGridInfoControl.Attributes["height"] != null && IsNumeric(pausePromptGridInfoControl.Attributes["height"].Value)) ? pausePromptGridInfoControl.Attributes["height"].Value : "0"),
                                                                     "White", "Transparent", 0, true);
                }

                XmlNodeList slides = xdoc.SelectNodes("BrivoTra/ProgressSlider/Slide");
                foreach (XmlNode node in slides)
                {
                    // XO_SliderSlide reads the node itself. Its Link and URL are expanded here,
                    // after construction, and before the slide is handed to ResourceService.
                    XO_SliderSlide slide = new XO_SliderSlide(node);
                    slide.Link = ReplaceCustomValues(slide.Link);
                    slide.URL = ReplaceCustomValues(slide.URL);

                    ResourceService.AddSlide(slide);
                }

                XmlNodeList strings = xdoc.SelectNodes("BrivoTra/Strings/String");
                foreach (XmlNode node in strings)
                {
                    // Every String element needs a key attribute; a missing one throws
                    // NullReferenceException and fails Init.
                    ResourceService.AddString(node.Attributes["key"].Value, node.InnerText);
                }

                XmlNodeList buttons = xdoc.SelectNodes("BrivoTra/ButtonImages/ButtonImage");
                foreach (XmlNode node in buttons)
                {
                    string image = node.InnerText;
                    // A missing key falls back to the literal "Key Not Set".
                    string key = (node.Attributes["key"] != null) ? node.Attributes["key"].Value : "Key Not Set";
                    Thickness margin = UtilService.ConvertToThickness((node.Attributes["margin"] != null) ? node.Attributes["margin"].Value : "0,0,0,0");

                    // Unlike the other image controls, width and height are parsed without the
                    // IsNumeric guard, so width="1.5" or width="auto" throws FormatException and
                    // Init returns false.
                    ResourceService.AddButton(key, new ImageFile(node.InnerText, UtilService.ConvertToThickness((node.Attributes["margin"] != null) ? node.Attributes["margin"].Value : "0,0,0,0"),
                                 int.Parse((node.Attributes != null && node.Attributes["width"] != null) ? node.Attributes["width"].Value : "0"),
                                 int.Parse((node.Attributes != null && node.Attributes["height"] != null) ? node.Attributes["height"].Value : "0")
                                                                     ));
                }

                XmlNodeList links = xdoc.SelectNodes("BrivoTra/Links/Link");
                foreach (XmlNode node in links)
                {
                    // XO_Link builds each link from its node.
                    ResourceService.AddLink(new XO_Link(node));
                }

                // The install metadata is read only when the ClientContainer's installAfterExtract
                // attribute was true. Each element is optional and falls back to an empty string.
                if (StateService.ClientContainer.InstallAfterExtract)
                {
                    StateService.AppName = xdoc.SelectNodes("BrivoTra/AppName").Count > 0 ? xdoc.SelectNodes("BrivoTra/AppName")[0].InnerText : "";
                    StateService.AppVersion = xdoc.SelectNodes("BrivoTra/AppVersion").Count > 0 ? xdoc.SelectNodes("BrivoTra/AppVersion")[0].InnerText : "";
                    StateService.AppUrl = xdoc.SelectNodes("BrivoTra/AppUrl").Count > 0 ? xdoc.SelectNodes("BrivoTra/AppUrl")[0].InnerText : "";
                    StateService.HelpUrl = xdoc.SelectNodes("BrivoTra/HelpUrl").Count > 0 ? xdoc.SelectNodes("BrivoTra/HelpUrl")[0].InnerText : "";
                    StateService.AppPublisher = xdoc.SelectNodes("BrivoTra/AppPublisher").Count > 0 ? xdoc.SelectNodes("BrivoTra/AppPublisher")[0].InnerText : "";
                    StateService.AppDisplayIcon = xdoc.SelectNodes("BrivoTra/AppDisplayIcon").Count > 0 ? xdoc.SelectNodes("BrivoTra/AppDisplayIcon")[0].InnerText : "";
                    StateService.AppPublisherUrl = xdoc.SelectNodes("BrivoTra/AppPublisherUrl").Count > 0 ? xdoc.SelectNodes("BrivoTra/AppPublisherUrl")[0].InnerText : "";
                    StateService.AppCopyright = xdoc.SelectNodes("BrivoTra/AppCopyright").Count > 0 ? xdoc.SelectNodes("BrivoTra/AppCopyright")[0].InnerText : "";
                    StateService.AppStartmenuGroup = xdoc.SelectNodes("BrivoTra/AppStartmenuGroup").Count > 0 ? xdoc.SelectNodes("BrivoTra/AppStartmenuGroup")[0].InnerText : "";
                    // A missing AppUninstallLinkName keeps the current CreateUninstallShortcutName
                    // instead of clearing it.
                    StateService.CreateUninstallShortcutName = xdoc.SelectNodes("BrivoTra/AppUninstallLinkName").Count > 0 ? xdoc.SelectNodes("BrivoTra/AppUninstallLinkName")[0].InnerText : StateService.CreateUninstallShortcutName;

                    if (xdoc.SelectNodes("BrivoTra/GameProcessName").Count > 0)
                    {
                        // Only the first GameProcessName element is used, and it is appended to
                        // ProcessNames rather than replacing what the list already holds.
                        StateService.ProcessNames.Add(xdoc.SelectNodes("BrivoTra/GameProcessName")[0].InnerText);
                    }
                }

                return true;
            }
            catch (Exception e)
            {
                // Every failure inside Init ends here. The exception is passed on and the caller
                // gets false.
                TrackingService.Exception(e);
                return false;

            }
        }

        /// <summary>
        /// Expands placeholders in a setup string. Each {custom:name} token from the Tracking
        /// element's custom values is replaced first, then the built-in tokens. Because custom
        /// values are substituted first, a custom value that itself contains {gamename} is expanded
        /// as well. Example: with src mapped to "ads" and GameName "Demo",
        /// "{custom:src}-{gamename}" becomes "ads-Demo".
        /// </summary>
        public static string ReplaceCustomValues(string SrcText)
        {
            string Res = SrcText;

            foreach (var cv in StateService.TrackingCustomValues)
            {
                // The Contains check only skips the Replace call; Replace alone would give the
                // same result.
                if (Res.Contains("{custom:" + cv.Key + "}"))
                {
                    Res = Res.Replace("{custom:" + cv.Key + "}", cv.Value);
                }
            }

            //build-in-strings
            Res = Res.Replace("{hwuuid}", UtilService.GetUUID());
            // Both hardware helpers run on every call, whether or not the text contains their
            // tokens, because the arguments are evaluated before Replace runs.
            Res = Res.Replace("{hwid}", UtilService.GenerateHWID());
            // Uses whatever RandDUID and GameName hold at call time. Within Init, GameName is
            // always stored before the first call.
            Res = Res.Replace("{duid}", StateService.RandDUID);
            Res = Res.Replace("{gamename}", StateService.GameName);

            return Res;
        }

        /// <summary>
        /// Check if String is a numeric value
        /// </summary>
        /// <param name="Expression"></param>
        /// <returns>true if expression is numeric, otherwise false</returns>
        public static bool IsNumeric(object Expression)
        {
            // DateTime is ruled out before the ToString fallback below, whose result would not
            // parse as an integer in any case.
            if (Expression == null || Expression is DateTime)
                return false;

            // Boxed numeric types and Boolean count as numeric without parsing, so true returns
            // true and 3.7 as a Double also returns true. Types not listed, such as Byte, go
            // through the parse path below.
            if (Expression is Int16 || Expression is Int32 ||
                Expression is Int64 || Expression is Decimal ||
                Expression is Single || Expression is Double ||
                Expression is Boolean)
                return true;

            // Int32.Parse allows surrounding whitespace and a leading sign, so " 42 " and "-5"
            // pass. "99999999999" overflows Int32 and fails.
            try
            {
                // Int32.Parse, as callers do afterwards, so "1.5" or "1e3" fail this check.
                if (Expression is string)
                    Int32.Parse(Expression as string);
                else
                    Int32.Parse(Expression.ToString());

                return true;
            }
            catch { } // just dismiss errors but return false

            // Reached on any parse failure, including null strings and values outside the Int32
            // range.
            return false;
        }

        /// <summary>
        /// True only when all four sides are close under the double overload.
        /// </summary>
        public static bool AreClose(Thickness value1, Thickness value2)
        {
            return AreClose(value1.Left, value2.Left) && AreClose(value1.Top, value2.Top) &&
                   AreClose(value1.Right, value2.Right) && AreClose(value1.Bottom, value2.Bottom);
        }

        /// <summary>
        /// First an absolute test with tolerance 0.00005, then a relative one scaled by the
        /// operands' size. Example: 1.0 and 1.00001 differ by 1e-5 and pass the first test.
        /// </summary>
        public static bool AreClose(double value1, double value2)
        {
            const double fLimit = 0.00005;

            if (System.Math.Abs(value1 - value2) < fLimit)
            {
                return true;
            }

            // The relative test only matters for large values. For 1e20 and 1e20 + 16384, the
            // scaled epsilon is about (2e20 + 10) * 2.22e-16, roughly 44409, which exceeds 16384,
            // so they count as close. For 1000 and 1000.001, the difference of 0.001 exceeds about
            // 4.5e-13, so they do not.
            double machinePrecise = Epsilon;

            // This computes (|value1-value2| / (|value1| + |value2| + 10.0)) < DBL_EPSILON
            double delta = value1 - value2;
            // The float literal 10.0f is exactly 10, so this sum matches the formula above and
            // keeps the scale above zero when both values are 0.
            double sum = System.Math.Abs(value1) + System.Math.Abs(value2) + 10.0f;
            double scaledEpsilon = sum * machinePrecise;
            // The strict bounds on both sides give false when the difference equals the scaled
            // epsilon exactly.
            return ((-scaledEpsilon < delta) && (scaledEpsilon > delta));
        }
    }
}
