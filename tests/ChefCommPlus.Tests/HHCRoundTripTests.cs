/*
 * Round-trips an HHC conveyor menu through Fixtures.RoundTrip for the CT and Nxt revisions. The
 * test checks one recipe's names, profile temperature, belt speeds and event powers. It also
 * checks that a shorter menu saved after a longer one writes the same bytes as when saved alone.
 */
using System;
using System.Linq;
using ChefCommPlus.BusinessObjects;
using ChefCommPlus.Measures;
using ChefCommPlus.Memento;
using Xunit;
using static ChefCommPlus.Tests.Fixtures;

namespace ChefCommPlus.Tests
{
    public class HHCRoundTripTests
    {
        /// <summary>
        /// The conveyor's one group of eight recipes, each at the given profile temperature.
        /// </summary>
        private static MenuMemento Menu(int profileFahrenheit)
        {
            MenuMemento menu = new MenuMemento();
            ItemMemento group = Item(menu, "Conveyor");
            for (int r = 1; r <= 8; r++)
            {
                RecipeMemento recipe = Item(group, "Pizza " + r).NewRecipe();
                // The middle argument is Celsius by integer division: 475 F gives 443*5/9 = 246
                // and 600 F gives 315.
                recipe.ProfileTemperatureEntry = new TemperatureTableEntry(1, (profileFahrenheit - 32) * 5 / 9, profileFahrenheit);
                recipe.BeltSpeedR = TimeSpan.FromSeconds(100 + r);
                recipe.BeltSpeedF = TimeSpan.FromSeconds(200 + r);
                Event(recipe, 100, "TOPAIR", 40 + r, "BOTTOMAIR", 60 - r);
            }
            return menu;
        }

        [Fact]
        public void HHCMenuSurvivesExportAndImport()
        {
            MenuMemento read = RoundTrip(Revision("HHC", "CT"), Menu(475));

            ItemMemento group = read.Items[0];
            // Only "Conveyor" was written; the import returns the group with a second row,
            // "Recipes".
            Assert.Equal(new[] { "Conveyor", "Recipes" }, group.DisplayNames);
            Assert.Equal(8, group.Items.Count);
            // Index 2 is r = 3, so the expected values below are 103 s, 203 s, and powers 43 and
            // 57.
            ItemMemento pizza = group.Items[2];
            Assert.Equal(new[] { "Pizza 3" }, pizza.DisplayNames);
            Assert.Equal(475, pizza.Recipe.ProfileTemperatureEntry.Fahrenheit);
            Assert.Equal(TimeSpan.FromSeconds(103), pizza.Recipe.BeltSpeedR);
            Assert.Equal(TimeSpan.FromSeconds(203), pizza.Recipe.BeltSpeedF);
            Assert.Equal(new[] { 100, 43, 57 }, new[] { pizza.Recipe.Events[0].PercentTime, Power(pizza.Recipe.Events[0], "TOPAIR"), Power(pizza.Recipe.Events[0], "BOTTOMAIR") });
            // Dropping the eighth recipe shows whether a save after the full menu leaves that
            // slot's old data behind.
            MenuMemento seven = Menu(475);
            seven.Items[0].Items.RemoveAt(7);
            AssertSavedAfter(Revision("HHC", "CT"), Menu(475), seven);
        }

        [Fact]
        public void NxtReadsProfileTemperaturesFromTheGasTable()
        {
            // 600 F is in the gas profile table only; the counter-top table ends at 550 F.
            Assert.Equal(600, RoundTrip(Revision("HHC", "Nxt"), Menu(600)).Items[0].Items[0].Recipe.ProfileTemperatureEntry.Fahrenheit);
            // The CT revision returns 550 F for the 600 F that was written.
            Assert.Equal(550, RoundTrip(Revision("HHC", "CT"), Menu(600)).Items[0].Items[0].Recipe.ProfileTemperatureEntry.Fahrenheit);
        }
    }
}
