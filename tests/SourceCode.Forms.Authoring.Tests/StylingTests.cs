/*
 * Checks that styling definitions survive a round trip. A Style parsed from XML must keep its
 * border sides, paddings, margins and background image, and write the same XML again. A
 * StyleProfile with variables and files is written either as JSON or through
 * IProjectFileContent.Save, and must read back with the same content.
 */
using System.IO;
using SourceCode.Forms.Authoring;
using SourceCode.Forms.Authoring.Styling;
using SourceCode.Framework;
using Xunit;

namespace SourceCode.Forms.Authoring.Tests
{
    public class StylingTests
    {
        [Fact]
        public void Style_ReadFromItsDefinition_KeepsBordersSidesAndBackgroundImage()
        {
            // Only the top border side and the left padding are given, so Border.Left and
            // Padding.Default must stay null instead of being filled in. Radius All="4px" must
            // reach every corner, down to BottomRightVertical.
            const string xml = "<Style><Name>Header</Name>"
                + "<Border><Default><Color>#ccc</Color></Default><Top><Style>Dashed</Style><Width>2px</Width></Top></Border>"
                + "<Padding><Left>3px</Left></Padding><Margin><Default>1em</Default></Margin>"
                + "<BackgroundImage><ImageId>7</ImageId><ImageName><![CDATA[logo.png]]></ImageName><Shadow>True</Shadow><Radius All=\"4px\" /></BackgroundImage>"
                + "</Style>";

            var style = new Style(xml);

            Assert.Equal("#ccc", style.Border.Default.Color);
            Assert.Equal(BorderStyle.Dashed, style.Border.Top.Style);
            Assert.Null(style.Border.Left);
            Assert.Equal("3px", style.Padding.Left.ToString());
            Assert.Null(style.Padding.Default);
            Assert.Equal("1em", style.Margin.Default.ToString());
            Assert.Equal(7, style.BackgroundImage.ImageId);
            Assert.True(style.BackgroundImage.Shadow);
            Assert.Equal("4px", style.BackgroundImage.Radius.BottomRightVertical.ToString());
            // The CDATA name and the element order must come back unchanged for this exact
            // comparison to hold.
            Assert.Equal(xml, style.ToXml());
        }

        [Fact]
        public void StyleProfile_WrittenAsJson_ReadsBackItsVariablesAndFiles()
        {
            var profile = new StyleProfile("Blue", "A blue theme");
            profile.Variables.Add(new StyleProfileVariable("accent", "#00f", StyleProfileVariableType.Color));
            profile.Files.Add(new CustomFile { Url = "theme.css", Type = CustomFileType.Css });

            // The profile is rebuilt from its own JSON. Its Guid, its name, the variable found by
            // the key accent and the file URL must all match the original.
            var back = new StyleProfile(profile.ToJson(), true);

            Assert.Equal(profile.Guid, back.Guid);
            Assert.Equal("Blue", back.Name);
            Assert.Equal("#00f", back.Variables["accent"].Value);
            Assert.Equal(StyleProfileVariableType.Color, back.Variables["accent"].Type);
            Assert.Equal("theme.css", back.Files[0].Url);
        }

        [Fact]
        public void StyleProfile_SavedAsProjectFileContent_LoadsBackItsFilesAndTheirTypes()
        {
            var profile = new StyleProfile("Blue", "A blue theme");
            profile.Files.Add(new CustomFile { Url = "theme.js", Type = CustomFileType.Js });
            // Save is reached through IProjectFileContent, and only the written text goes to
            // SerializationInfoProvider.Load, which must return a StyleProfile that keeps the Js
            // file type.
            var saved = new StringWriter();
            ((IProjectFileContent)profile).Save(saved);

            StyleProfile back;
            using (var provider = new SerializationInfoProvider())
                back = (StyleProfile)provider.Load(new StringReader(saved.ToString()));

            Assert.Equal("theme.js", Assert.Single(back.Files).Url);
            Assert.Equal(CustomFileType.Js, back.Files[0].Type);
        }
    }
}
