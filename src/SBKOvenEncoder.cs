using System;
using System.Collections.Generic;
using ChefCommPlus.BusinessObjects;
using ChefCommPlus.Memento;

namespace ChefCommPlus.Device
{
	/// <summary> This class encodes a menu memento to the 16K data array
	/// used by the SBK ovens.
	/// </summary>
	public class SBKOvenEncoder : OvenMenuEncoder
    {
        private static OvenType OVEN_TYPE = OvenType.SBK;
        
        /// <summary>
        /// The layout must match SBKOvenDecoder: recipes at 0, group names at 8K, recipe names at
        /// 8K+128, then 16-byte blocks at 10368, 10384 and 10400.
        /// </summary>
        private static int RECIPES_ARRAY_SIZE = 8 * 1024;
        private static int GROUP_NAMES_ARRAY_SIZE = 128;
        private static int RECIPE_NAMES_ARRAY_SIZE = 1024;

        private static int MAX_RECIPES = 8;
        private static int MAX_QUANTITIES = 8;
        
		private byte[] _recipesArray;
		private byte[] _groupNamesArray;
		private byte[] _recipeNamesArray;
		private OvenRevision _revision;

		private byte[] _irSetPointArray = new byte[16];
		private byte[] _cookChamberIndexArray = new byte[16];
		private byte[] _cookChamberTempArray = new byte[16];

		private MenuMemento _theMenu = new MenuMemento();
		
		/// <summary> Constructor. </summary>
		public SBKOvenEncoder(OvenRevision revision):base()
		{
            _revision = revision;

			// Initialize the CookModeArray array with all blanks.
			_recipesArray = EncoderUtils.InitializeRecipesArray(RECIPES_ARRAY_SIZE, OVEN_TYPE);

			// Initialize the GroupNamesArray array with all blanks.
			_groupNamesArray = EncoderUtils.InitializeNamesArray(GROUP_NAMES_ARRAY_SIZE, 32);

			// Initialize the RecipeNamesArray array with all blanks.
			_recipeNamesArray = EncoderUtils.InitializeNamesArray(RECIPE_NAMES_ARRAY_SIZE, 32);
		}

        /// <summary> Encodes the specified menu memento to a byte array. </summary>
        public byte[] Encode(MenuMemento menu)
        {
            _theMenu = menu;
            return buildSmartcardArray();
        }

		/// <summary> This method is the main method for processing the
		/// menu data.  It processes the byte arrays for the Recipes and
		/// the Names.
		/// </summary>
		private  void  processMenu()
		{
            // Blank again, so nothing of an earlier menu on this encoder stays.
            _recipesArray = EncoderUtils.InitializeRecipesArray(RECIPES_ARRAY_SIZE, OVEN_TYPE);
            _groupNamesArray = EncoderUtils.InitializeNamesArray(GROUP_NAMES_ARRAY_SIZE, 32);
            _recipeNamesArray = EncoderUtils.InitializeNamesArray(RECIPE_NAMES_ARRAY_SIZE, 32);

            IList<ItemMemento> Groups = _theMenu.Items;

			int numGroups = 0;
            foreach (ItemMemento group in Groups)
			{
				// Process the Group Memento
				processGroup(group, numGroups);
				numGroups++;
			}

			// Now, process the IR set point array
			processIRSetPoint();

			// Now, process the ChamberIndex array
			processCookChamberIndex();

			// Now, process the ChamberTemp array
			processCookChamberTemp();
		}
		
		/// <summary> This method processes the Group menu level </summary>
		/// <param name="group">
		/// </param>
		private  void  processGroup(ItemMemento group, int numGroups)
		{

			// Calculate the number of processed recipes so we can offset our array positions
			int processedRecipes = numGroups * MAX_RECIPES;

			// Process the Group Name
			System.Collections.Generic.List<string> nameElements = group.DisplayNames;
			String nameString = EncoderUtils.BuildDisplayNameString(nameElements, _revision);
            byte[] b = ByteUtils.setStringToAsciiBytesNGC(nameString, 16, 32);

			// Load the Group Name into the proper place in the Group Name array
			b.CopyTo(_groupNamesArray, numGroups * b.Length);

			// Process the recipes 
			int numRecipes = 0;
            IList<ItemMemento> Recipes = group.Items;

            foreach (ItemMemento recipe in Recipes)
			{
				// Calculate proper position in the Recipe arrays for this recipe memento
				int recipeTimePos = numRecipes * MAX_QUANTITIES + (processedRecipes * MAX_QUANTITIES);

				int recipePos = processedRecipes + numRecipes;

				// Process the Recipe Name
				System.Collections.Generic.List<string> recipeElements = recipe.DisplayNames;
                String recipeNameString = EncoderUtils.BuildDisplayNameString(recipeElements, _revision);
                b = ByteUtils.setStringToAsciiBytesNGC(recipeNameString, 16, 32);

				// Load the Recipee Name into the proper place in the Recipe Name array
				b.CopyTo(_recipeNamesArray, recipePos * b.Length);

                // Process the Qty Recipes
                IList<ItemMemento> QtyRecipes = recipe.Items;
                int numQty = 0;

                foreach(ItemMemento qtyRecipe in QtyRecipes)
                {
                    // Process the quantity recipe data
                    byte[] qtyArray = EncoderUtils.processRecipe(qtyRecipe, OVEN_TYPE);

					// Calculate proper position in the Recipe arrays for this quantity memento
					int qtyRecipePos = numQty + recipeTimePos;

					// Load the Qty Recipe data into the proper place in the Master Data Recipe Arrayt
					qtyArray.CopyTo(_recipesArray, qtyRecipePos * qtyArray.Length);
					numQty++;
                }

				numRecipes++;
			}
		}
		
		/// <summary> This method processes the Cook Chamber Index array </summary>
		private void  processCookChamberIndex()
		{

			_cookChamberIndexArray = ByteUtils.populateBuffer(16, 1);
            // TableIndex is stored minus one, so a 1-based table index is kept as 0-based. The
            // decoder uses it as a 0-based index.
            _cookChamberIndexArray[1] = ByteUtils.setOneByte(_theMenu.CookTemp.TableIndex - 1);
		}
		
		/// <summary> This method processes the Cook Chamber Temp array    </summary>
		private  void  processCookChamberTemp()
		{

			_cookChamberTempArray = ByteUtils.populateBuffer(16, 1);
            byte[] bytes = ByteUtils.setNBytes(2, _theMenu.CookTemp.Fahrenheit);
			bytes.CopyTo(_cookChamberTempArray, 9);
		}

		/// <summary> This method processes the Idle IR Temp array    </summary>
		private  void  processIRSetPoint()
		{

			_irSetPointArray = ByteUtils.populateBuffer(16, 1);
            byte[] bytes = ByteUtils.setNBytes(2, _theMenu.IRIdleTemp.Fahrenheit);
			bytes.CopyTo(_irSetPointArray, 2);
		}

		/// <summary> Builds the 16K smartcard data array from the menu. </summary>
		public byte[] buildSmartcardArray()
		{
			// Build Menu Data Array (16K Bytes)
			byte[] dataMemoryArray = ByteUtils.populateBuffer(16 * 1024, 1);

			// Now, process the menu data
			processMenu();

			// Copy the arrays into the menu data array
			_recipesArray.CopyTo(dataMemoryArray, 0);
			_groupNamesArray.CopyTo(dataMemoryArray, 8 * 1024);
			_recipeNamesArray.CopyTo(dataMemoryArray, 8 * 1024 + 128);
			_irSetPointArray.CopyTo(dataMemoryArray, 10368);
			_cookChamberIndexArray.CopyTo(dataMemoryArray, 10384);
			_cookChamberTempArray.CopyTo(dataMemoryArray, 10400);

			return dataMemoryArray;
		}
	}
}
