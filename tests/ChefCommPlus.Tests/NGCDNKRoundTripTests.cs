/*
 * Round-trips menus through the NGC, DNK and SBK layouts and checks what comes back. Each test
 * builds a MenuMemento with Menu or SBKMenu, passes it through the Fixtures Export and Import or
 * RoundTrip helpers for one OvenRevision, and compares the read menu field by field. One test also
 * reads a raw byte of the exported file. The rejection test expects the write and read cycle to
 * throw, with a fixed message prefix, when an idle IR temperature lies outside the range the
 * revision accepts.
 */
using System;
using System.IO;
using System.Linq;
using ChefCommPlus.BusinessObjects;
using ChefCommPlus.Measures;
using ChefCommPlus.Memento;
using Xunit;
using static ChefCommPlus.Tests.Fixtures;

namespace ChefCommPlus.Tests
{
    public class NGCDNKRoundTripTests
    {
        /// <summary>
        /// A group of recipes named R1, R2, ... with cook time 60 s more each and an IR set point.
        /// </summary>
        private static MenuMemento Menu(OvenRevision revision, int recipes)
        {
            MenuMemento menu = new MenuMemento();
            menu.CookTemp = Cook(revision, 425);
            menu.IRIdleTemp = IR(revision, 600);
            ItemMemento group = Item(menu, "Subs", "Hot");
            for (int r = 1; r <= recipes; r++)
            {
                RecipeMemento recipe = Item(group, "R" + r).NewRecipe();
                // Gives each recipe its own time, R1 65, R2 125 and R16 965, none a whole minute,
                // so reading from the wrong slot shows up as a wrong value.
                recipe.CookTime = 60 * r + 5;
                recipe.IRCookTemperatureEntry = IR(revision, 700);
                // Two events per recipe: at 25% WAVE 30 and AIR 100, at 75% WAVE 90 and AIR 0, so
                // a zero power is round-tripped as well.
                Event(recipe, 25, "WAVE", 30, "AIR", 100);
                Event(recipe, 75, "WAVE", 90, "AIR", 0);
            }
            return menu;
        }

        [Fact]
        public void NGCMenuSurvivesExportAndImport()
        {
            OvenRevision revision = Revision("NGC", "NGC");

            // Export returns the path of the written file, which is both imported and read as raw
            // bytes below.
            string file = Export(revision, Menu(revision, 2), false);
            MenuMemento read = Import(revision, file);

            // The card-present block at 0x1FF0 carries 0x5A in its byte 13.
            Assert.Equal(0x5A, File.ReadAllBytes(file)[0x1FF0 + 13]);
            // bare holds only the two temperatures read back; AssertSavedAfter gets the full
            // two-recipe menu first and this temperature-only menu second.
            MenuMemento bare = new MenuMemento();
            bare.CookTemp = read.CookTemp;
            bare.IRIdleTemp = read.IRIdleTemp;
            AssertSavedAfter(revision, Menu(revision, 2), bare);
            Assert.Equal(425, read.CookTemp.Fahrenheit);
            Assert.Equal(600, read.IRIdleTemp.Fahrenheit);
            Assert.Equal(new[] { "Subs", "Hot" }, read.Items[0].DisplayNames);
            // Items[0] is the Subs/Hot group, and its Items[1] is the second recipe, R2, whose
            // time is 60 * 2 + 5 = 125.
            ItemMemento item = read.Items[0].Items[1];
            Assert.Equal(new[] { "R2" }, item.DisplayNames);
            Assert.Equal(125, item.Recipe.CookTime);
            Assert.Equal(700, item.Recipe.IRCookTemperatureEntry.Fahrenheit);
            // Take(2) flattens the two events into percent time, WAVE power and AIR power each, in
            // the order the Event calls in Menu wrote them.
            Assert.Equal(new[] { 25, 30, 100, 75, 90, 0 }, item.Recipe.Events.Take(2).SelectMany(e => new[] { e.PercentTime, Power(e, "WAVE"), Power(e, "AIR") }));
        }

        [Fact]
        public void DNKDoubleDeckKeepsSixteenRecipesAGroup()
        {
            // Both double-deck revision IDs run the same menu and the same checks.
            foreach (string revisionID in new[] { "HCTCDNK", "HCSGWDNK" })
            {
                OvenRevision revision = Revision("DNK", revisionID);
                MenuMemento menu = Menu(revision, 16);
                // Sixteen recipes fill the first group and an empty group named Second follows it,
                // so a sixteenth recipe spilling into the next group would show up in Items[1].
                Item(menu, "Second");

                MenuMemento read = RoundTrip(revision, menu);

                Assert.Equal(16, read.Items[0].Items.Count);
                Assert.Equal(new[] { "R16" }, read.Items[0].Items[15].DisplayNames);
                // The last recipe, r = 16, has 16 * 60 + 5 = 965 seconds.
                Assert.Equal(16 * 60 + 5, read.Items[0].Items[15].Recipe.CookTime);
                Assert.Equal(new[] { "Second" }, read.Items[1].DisplayNames);
                Assert.Equal(425, read.CookTemp.Fahrenheit);
            }
        }

        [Fact]
        public void DualTemperatureRevisionKeepsTwoCookAndIdleTemperatures()
        {
            OvenRevision revision = Revision("NGC", "DUALNGC");
            MenuMemento menu = Menu(revision, 1);
            // These add a second cook and a second idle entry after the 425 and 600 that Menu set,
            // and CookTemps and IRIdleTemps must read back in that order.
            menu.NewCookTemp(Cook(revision, 350));
            menu.NewIRIdleTemp(IR(revision, 900));

            MenuMemento read = RoundTrip(revision, menu);

            Assert.Equal(new[] { 425, 350 }, read.CookTemps.Select(t => t.Fahrenheit));
            Assert.Equal(new[] { 600, 900 }, read.IRIdleTemps.Select(t => t.Fahrenheit));
            Assert.Equal(new[] { "R1" }, read.Items[0].Items[0].DisplayNames);
        }

        [Fact]
        public void IdleIRTemperaturesOutsideTheRangeAreRejected()
        {
            OvenRevision revision = Revision("NGC", "NGC");
            MenuMemento menu = Menu(revision, 1);
            // 200 °F is below 300, the lowest idle IR entry of the NGC table, so the write and
            // read cycle must fail.
            menu.IRIdleTemp = new TemperatureTableEntry(1, 93, 200);
            Assert.StartsWith("Unexpected data on card.", Assert.Throws<Exception>(() => RoundTrip(revision, menu)).Message);

            // An IR set point of 0 is written as 1000, which is in range.
            menu = Menu(revision, 1);
            menu.Items[0].Items[0].Recipe.IRCookTemperatureEntry = new TemperatureTableEntry(1, -17, 0);
            Assert.Equal(1000, RoundTrip(revision, menu).Items[0].Items[0].Recipe.IRCookTemperatureEntry.Fahrenheit);

            // The dual-temperature revision keeps its first idle temperature after two index bytes.
            OvenRevision dual = Revision("NGC", "DUALNGC");
            menu = Menu(dual, 1);
            menu.IRIdleTemp = new TemperatureTableEntry(1, 93, 200);
            // The added second entries are valid, so the failure has to come from the out-of-range
            // first idle entry.
            menu.NewCookTemp(Cook(dual, 350));
            menu.NewIRIdleTemp(IR(dual, 900));
            Assert.StartsWith("Unexpected data on card.", Assert.Throws<Exception>(() => RoundTrip(dual, menu)).Message);

            OvenRevision sbk = Revision("NGC", "SBK");
            menu = SBKMenu(sbk);
            // 1050 °F is 50 above the 1000 top of the table; SBK reports this with its own prefix,
            // without "on card".
            menu.IRIdleTemp = new TemperatureTableEntry(1, 537, 1000 + 50);
            Assert.StartsWith("Unexpected data.", Assert.Throws<Exception>(() => RoundTrip(sbk, menu)).Message);
        }

        /// <summary>
        /// Two groups; the second group's first recipe has four quantities.
        /// </summary>
        private static MenuMemento SBKMenu(OvenRevision revision)
        {
            MenuMemento menu = new MenuMemento();
            menu.CookTemp = Cook(revision, 500);
            menu.IRIdleTemp = IR(revision, 450);
            foreach (string name in new[] { "Burger", "Fries" })
            {
                // Each group holds one recipe named after it, Burger1 and Fries1, and each of
                // those holds four quantity items with their own recipe.
                ItemMemento recipe = Item(Item(menu, name), name + "1");
                for (int q = 1; q <= 4; q++)
                {
                    RecipeMemento quantity = Item(recipe, "qty " + q).NewRecipe();
                    // Quantity q gets cook time 30q, IR cook temperature 300 + 100q and WAVE power
                    // 10q, so q = 4 gives 120 s, 700 °F and WAVE 40.
                    quantity.CookTime = 30 * q;
                    quantity.IRCookTemperatureEntry = IR(revision, 300 + 100 * q);
                    Event(quantity, 100, "WAVE", 10 * q, "AIR", 50);
                }
            }
            return menu;
        }

        [Fact]
        public void SBKMenuKeepsFourQuantitiesARecipe()
        {
            OvenRevision revision = Revision("NGC", "SBK");
            // longer adds a third group, Shakes, with one item; AssertSavedAfter gets this longer
            // menu first and the plain two-group menu second.
            MenuMemento longer = SBKMenu(revision);
            Item(Item(longer, "Shakes"), "Vanilla");
            AssertSavedAfter(revision, longer, SBKMenu(revision));

            MenuMemento read = RoundTrip(revision, SBKMenu(revision));

            Assert.Equal(500, read.CookTemp.Fahrenheit);
            Assert.Equal(450, read.IRIdleTemp.Fahrenheit);
            Assert.Equal(new[] { "Fries" }, read.Items[1].DisplayNames);
            ItemMemento recipe = read.Items[1].Items[0];
            Assert.Equal(new[] { "Fries1" }, recipe.DisplayNames);
            Assert.Equal(4, recipe.Items.Count);
            // The four quantities of Fries1 must come back in order with their own times, IR
            // temperatures and WAVE powers.
            Assert.Equal(new[] { 30, 60, 90, 120 }, recipe.Items.Select(q => q.Recipe.CookTime));
            Assert.Equal(new[] { 400, 500, 600, 700 }, recipe.Items.Select(q => q.Recipe.IRCookTemperatureEntry.Fahrenheit));
            Assert.Equal(new[] { 10, 20, 30, 40 }, recipe.Items.Select(q => Power(q.Recipe.Events[0], "WAVE")));
            Assert.Equal(50, Power(recipe.Items[3].Recipe.Events[0], "AIR"));
        }
    }
}
