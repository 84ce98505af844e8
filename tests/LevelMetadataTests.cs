/*
 * Tests the level and package metadata types in two ways: a JSON round trip through the LitJson
 * mapper, and their equality and default team rules. Level builds a level from fixed values and
 * takes only the ID, name and team configurations as arguments. It sets Origin and AuthorName
 * after construction, so the round trip can show which fields are written and which are not. The
 * round trip writes a package of two levels to text, reads it back and compares the two field by
 * field.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Carbon.Attributes;
using Carbon.Core.Pipeline;
using LitJson;
using Xunit;

namespace Carbon.Tests
{
    public class LevelMetadataTests
    {
        private static LevelMetadataInfo Level(Suid id, string name, TeamsConfigurationInfo[] teamConfigurations)
        {
            // The hint weight 0.12345 has more decimals than the round trip test expects in the
            // text, which is 0.123.
            return new LevelMetadataInfo(id, false, true, name,
                new DisplayInfo(name, "A level", null, null, null, null, null, null, null, null), Suid.Empty,
                new HintCollectionInfo(new[] { new DisplayInfo("Hint", null, null, null, null, null, null, null, null, null) }, true, 0.12345f),
                null, new[] { new LevelGameModeInfo(Suid.NewSuid(), 2) }, null, 1,
                Suid.Empty, 4, 2, true, new[] { new StartLocationInfo(1, Suid.NewSuid(), "Red") }, teamConfigurations,
                null, null, null, new[] { "bundle" }, 64, 32)
            {
                // Origin and AuthorName are set by initializers, not the constructor. The round
                // trip test expects neither of them in the JSON.
                Origin = ContentOrigin.Downloaded,
                AuthorName = "Author",
            };
        }

        [Fact]
        public void PackageIsWrittenAndReadBack()
        {
            var teams = new[] { new TeamsConfigurationInfo(new[] { new TeamsConfigurationTeamInfo(new[] { 0, 1 }) }) };
            var package = new PackageMetadataInfoV1(Suid.NewSuid(), new List<LevelMetadataInfo>
            {
                Level(Suid.NewSuid(), "First", teams),
                Level(Suid.NewSuid(), "Second", null),
            })
            {
                Origin = ContentOrigin.Staging,
            };

            var text = new StringWriter();
            // The wrapper JsonWriter is used with its default settings, so the output is compact
            // text with no pretty printing or type hints.
            JsonMapper.ToJson(package, new JsonWriter(text));
            string json = text.ToString();
            var read = JsonMapper.ToObject<PackageMetadataInfoV1>(new JsonReader(new StringReader(json)));

            // 0.12345 appears as 0.123, so three decimals are kept. The closing brace right after
            // it shows that Weight is the last property written for the hint collection.
            Assert.Contains("\"Weight\":0.123}", json);
            // Origin is not written, and both the package and every level read back as Bundled,
            // even though Staging and Downloaded were set before writing.
            Assert.DoesNotContain("Origin", json);
            // The name followed by a quote matches the value "Author" but not the key AuthorName,
            // so this checks that the author's name was left out.
            Assert.DoesNotContain("Author\"", json);
            Assert.Equal(package.ID, read.ID);
            Assert.Equal(ContentOrigin.Bundled, read.Origin);
            for (int i = 0; i < 2; ++i)
            {
                LevelMetadataInfo expected = package.Levels[i];
                LevelMetadataInfo actual = read.Levels[i];
                Assert.Equal(expected.ID, actual.ID);
                Assert.Equal(expected.InternalName, actual.InternalName);
                Assert.Equal(expected.DisplayInfo.Description, actual.DisplayInfo.Description);
                // The value read back equals 0.123f rather than 0.12345f, because it was parsed
                // from the rounded text.
                Assert.Equal(0.123f, actual.LevelSpecificHints.Weight);
                Assert.Equal("Hint", actual.LevelSpecificHints.Hints.Single().Name);
                Assert.Equal(expected.GameModes[0].GameModeSuid, actual.GameModes[0].GameModeSuid);
                Assert.Equal(2, actual.GameModes[0].SortOrder);
                Assert.Equal("Red", actual.StartLocations[0].TeamName);
                Assert.Equal(new[] { "bundle" }, actual.PreloadAssetBundles);
                Assert.Equal(64, actual.Width);
                Assert.Equal(ContentOrigin.Bundled, actual.Origin);
                Assert.Null(actual.AuthorName);
            }
            // The nested commander slots survive the round trip. The second level, built with null
            // team configurations, reads back null rather than an empty array.
            Assert.Equal(new[] { 0, 1 }, read.Levels[0].TeamConfigurations[0].Teams[0].CommanderSlots);
            Assert.Null(read.Levels[1].TeamConfigurations);
        }

        [Fact]
        public void LevelsWithTheSameIdAreEqual()
        {
            Suid id = Suid.NewSuid();
            LevelMetadataInfo first = Level(id, "First", null);
            LevelMetadataInfo sameId = Level(id, "Other", null);
            LevelMetadataInfo otherId = Level(Suid.NewSuid(), "First", null);

            // Equality goes by ID alone: levels with the same ID but different names are equal
            // through ==, Equals and hashing.
            Assert.True(first == sameId);
            Assert.True(first.Equals(sameId));
            // The set keeps only one of the two levels, which shows their hash codes agree as
            // well.
            Assert.Single(new HashSet<LevelMetadataInfo> { first, sameId });
            Assert.True(first != otherId);
            Assert.False(first.Equals(otherId));
        }

        [Fact]
        public void DefaultTeamConfigIsTheFirstOrNull()
        {
            var teams = new[] { new TeamsConfigurationInfo(null), new TeamsConfigurationInfo(null) };

            // DefaultTeamConfig returns the first element itself, not a copy, and null for both an
            // empty array and a null one.
            Assert.Same(teams[0], Level(Suid.NewSuid(), "Level", teams).DefaultTeamConfig);
            Assert.Null(Level(Suid.NewSuid(), "Level", new TeamsConfigurationInfo[0]).DefaultTeamConfig);
            Assert.Null(Level(Suid.NewSuid(), "Level", null).DefaultTeamConfig);
        }
    }
}
