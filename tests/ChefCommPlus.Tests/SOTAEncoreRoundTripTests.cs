/*
 * Round-trips menus through the SOTA, ECO, ENCORE, BULLET and CPW5E84350 revisions. The shared
 * Menu helper writes two cook temperatures and two groups, and gives the second group's second
 * item, Turkey/Club, a 754-second recipe whose two events take their modes from a flat list of
 * type and power pairs. Recipe checks that slot on the read menu and returns it, so each test only
 * adds its own checks: group names, cook modes, a 32-recipe group, instructions and icons chosen
 * by OvenCapability, temperature offsets, the stone flag and refused cook modes.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using ChefCommPlus.BusinessObjects;
using ChefCommPlus.Memento;
using Xunit;
using static ChefCommPlus.Tests.Fixtures;
using Layout = ChefCommPlus.Memento.MenuMemento.MenuMementoType;

namespace ChefCommPlus.Tests
{
    public class SOTAEncoreRoundTripTests
    {
        // Two groups and two cook temperatures; the recipe under test is the second of the second
        // group, so a wrong record size or name stride lands on another slot.
        static MenuMemento Menu(OvenRevision revision, params object[] modes)
        {
            MenuMemento menu = new MenuMemento();
            menu.NewCookTemp(Cook(revision, 475));
            menu.NewCookTemp(Cook(revision, 350));
            // A first group, Pizza, with a one-minute Cheese recipe keeps the tested group from
            // being the first one.
            Item(Item(menu, "Pizza"), "Cheese").NewRecipe().CookTime = 60;
            ItemMemento group = Item(menu, "Subs", "Toasted");
            // Icons are written under art/ but are expected back under icons/ with the same file
            // name.
            group.Icon = "art/subs.png";
            Item(group, "Ham").NewRecipe().CookTime = 90;
            ItemMemento item = Item(group, "Turkey", "Club");
            item.Icon = "art/club.png";
            RecipeMemento recipe = item.NewRecipe();
            recipe.CookTime = 754;
            // modes is passed on unchanged to Event; only the first event gets an instruction,
            // which only the EventMsgs layouts are expected to keep.
            Event(recipe, 40, modes).Instruction = "Turn the pan";
            Event(recipe, 60, modes);
            return menu;
        }

        static TemperatureTableEntry Offset(OvenRevision revision, int fahrenheit)
        {
            // The offset is snapped to the nearest entry of the revision's offset table, so the
            // values used in the tests must be table entries to read back unchanged.
            return revision.NearestTemperatureOffsetTemperatureEntry(Measures.Temperature.InFahrenheit(fahrenheit));
        }

        // The cook modes of an event and their powers, e.g. "AIR60 WAVE20".
        static string Modes(EventMemento evt)
        {
            // Ordering by Type makes the string independent of the order the modes were given:
            // TOPAIR 30, BOTTOMAIR 50, WAVE 70 gives "BOTTOMAIR50 TOPAIR30 WAVE70".
            return string.Join(" ", evt.CookModes.OrderBy(m => m.Type).Select(m => m.Type + m.PercentPower));
        }

        static ItemMemento Recipe(MenuMemento read)
        {
            ItemMemento item = read.Items[1].Items[1];
            Assert.Equal(new[] { "Turkey", "Club" }, item.DisplayNames);
            Assert.Equal(754, item.Recipe.CookTime);
            // Take(3) includes the slot after the two written events, which must read back with
            // percent time 0.
            Assert.Equal(new[] { 40, 60, 0 }, item.Recipe.EventArray.Take(3).Select(e => e.PercentTime));
            Assert.Equal(new[] { 475, 350 }, read.CookTemps.Select(t => t.Fahrenheit));
            return item;
        }

        [Fact]
        public void SotaMenuSurvivesExportAndImport()
        {
            OvenRevision revision = Revision("SOTA", "SOTA");
            MenuMemento menu = Menu(revision, "TOPAIR", 30, "BOTTOMAIR", 50, "WAVE", 70);

            MenuMemento read = RoundTrip(revision, menu);

            // SOTA reads the first group's name back as GROUP, not Pizza, so this test checks for
            // that value.
            Assert.Equal(new[] { "GROUP" }, read.Items[0].DisplayNames);
            Assert.Equal("BOTTOMAIR50 TOPAIR30 WAVE70", Modes(Recipe(read).Recipe.EventArray[0]));
        }

        [Fact]
        public void EcoKeepsASingleAirPowerAndItsGroupNames()
        {
            OvenRevision revision = Revision("ECO", "ECO");
            // One power a cook mode of the model: AIR 60, WAVE 20.
            MenuMemento menu = Menu(revision, revision.OvenModel.OvenCookModes.SelectMany((m, i) => new object[] { m.ID, 60 - 40 * i }).ToArray());

            MenuMemento read = RoundTrip(revision, menu);

            Assert.Equal(new[] { "Subs", "Toasted" }, read.Items[1].DisplayNames);
            Assert.Equal("AIR60 WAVE20", Modes(Recipe(read).Recipe.EventArray[0]));
        }

        [Fact]
        public void Cpw5e84350KeepsThirtyTwoRecipesInOneGroup()
        {
            // Both cook temperatures are 400 below, so only the 32 recipe names and times vary.
            OvenRevision revision = Revision("SOTA", "CPW5E84350");
            MenuMemento menu = new MenuMemento();
            menu.NewCookTemp(Cook(revision, 400));
            menu.NewCookTemp(Cook(revision, 400));
            ItemMemento group = Item(menu, "All");
            for (int r = 0; r < 32; r++)
                Item(group, "Item" + r).NewRecipe().CookTime = 60 + r;

            MenuMemento read = RoundTrip(revision, menu);

            // Assert.Single requires exactly one group; Items[31] is the last of 32 recipes, with
            // time 60 + 31 = 91.
            ItemMemento last = Assert.Single(read.Items).Items[31];
            Assert.Equal(32, read.Items[0].Items.Count);
            Assert.Equal(new[] { "Item31" }, last.DisplayNames);
            Assert.Equal(91, last.Recipe.CookTime);
        }

        // Each layout is told apart by file size, with its own record size and offsets; groupIcons
        // is where the layout's group icon table starts.
        [Theory]
        [InlineData("NACOGZ_48EC1_0", Layout.EventMsgs, 0)]
        [InlineData("NACOGZ_48EC1_0", Layout.Icons, 141824)]
        [InlineData("NACOGZ_48EC1_0", Layout.EventMsgsIcons, 207360)]
        [InlineData("ENCORE", Layout.EventMsgs, 0)]
        [InlineData("ENCORE", Layout.Icons, 141344)]
        [InlineData("ENCORE", Layout.EventMsgsIcons, 190496)]
        public void FeatureLayoutsKeepInstructionsAndIcons(string revisionID, Layout layout, int groupIcons)
        {
            // The ENCORE row uses the ENCORE model; both NACOGZ_48EC1_0 rows use SOTA.
            OvenRevision revision = Revision(revisionID == "ENCORE" ? "ENCORE" : "SOTA", revisionID);
            MenuMemento menu = Menu(revision, "AIR", 60, "WAVE", 20);
            menu.OvenCapability = layout;
            // EventMsgs keeps instructions only, Icons keeps icons only and EventMsgsIcons keeps
            // both.
            bool messages = layout != Layout.Icons;
            bool icons = layout != Layout.EventMsgs;

            // The file is kept so its bytes can be read: at groupIcons + 512 the 14-character path
            // icons/subs.png takes 28 UTF-16 bytes.
            string file = Export(revision, menu, false);
            MenuMemento read = Import(revision, file);

            // The layout read back must match the one set in OvenCapability before export.
            Assert.Equal(layout, read.OvenCapability);
            ItemMemento item = Recipe(read);
            Assert.Equal(messages ? "Turn the pan" : null, item.Recipe.EventArray[0].Instruction);
            Assert.Equal(icons ? "icons/subs.png" : null, read.Items[1].Icon);
            Assert.Equal(icons ? "icons/club.png" : null, item.Icon);
            // A group icon slot holds a 256-character path as UTF-16: the second group's is 512 on.
            if (icons)
                Assert.Equal("icons/subs.png", Encoding.Unicode.GetString(File.ReadAllBytes(file), groupIcons + 512, 28));
        }

        [Fact]
        public void EncoreMenuSurvivesExportAndImport()
        {
            OvenRevision revision = Revision("ENCORE", "ENCORE");
            MenuMemento menu = Menu(revision, "AIR", 60, "WAVE", 20);
            // Offsets of 10 and 25 are added in that order and must read back as 10 and 25 in the
            // same order.
            menu.TemperatureOffsets.Add(Offset(revision, 10));
            menu.TemperatureOffsets.Add(Offset(revision, 25));

            MenuMemento read = RoundTrip(revision, menu);

            Assert.Equal(new[] { "Subs", "Toasted" }, read.Items[1].DisplayNames);
            Assert.Equal("AIR60 WAVE20", Modes(Recipe(read).Recipe.EventArray[0]));
            Assert.Equal(new[] { 10, 25 }, read.TemperatureOffsets.Select(t => t.Fahrenheit));
            // Stone was never set, so ENCORE must read it back as false.
            Assert.False(read.Stone);
        }

        [Fact]
        public void BulletKeepsStoneAndNegativeTemperatureOffsets()
        {
            OvenRevision revision = Revision("BULLET", "BULLET");
            MenuMemento menu = Menu(revision, "AIR", 60, "WAVE", 20);
            // BULLET is expected to keep both the stone flag and negative offsets.
            menu.Stone = true;
            menu.TemperatureOffsets.Add(Offset(revision, -15));
            menu.TemperatureOffsets.Add(Offset(revision, -25));

            MenuMemento read = RoundTrip(revision, menu);

            Recipe(read);
            Assert.True(read.Stone);
            Assert.Equal(new[] { -15, -25 }, read.TemperatureOffsets.Select(t => t.Fahrenheit));
        }

        // IR has its own refusal; any other type than AIR and WAVE falls to the default.
        [Theory]
        [InlineData("IR")]
        [InlineData("TOPAIR")]
        public void EncoreRefusesCookModesOtherThanAirAndWave(string type)
        {
            OvenRevision revision = Revision("ENCORE", "ENCORE");
            // WAVE 20 is accepted, so the failure must come from the second mode, and the message
            // must name that type.
            MenuMemento menu = Menu(revision, "WAVE", 20, type, 50);

            Exception error = Assert.Throws<Exception>(() => RoundTrip(revision, menu));
            Assert.Contains(type, error.Message);
        }
    }
}
