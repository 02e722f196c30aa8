/*
 * Round-trips I5 and I3 menus through the shared Fixtures helpers. The tests cover the I5 32 KB
 * card with its trailing CRC, the four-temperature 16 KB Pre4ButtonI5 layout, I3 in plain,
 * event-message-and-icon and PBLX layouts, and the OvenConnect header. Each test builds a
 * MenuMemento, writes it with Export or RoundTrip, and then checks the read result by position
 * and, in some tests, the raw bytes. Some tests also check that saving after a larger menu leaves
 * no old data behind, and how an out-of-range cook temperature is handled.
 */
using System;
using System.IO;
using System.Linq;
using ChefCommPlus.BusinessObjects;
using ChefCommPlus.Device;
using ChefCommPlus.Memento;
using ChefCommPlus.Utilities;
using Xunit;
using static ChefCommPlus.Tests.Fixtures;

namespace ChefCommPlus.Tests
{
    public class I5I3RoundTripTests
    {
        [Fact]
        public void I5MenuSurvivesExportAndImport()
        {
            OvenRevision revision = Revision("I5", "I5");
            MenuMemento menu = new MenuMemento();
            menu.CookTemp = Cook(revision, 475);
            ItemMemento group = Item(Item(menu, "Pizza", "Large"), "Pepperon", "i");
            RecipeMemento recipe = group.NewRecipe();
            recipe.CookTime = 150;
            // The two events take 30 and 70 percent, and the second sets WAVE to 0.
            Event(recipe, 30, "TOPAIR", 40, "BOTTOMAIR", 50, "WAVE", 60);
            Event(recipe, 70, "TOPAIR", 100, "BOTTOMAIR", 90, "WAVE", 0);

            string file = Export(revision, menu, false);
            MenuMemento read = Import(revision, file);

            // The CRC in the last two bytes covers the card as written, filler included.
            byte[] image = File.ReadAllBytes(file);
            // The CRC is CRC-16/XMODEM over bytes 0 to 32765, stored high byte first in bytes
            // 32766 and 32767.
            CRCTool crc = new CRCTool();
            crc.Init(CRCTool.CRCCode.CRC16_XMODEM);
            Assert.Equal((int)crc.crctablefast(image.Take(32766).ToArray()), image[32766] << 8 | image[32767]);

            Assert.Equal(475, read.CookTemp.Fahrenheit);
            Assert.Equal(new[] { "Pizza", "Large" }, read.Items[0].DisplayNames);
            ItemMemento item = read.Items[0].Items[0];
            Assert.Equal(new[] { "Pepperon", "i" }, item.DisplayNames);
            Assert.Equal(150, item.Recipe.CookTime);
            EventMemento[] events = item.Recipe.EventArray;
            Assert.Equal(30, events[0].PercentTime);
            Assert.Equal(40, Power(events[0], "TOPAIR"));
            Assert.Equal(50, Power(events[0], "BOTTOMAIR"));
            Assert.Equal(60, Power(events[0], "WAVE"));
            Assert.Equal(70, events[1].PercentTime);
            Assert.Equal(90, Power(events[1], "BOTTOMAIR"));
            // The read recipe has a third event slot even though only two were written; unused
            // slots come back as 0 percent.
            Assert.Equal(0, events[2].PercentTime);
            // A menu with the same temperature and no items, saved after the full menu, must match
            // a save of it alone, so no old group survives.
            MenuMemento bare = new MenuMemento();
            bare.CookTemp = read.CookTemp;
            AssertSavedAfter(revision, menu, bare);
        }
    
        [Fact]
        public void I3MenuSurvivesExportAndImport()
        {
            OvenRevision revision = Revision("I3", "I3");
            MenuMemento menu = new MenuMemento();
            foreach (int fahrenheit in new[] { 300, 350, 400, 525 })
                menu.NewCookTemp(Cook(revision, fahrenheit));
            // The group name is split over two rows, "Breakfas" and "t", and comes back in the
            // same two rows.
            Event(Item(Item(menu, "Breakfas", "t"), "Bagel").NewRecipe(), 100, "WAVE", 50);
            ItemMemento group = Item(menu, "Lunch");
            // The empty Soup recipe takes slot 0, so Panini must come back at index 1.
            Item(group, "Soup").NewRecipe();
            RecipeMemento recipe = Item(group, "Panini").NewRecipe();
            recipe.CookTime = 95;
            Event(recipe, 100, "TOPAIR", 20, "BOTTOMAIR", 30, "WAVE", 100);

            MenuMemento read = RoundTrip(revision, menu);

            Assert.Equal(new[] { 300, 350, 400, 525 }, read.CookTemps.Select(t => t.Fahrenheit));
            Assert.Equal(new[] { "Breakfas", "t" }, read.Items[0].DisplayNames);
            Assert.Equal(new[] { "Panini" }, read.Items[1].Items[1].DisplayNames);
            RecipeMemento panini = read.Items[1].Items[1].Recipe;
            Assert.Equal(95, panini.CookTime);
            Assert.Equal(new[] { 100, 20, 30, 100 }, new[] { panini.Events[0].PercentTime, Power(panini.Events[0], "TOPAIR"), Power(panini.Events[0], "BOTTOMAIR"), Power(panini.Events[0], "WAVE") });
        }

        [Fact]
        public void I5SixteenKilobyteLayoutKeepsFourCookTemperatures()
        {
            // Unlike the I5 revision, which takes one CookTemp, this revision reads back four cook
            // temperatures.
            OvenRevision revision = Revision("I5", "Pre4ButtonI5");
            MenuMemento menu = new MenuMemento();
            foreach (int fahrenheit in new[] { 325, 375, 425, 500 })
                menu.NewCookTemp(Cook(revision, fahrenheit));
            RecipeMemento recipe = Item(Item(menu, "Wings"), "Hot").NewRecipe();
            recipe.CookTime = 61;
            Event(recipe, 100, "WAVE", 70);

            MenuMemento read = RoundTrip(revision, menu);

            Assert.Equal(new[] { 325, 375, 425, 500 }, read.CookTemps.Select(t => t.Fahrenheit));
            Assert.Equal(new[] { "Hot" }, read.Items[0].Items[0].DisplayNames);
            Assert.Equal(61, read.Items[0].Items[0].Recipe.CookTime);
            Assert.Equal(70, Power(read.Items[0].Items[0].Recipe.Events[0], "WAVE"));
        }

        [Fact]
        public void I3EventMessageAndIconLayoutKeepsInstructionsAndIcons()
        {
            OvenRevision revision = Revision("I3", "I3");
            MenuMemento menu = new MenuMemento();
            menu.OvenCapability = MenuMemento.MenuMementoType.EventMsgsIcons;
            foreach (int fahrenheit in new[] { 300, 350, 400, 450 })
                menu.NewCookTemp(Cook(revision, fahrenheit));
            ItemMemento group = Item(menu, "Pizza");
            // Only the file name of each icon path survives; on reading it is prefixed with
            // "icons/" whatever the folder, as the asserts below show.
            group.Icon = "/menus/pizza.png";
            ItemMemento item = Item(group, "Cheese");
            item.Icon = "/home/chef/cheese.png";
            RecipeMemento recipe = item.NewRecipe();
            recipe.CookTime = 200;
            Event(recipe, 50, "TOPAIR", 10).Instruction = "Add cheese";
            Event(recipe, 50, "WAVE", 90).Instruction = "Turn the pizza over";
            Item(menu, "Subs").Icon = "/menus/subs.png";

            string file = Export(revision, menu, false);
            MenuMemento read = Import(revision, file);

            Assert.Equal(MenuMemento.MenuMementoType.EventMsgsIcons, read.OvenCapability);
            Assert.Equal("icons/pizza.png", read.Items[0].Icon);
            // Group icons take 512-byte slots from 162448.
            Assert.Equal("icons/subs.png", read.Items[1].Icon);
            // The icon is stored as UTF-16 little-endian, so its 14 characters take 28 bytes in
            // the second slot.
            Assert.Equal("icons/subs.png", System.Text.Encoding.Unicode.GetString(File.ReadAllBytes(file), 162448 + 512, 28));
            ItemMemento cheese = read.Items[0].Items[0];
            Assert.Equal("icons/cheese.png", cheese.Icon);
            Assert.Equal(200, cheese.Recipe.CookTime);
            // Only the first two events carry instructions, so only they are compared.
            Assert.Equal(new[] { "Add cheese", "Turn the pizza over" }, cheese.Recipe.Events.Take(2).Select(e => e.Instruction));
            Assert.Equal(90, Power(cheese.Recipe.Events[1], "WAVE"));
        }

        [Fact]
        public void I3PblxMenuKeepsItsTopGroups()
        {
            OvenRevision revision = Revision("I3", "I3PBLX");
            MenuMemento menu = new MenuMemento();
            foreach (int fahrenheit in new[] { 300, 350, 400, 450 })
                menu.NewCookTemp(Cook(revision, fahrenheit));
            // The empty Lunch group keeps Dinner at index 1 among the top groups, which read back
            // as a third level of nesting.
            Item(menu, "Lunch");
            ItemMemento group = Item(Item(menu, "Dinner"), "Fish");
            RecipeMemento recipe = Item(group, "Salmon").NewRecipe();
            recipe.CookTime = 300;
            Event(recipe, 100, "BOTTOMAIR", 60);

            MenuMemento read = RoundTrip(revision, menu);

            Assert.Equal(new[] { "Dinner" }, read.Items[1].DisplayNames);
            Assert.Equal(new[] { "Fish" }, read.Items[1].Items[0].DisplayNames);
            ItemMemento salmon = read.Items[1].Items[0].Items[0];
            Assert.Equal(new[] { "Salmon" }, salmon.DisplayNames);
            Assert.Equal(300, salmon.Recipe.CookTime);
            Assert.Equal(60, Power(salmon.Recipe.Events[0], "BOTTOMAIR"));
        }

        [Fact]
        public void OvenConnectExportPutsTheHeaderAheadOfTheImage()
        {
            // An I3-PBLX export, laid out otherwise, comes first: later exports keep their own
            // sizes.
            MenuMemento pblx = new MenuMemento();
            Item(Item(Item(pblx, "Top"), "Group"), "Recipe").NewRecipe();
            // Its output is thrown away; it only comes first so the I5 and I3 exports that follow
            // run afterwards.
            Export(Revision("I3", "I3PBLX"), pblx, true);

            foreach (OvenRevision revision in new[] { Revision("I5", "I5"), Revision("I3", "I3") })
            {
                MenuMemento menu = new MenuMemento();
                menu.NewCookTemp(Cook(revision, 400));
                Item(Item(menu, "Bagels"), "Plain").NewRecipe().CookTime = 30;

                // The same menu is written once plain and once with the OvenConnect flag.
                byte[] image = File.ReadAllBytes(Export(revision, menu, false)), file = File.ReadAllBytes(Export(revision, menu, true));

                Assert.Equal(image.Length + 64, file.Length);
                // The model ID here is two characters, so "Menu" plus the ID fills the six bytes,
                // for example "MenuI5".
                Assert.Equal("Menu" + revision.OvenModel.OvenModelID, System.Text.Encoding.ASCII.GetString(file, 0, 6));
                Assert.Equal(0, (image.Sum(b => b) + file[23]) % 256);
                Assert.Equal(0, file.Take(64).Sum(b => b) % 256);
                // Only the first 6800 bytes after the header are compared with the plain image.
                Assert.Equal(image.Take(6800), file.Skip(64).Take(6800));
            }
        }

        [Fact]
        public void AnOutOfRangeSetPointIsReplacedOnI5AndRejectedOnI3()
        {
            // 700 F with Celsius 371 and index 11.
            TemperatureTableEntry tooHot = new TemperatureTableEntry(11, 371, 700);
            MenuMemento i5 = new MenuMemento();
            i5.CookTemp = tooHot;
            Item(Item(i5, "Group"), "Recipe").NewRecipe();
            // I5 writes the round trip with 300 F in place of the 700 F it was given.
            Assert.Equal(300, RoundTrip(Revision("I5", "I5"), i5).CookTemp.Fahrenheit);

            MenuMemento i3 = new MenuMemento();
            i3.NewCookTemp(tooHot);
            Item(Item(i3, "Group"), "Recipe").NewRecipe();
            // The whole round trip sits in the lambda, so this holds whether export or import
            // throws.
            Exception error = Assert.Throws<Exception>(() => RoundTrip(Revision("I3", "I3"), i3));
            Assert.StartsWith("Unexpected data on card.", error.Message);
        }
    }
}
