/*
 * Round-trips HHD and HHS menus through the shared Fixtures helpers. Menu builds one menu per cook
 * temperature and places a four-event recipe deep in the last menu. CheckRecipe then finds it
 * again by position and checks its names, time, events and the cook temperatures. The other tests
 * check that the PAN revisions keep the check-food time and that an image is rejected when read as
 * another revision. The last test checks the 64-byte header that the OvenConnect flag adds ahead
 * of the same image.
 */
using System;
using System.IO;
using System.Linq;
using ChefCommPlus.BusinessObjects;
using ChefCommPlus.Device;
using ChefCommPlus.Memento;
using Xunit;
using static ChefCommPlus.Tests.Fixtures;

namespace ChefCommPlus.Tests
{
    public class HHDHHSRoundTripTests
    {
        /// <summary>
        /// Entry m is menu m's cook temperature; eight entries cover HHD's eight menus, and HHS
        /// uses the first four.
        /// </summary>
        static readonly int[] Temps = { 450, 200, 250, 300, 350, 400, 500, 300 };

        // One cook temperature per menu; the recipe under test sits in the last menu, second
        // group, second slot, so a wrong stride or offset lands on another slot.
        static MenuMemento Menu(OvenRevision revision, int menus)
        {
            MenuMemento menu = new MenuMemento();
            for (int m = 0; m < menus; m++)
            {
                menu.NewCookTemp(Cook(revision, Temps[m]));
                Item(menu, "Menu" + m);
            }
            ItemMemento last = menu.Items[menus - 1];
            // The Breakfst group fills the first slot, so Lunch lands at index 1.
            Item(Item(last, "Breakfst"), "Eggs").NewRecipe().CookTime = 60;
            ItemMemento group = Item(last, "Lunch", "Hot");
            Item(group, "Soup").NewRecipe().CookTime = 90;
            RecipeMemento recipe = Item(group, "Chicken", "Wings").NewRecipe();
            recipe.CookTime = 754;
            // Only the PAN test checks this value.
            recipe.CheckFoodTime = TimeSpan.FromSeconds(605);
            // The four events add up to 100 percent: 20 + 30 + 40 + 10.
            Event(recipe, 20, "TOPAIR", 100);
            Event(recipe, 30, "TOPAIR", 80);
            Event(recipe, 40, "TOPAIR", 60);
            Event(recipe, 10, "TOPAIR", 40);
            return menu;
        }

        static ItemMemento CheckRecipe(MenuMemento read, int menus)
        {
            // Only the first menus temperatures are compared; the read list may be longer.
            Assert.Equal(Temps.Take(menus), read.CookTemps.Take(menus).Select(t => t.Fahrenheit));
            ItemMemento last = read.Items[menus - 1];
            Assert.Equal(new[] { "Menu" + (menus - 1) }, last.DisplayNames);
            Assert.Equal(new[] { "Lunch", "Hot" }, last.Items[1].DisplayNames);
            ItemMemento item = last.Items[1].Items[1];
            Assert.Equal(new[] { "Chicken", "Wings" }, item.DisplayNames);
            Assert.Equal(754, item.Recipe.CookTime);
            EventMemento[] events = item.Recipe.EventArray;
            Assert.Equal(new[] { 20, 30, 40, 10 }, events.Select(e => e.PercentTime));
            Assert.Equal(new[] { 100, 80, 60, 40 }, events.Select(e => Power(e, "TOPAIR")));
            return item;
        }

        [Theory]
        [InlineData("HHD", 8)]
        [InlineData("HHS", 4)]
        public void MenuSurvivesExportAndImport(string model, int menus)
        {
            OvenRevision revision = Revision(model, model);
            MenuMemento read = RoundTrip(revision, Menu(revision, menus));

            Assert.Equal(menus, read.Items.Count);
            CheckRecipe(read, menus);
            // For HHD this saves seven menus after eight and expects the same bytes as seven saved
            // alone.
            AssertSavedAfter(revision, Menu(revision, menus), Menu(revision, menus - 1));
        }

        [Theory]
        [InlineData("HHD_PAN")]
        [InlineData("HHS_PAN")]
        public void PanRevisionsKeepCheckFoodTime(string model)
        {
            OvenRevision revision = Revision(model, model);
            ItemMemento item = CheckRecipe(RoundTrip(revision, Menu(revision, 1)), 1);
            Assert.Equal(TimeSpan.FromSeconds(605), item.Recipe.CheckFoodTime);
        }

        // The first two rows fail on the model mark, the last two on the version byte.
        [Theory]
        [InlineData("HHD", "HHS")]
        [InlineData("HHS", "HHD")]
        [InlineData("HHD", "HHD_PAN")]
        [InlineData("HHS_PAN", "HHS")]
        public void ImageOfAnotherRevisionIsRejected(string written, string reading)
        {
            // Written without the OvenConnect header, so only the model mark and version byte can
            // tell the revisions apart.
            string file = Export(Revision(written, written), Menu(Revision(written, written), 1), false);
            Exception error = Assert.Throws<Exception>(() => Import(Revision(reading, reading), file));
            Assert.Equal("Unexpected data on card.  Please verify that the card matches the currently selected oven.", error.Message);
        }

        [Theory]
        [InlineData("HHD", "Hd")]
        [InlineData("HHS", "Hs")]
        public void OvenConnectExportWritesTheHeaderAheadOfTheImage(string model, string mark)
        {
            OvenRevision revision = Revision(model, model);
            byte[] image = File.ReadAllBytes(Export(revision, Menu(revision, 1), false));
            byte[] linked = File.ReadAllBytes(Export(revision, Menu(revision, 1), true));

            // The header is exactly 64 bytes, and the image follows it unchanged.
            Assert.Equal(image.Length + 64, linked.Length);
            // The first six header bytes are ASCII "Menu" plus the model mark.
            Assert.Equal("Menu" + mark, System.Text.Encoding.ASCII.GetString(linked, 0, 6));
            // Byte 23 balances the image's byte sum: if the image sums to 0x37 mod 256, byte 23 is
            // 0xC9.
            Assert.Equal(0, (linked[23] + image.Sum(b => b)) % 256);
            // The header's own 64 bytes also sum to 0 mod 256.
            Assert.Equal(0, linked.Take(64).Sum(b => b) % 256);
            Assert.Equal(image, linked.Skip(64));
            string body = ScratchFile("body.bin");
            // With the header stripped, the rest is a plain image the OpenSave import can read.
            File.WriteAllBytes(body, linked[64..]);
            CheckRecipe(Import(revision, body), 1);
        }
    }
}
