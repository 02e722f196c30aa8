using ChefCommPlus.BusinessObjects;
using ChefCommPlus.Measures;
using Xunit;
using static ChefCommPlus.Tests.Fixtures;
using Type = ChefCommPlus.BusinessObjects.OvenRevision.RevisionType;

namespace ChefCommPlus.Tests
{
    public class OvenDataTests
    {
        static Temperature F(int fahrenheit)
        {
            return Temperature.InFahrenheit(fahrenheit);
        }

        [Fact]
        public void NearestPicksTheClosestEntryOfItsOwnTable()
        {
            OvenRevision ngc = Revision("NGC", "NGC");
            // Cook table steps by 25: 337 is nearer 325 (index 2) than 350.
            Assert.Equal(2, ngc.NearestCookTemperatureEntry(F(337)).TableIndex);
            // IR table steps by 50: a tie keeps the first entry, and values off either end clamp.
            Assert.Equal(700, ngc.NearestIRCookTemperatureEntry(F(725)).Fahrenheit);
            Assert.Equal(9, ngc.NearestIRCookTemperatureEntry(F(725)).TableIndex);
            Assert.Equal(300, ngc.NearestIRCookTemperatureEntry(F(0)).Fahrenheit);
            Assert.Equal(1000, ngc.NearestIRCookTemperatureEntry(F(5000)).Fahrenheit);

            // Offsets are signed and their Celsius is a difference, not a conversion.
            TemperatureTableEntry offset = Revision("ENCORE", "ENCORE").NearestTemperatureOffsetTemperatureEntry(F(-12));
            Assert.Equal(-10, offset.Fahrenheit);
            Assert.Equal(4, offset.TableIndex);
            Assert.Equal(-5, offset.Celsius);

            // Profile tables, not the single 450 cook entry, answer profile lookups.
            Assert.Equal(500, Revision("HHC", "Nxt").NearestGasProfileTemperatureEntry(F(510)).Fahrenheit);
            Assert.Equal(350, Revision("HHC", "CT").NearestCounterTopProfileTemperatureEntry(F(0)).Fahrenheit);
            // A revision without the table has no entry.
            Assert.Null(Revision("I5", "I5").NearestIRCookTemperatureEntry(F(500)));
        }

        [Fact]
        public void LowestAndHighestAreTheTableEnds()
        {
            OvenRevision encore = Revision("ENCORE", "ENCORE");
            Assert.Equal(300, encore.LowestCookTemperatureEntry().Fahrenheit);
            Assert.Equal(148, encore.LowestCookTemperatureEntry().Celsius);
            Assert.Equal(550, encore.HighestCookTemperatureEntry().Fahrenheit);
            Assert.Equal(11, encore.HighestCookTemperatureEntry().TableIndex);

            OvenRevision ngc = Revision("NGC", "NGC");
            Assert.Equal(300, ngc.LowestIdleIRTemperatureEntry().Fahrenheit);
            Assert.Equal(1000, ngc.HighestIdleIRTemperatureEntry().Fahrenheit);

            Assert.Null(encore.LowestIdleIRTemperatureEntry());
            Assert.Null(encore.HighestIdleIRTemperatureEntry());
        }

        [Fact]
        public void RevisionIDsMapToTypesThroughNamesAndDescriptions()
        {
            // An alias names the same value as the type it stands for.
            Assert.Equal(Type.Pre4ButtonI5, OvenRevision.GetRevisionType("Multi"));

            // HCCTH is described as DUALNGC; its own name is no revision ID.
            Assert.Equal(Type.HCCTH, OvenRevision.GetRevisionType("DUALNGC"));
            Assert.Equal("DUALNGC", OvenRevision.GetRevisionTypeDescription(Type.DEKA_ITPS));
            Assert.Equal(Type.DEKA_ITPS, OvenRevision.GetRevisionType("DEKA_ITPS"));
            Assert.Equal(Type.Unknown, OvenRevision.GetRevisionType("HCCTH"));

            // The description of an aliased value is its first name; an ID with no type is Unknown.
            Assert.Equal("I3PBLX", OvenRevision.GetRevisionTypeDescription(Type.NUKE));
            Assert.Equal(Type.Unknown, OvenRevision.GetRevisionType("C3-128"));
        }

        [Fact]
        public void UnknownModelAndRevisionIDsGiveNull()
        {
            Assert.Null(OvenModelProvider.Instance.GetOvenModel("I7"));
            Assert.Null(OvenModelProvider.Instance.GetOvenModel("I5").LookupOvenRevision("I3"));
        }
    }
}
