/*
 * Checks that the shipped XMLOverride.xml loads through XMLService.Init and fills the container
 * parts, boxes and state it describes. It also checks that Init fails when a Part loses its
 * numFiles attribute, and that the slider and progress grid still get their sizes when the path
 * selector element is swapped out. Finally, it checks that the window App.xaml starts with is
 * compiled into the assembly's resources. Every test shares static service state.
 */
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using BrivoTra.Services;
using Xunit;

namespace BrivoTra.Tests
{
    public class ConfigurationTests
    {
        /// <summary>
        /// Goes four folders up from the test build output, then into src, where the XML and the
        /// BrivoTra project live.
        /// </summary>
        private static readonly string Source = Path.Combine(System.AppContext.BaseDirectory, "..", "..", "..", "..", "src");

        [Fact]
        public void ShippedConfigurationLoadsWithEveryButtonImageTheWindowsNeed()
        {
            // These lists are static and shared across tests, so they are emptied before the load
            // whose contents are checked below.
            ResourceService.ClientContainerParts.Clear();
            ResourceService.ClientContainerBoxes.Clear();

            Assert.True(XMLService.Init(File.ReadAllText(Path.Combine(Source, "XMLOverride.xml"))));

            Assert.Equal(new[] { "client_00.ga", "client_01.ga", "client_02.ga" }, ResourceService.ClientContainerParts.Select(p => p.Filename));
            Assert.Equal("https://cdn.example.com/example-game/client_02.ga", ResourceService.ClientContainerParts[2].RemotePath);
            Assert.Equal(("client", 3), (ResourceService.ClientContainerBoxes[0]._Prefix, ResourceService.ClientContainerBoxes[0]._Count));
            Assert.Equal("Example Game - resume download", StateService.ResumeShortcutName);
            Assert.Equal(5, StateService.ProgressBarWidthPerPercent);
            // ButtonImageURLs is non-public, so it is read by reflection. Every ImageKey="..." in
            // any XAML file under this folder or 002_BrivoTra must be one of its keys, and a
            // failure names both the file and the key.
            IDictionary buttons = (IDictionary)typeof(ResourceService).GetField("ButtonImageURLs", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            foreach (string xaml in Directory.GetFiles(Path.Combine(Source, ".."), "*.xaml", SearchOption.AllDirectories).Concat(Directory.GetFiles(Path.Combine(Source, "..", "..", "002_BrivoTra"), "*.xaml", SearchOption.AllDirectories)))
            {
                foreach (Match key in Regex.Matches(File.ReadAllText(xaml), "ImageKey=\"(\\w+)\""))
                {
                    Assert.True(buttons.Contains(key.Groups[1].Value), xaml + " needs " + key.Groups[1].Value);
                }
            }
        }

        [Fact]
        public void PartWithoutNumFilesFailsTheParseWhileTrackingIsOff()
        {
            StateService.TrackingEnabled = false;

            Assert.False(XMLService.Init(File.ReadAllText(Path.Combine(Source, "XMLOverride.xml")).Replace(" numFiles=\"3\"", "")));
        }

        [Fact]
        public void SliderAndProgressGridLoadWithoutAPathSelectorElement()
        {
            Assert.True(XMLService.Init(File.ReadAllText(Path.Combine(Source, "XMLOverride.xml")).Replace("<PathSelectorInfo opacity=\"1\" />", "<ImageSliderInfo />")));

            Assert.Equal((381, 213), (StateService.ImageSliderInfo.Width, StateService.ImageSliderInfo.Height));
            Assert.Equal(516, StateService.ProgressGridInfo.Width);
        }

        [Fact]
        public void StartupWindowIsCompiledWhereAppXamlLooksForIt()
        {
            string startup = XDocument.Load(Path.Combine(Source, "BrivoTra", "App.xaml")).Root.Attribute("StartupUri").Value;
            using ResourceReader reader = new ResourceReader(typeof(StateService).Assembly.GetManifestResourceStream("BrivoTra.g.resources"));

            // WPF compiles each page into a .baml resource keyed by its lower-case path. So
            // App.xaml's StartupUri, with its extension changed to .baml, must be a key of
            // BrivoTra.g.resources.
            Assert.Contains(Path.ChangeExtension(startup, ".baml").ToLowerInvariant(), reader.Cast<DictionaryEntry>().Select(e => (string)e.Key));
        }
    }
}
