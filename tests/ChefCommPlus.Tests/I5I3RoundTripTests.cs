using ChefCommPlus.BusinessObjects;
using ChefCommPlus.Memento;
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
            Event(recipe, 30, "TOPAIR", 40, "BOTTOMAIR", 50, "WAVE", 60);
            Event(recipe, 70, "TOPAIR", 100, "BOTTOMAIR", 90, "WAVE", 0);

            MenuMemento read = RoundTrip(revision, menu);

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
            Assert.Equal(0, events[2].PercentTime);
        }
    }
}
