/*
 * Decodes an SBK oven data array into a menu memento of 8 groups, each holding 8 recipes of 4
 * quantities. WriteMenuMemento reads the idle IR temperature and the cook temperature index, then
 * the group and recipe names. It then walks processRecipes and processQuantities, filling cook
 * times, IR set points and events from the shared _smartCardArray. verifyData and verifyMenu check
 * that the array plausibly belongs to the selected oven, and the offsets match where
 * SBKOvenEncoder writes its blocks.
 */
using System;
using ChefCommPlus.BusinessObjects;
using ChefCommPlus.Memento;
using ChefCommPlus.Measures;

namespace ChefCommPlus.Device {
    /// <summary> This class implements the conversion of a data byte
    /// array to a menu memento.
    /// 
    /// </summary>
    public class SBKOvenDecoder : BaseOvenDecoder {
        /// <summary>
        /// SBKOvenEncoder places its IR set point block at 10368 with the temperature at offset 2
        /// inside it, which gives 10370.
        /// </summary>
        int _idleIRTempOffset = 10370;

        /// <summary>
        /// Eight groups, 8 recipes per group, and 4 quantity slots read per recipe out of the 8
        /// that the record layout spaces for.
        /// </summary>
        int NUM_RECIPES = 8;
        int NUM_GROUPS = 8;
        int NUM_QUANTITIES = 4;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="revision">The SBK Revision being used</param>
        public SBKOvenDecoder(OvenRevision revision) {
            // 10385 is the second byte of the cook chamber index block at 10384, where the encoder
            // stores the table index minus one; the names follow the 8K recipe area, with group
            // names taking 128 bytes.
            _revision = revision;
            _ovenType = OvenType.SBK;
            _ovenTempIndexOffset = 10385;
            _recipesOffset = 0;
            _groupNamesOffset = 8 * 1024;
            _recipeNamesOffset = 8 * 1024 + 128;
        }

        /// <summary> Sanity check on menu contents. Can throw exception.
        /// This is more tailored than the BaseOvenDecoder method of the same
        /// name.
        /// </summary>
        protected override void verifyMenu(MenuMemento menu) {
            // Only the first quantity of the first recipe of the first group is checked.
            RecipeMemento recipe = menu.Items[0].Items[0].Items[0].Recipe;
            verifyRecipe(recipe);
        }

        protected override void verifyData() {
            base.verifyData();
            int minIdleIR = _revision.LowestIdleIRTemperatureEntry().Fahrenheit;
            int maxIdleIR = _revision.HighestIdleIRTemperatureEntry().Fahrenheit;

            // The idle IR temperature must lie within the revision's idle IR range; otherwise the
            // data is treated as belonging to another oven.
            int idleIRTemp = DecoderUtils.getTemperatureValue(_idleIRTempOffset, _smartCardArray);

            if (idleIRTemp < minIdleIR || idleIRTemp > maxIdleIR) {
                throw new Exception("Unexpected data.  Please verify that the data matches the currently selected oven.");
            }

            //
            // Check the setpoints of the IR temps.  Only the first one is checked.
            //
            int setpoint = getRecipeIRSetPoint(0);
            // Recipe record 0's IR set point is checked against the same idle IR range.
            if (setpoint < minIdleIR || setpoint > maxIdleIR) {
                throw new Exception("Unexpected data.  Please verify that the data matches the currently selected oven.");
            }
        }

        protected override MenuMemento WriteMenuMemento() {
            MenuMemento menu = new MenuMemento();

            int idleIRTemp = DecoderUtils.getTemperatureValue(_idleIRTempOffset, _smartCardArray);
            // The stored value is snapped to the revision's nearest IR cook temperature entry.
            menu.IRIdleTemp = _revision.NearestIRCookTemperatureEntry(Temperature.InFahrenheit(idleIRTemp));

            int index = ByteUtils.getIntFromByte(_smartCardArray[_ovenTempIndexOffset]);
            // The stored byte is used directly as an index into the revision's oven temperature
            // range.
            menu.CookTemp = _revision.OvenSet_TemperatureRange[index];

            // Get Group and Recipe names
            String[] groupNames = DecoderUtils.getNamesArray(NUM_GROUPS, _ovenType, _groupNamesOffset, _smartCardArray);
            // Reads 64 recipe names, stored 8 per group in group order.
            String[] recipeNames = DecoderUtils.getNamesArray(NUM_GROUPS * NUM_RECIPES, _ovenType, _recipeNamesOffset, _smartCardArray);

            int groupCnt = 0;
            foreach (String groupName in groupNames) {
                ItemMemento grpMemento = new ItemMemento();
                grpMemento.Name = groupName;
                grpMemento.DisplayNames = DecoderUtils.BuildDisplayNameList(groupName, _revision);

                // Next process each recipe
                processRecipes(grpMemento, groupCnt, recipeNames);

                menu.Items.Add(grpMemento);
                ++groupCnt;
            }

            return menu;
        }

        /// <summary> Returns the IR set point for the given recipe</summary>
        private int getRecipeIRSetPoint(int recipeCnt) {
            byte[] b = new byte[2];
            // Each record is 16 bytes with the IR set point in bytes 2 and 3, so record 9 reads
            // bytes 146 and 147.
            int i = (recipeCnt * 16) + 2;
            b[0] = _smartCardArray[i++];
            b[1] = _smartCardArray[i];

            int ret = ByteUtils.getIntFromBytes(b);
            return ret;
        }

        private void processRecipes(ItemMemento grpMemento, int grpCnt, String[] recipeNames) {

            // Process each recipe (8) for each group
            for (int cnt = 0; cnt < NUM_RECIPES; cnt++) {
                // Names run group after group, so group 2, recipe 3 uses name 19.
                int index = (grpCnt * NUM_RECIPES) + cnt;

                // Create the recipe level memento
                ItemMemento recipeMemento = new ItemMemento();
                recipeMemento.Name = recipeNames[index];
                recipeMemento.DisplayNames = DecoderUtils.BuildDisplayNameList(recipeNames[index], _revision);

                // Next process the recipe quantities
                processQuantities(recipeMemento, cnt, grpCnt);

                grpMemento.Items.Add(recipeMemento);
            }
        }

        private void processQuantities(ItemMemento recipeMemento, int recipeCnt, int grpCnt) {
            String[] qtyNames = { "qty 1           ", "qty 2           ", "qty 3           ", "qty 4           ", "                ", 
                                  "                ", "                ", "                " };


            // Process each quantity (4) for each recipe
            for (int cnt = 0; cnt < NUM_QUANTITIES; cnt++) {
                // Records are laid out 64 per group and 8 per recipe, and only the first 4 of each
                // 8 are read; group 1, recipe 2, quantity 3 is record 64 + 16 + 3 = 83.
                int index = (recipeCnt * NUM_RECIPES) + cnt + (grpCnt * 64);

                RecipeMemento recipe = new RecipeMemento();
                recipe.Name = qtyNames[cnt];

                // Only these fields have data - the rest are static documentation
                if (cnt < 4) {
                    recipe.CookTime = DecoderUtils.getRecipeTime(index, _recipesOffset, _smartCardArray);

                    int setpoint = getRecipeIRSetPoint(index);
                    recipe.IRCookTemperatureEntry = _revision.NearestIRCookTemperatureEntry(Temperature.InFahrenheit(setpoint));

                    recipe.EventArray = DecoderUtils.getRecipeEvents(index, _recipesOffset, _smartCardArray, _ovenType);
                }

                // Text fields that the SBK data does not carry are set empty rather than left
                // unset.
                recipe.CourseType = "";
                recipe.DishType = "";
                recipe.Description = "";
                recipe.Comments = "";
                recipe.FoodManufacturer = "";
                recipe.FoodProductCode = "";
                recipe.OscRackOn = false;
                recipe.OscRackSelectionOn = false;
                recipe.RecipeFoodSource = "";
                recipe.RecipePrep = "";
                recipe.RecipeProcess = "";
                recipe.Source = "";
                recipe.StartingState = "";
                recipe.VesselID = "";
                recipe.Weight = "";


                // Create the quantity level memento
                ItemMemento qtyMemento = new ItemMemento();
                qtyMemento.Name = qtyNames[cnt];
                // The quantity node uses the padded qty name both as its name and to build its
                // display names.
                qtyMemento.DisplayNames = DecoderUtils.BuildDisplayNameList(qtyMemento.Name, _revision);
                qtyMemento.Recipe = recipe;

                recipeMemento.Items.Add(qtyMemento);
            }
        }
    }
}
