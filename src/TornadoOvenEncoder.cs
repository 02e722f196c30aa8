/*
 * Encodes a menu memento into one smartcard byte image for a Tornado oven. Encode stores the menu
 * and calls buildSmartcardArray, which runs processMenu to refill every section array from that
 * menu and then copies each section to a fixed offset. The revision type picks the section sizes,
 * the recipe slots per group and the image layout: HCTCDNK and HCSGWDNK use the larger double-deck
 * layout, and HCCTH adds a dual-temperature block. The section arrays are instance fields reused
 * by every call.
 */
using ChefCommPlus.BusinessObjects;
using ChefCommPlus.Memento;
using ChefCommPlus.Utilities;
using System;
using System.Collections.Generic;


namespace ChefCommPlus.Device
{
  public class TornadoOvenEncoder : OvenMenuEncoder
  {
    /// <summary>
    /// Stays SMALL except for HCSGWDNK, where the constructor switches it to LARGE; it is passed to
    /// every recipe encoding and every blank recipes array.
    /// </summary>
    private OvenType OVEN_TYPE = OvenType.SMALL;
    private static int RECIPES_ARRAY_SIZE = 2048;
    private static int GROUP_NAMES_ARRAY_SIZE = 256;
    private static int RECIPE_NAMES_ARRAY_SIZE = 2048;
    /// <summary>
    /// Recipe slots per group in the standard layout; MAX_DNK_RECIPES is the double-deck count. A
    /// group's first recipe index is its position times this count.
    /// </summary>
    private static int MAX_RECIPES = 8;
    private static int MAX_DNK_RECIPES = 16;
    private static int DNK_RECIPES_ARRAY_SIZE = 4096;
    private static int DNK_RECIPE_NAMES_ARRAY_SIZE = 4096;
    private byte[] _recipesArray;
    private byte[] _groupNamesArray;
    private byte[] _recipeNamesArray;
    private byte[] _defaultTempIndexArray = new byte[288];
    private byte[] _irSetPointArray;
    private byte[] _idleIRTempArray = new byte[16];
    private byte[] _cardPresentArray = new byte[16];
    private byte[] _ovenSetPointandIRSetPointArray = new byte[6];
    private MenuMemento _menu = new MenuMemento();
    private OvenRevision _revision;
    private OvenRevision.RevisionType _revisionType;

    /// <summary>
    /// Double-deck revisions get 4096-byte recipe and recipe-name arrays and a 512-byte IR array;
    /// the others get 2048, 2048 and 256. processMenu rebuilds the recipes array with the current
    /// OVEN_TYPE before encoding.
    /// </summary>
    public TornadoOvenEncoder(OvenRevision revision)
    {
      _revision = revision;
      _revisionType = OvenRevision.GetRevisionType(_revision.RevisionID);
      _groupNamesArray = EncoderUtils.InitializeNamesArray(GROUP_NAMES_ARRAY_SIZE, 32);
      if ((OvenRevision.GetRevisionType(_revision.RevisionID) == OvenRevision.RevisionType.HCTCDNK)
        || (OvenRevision.GetRevisionType(_revision.RevisionID) == OvenRevision.RevisionType.HCSGWDNK))
      {
        _irSetPointArray = new byte[512];
        _recipesArray = EncoderUtils.InitializeRecipesArray(DNK_RECIPES_ARRAY_SIZE, OVEN_TYPE);
        _recipeNamesArray = EncoderUtils.InitializeNamesArray(DNK_RECIPE_NAMES_ARRAY_SIZE, 32);
        if (OvenRevision.GetRevisionType(_revision.RevisionID) == OvenRevision.RevisionType.HCSGWDNK)
        {
          OVEN_TYPE = OvenType.LARGE;
        }
      }
      else
      {
        _irSetPointArray = new byte[256];
        _recipesArray = EncoderUtils.InitializeRecipesArray(RECIPES_ARRAY_SIZE, OVEN_TYPE);
        _recipeNamesArray = EncoderUtils.InitializeNamesArray(RECIPE_NAMES_ARRAY_SIZE, 32);
      }
    }

    /// <summary>
    /// Overwrites the stored menu and every section array left by an earlier call.
    /// </summary>
    public byte[] Encode(MenuMemento menu)
    {
      _menu = menu;
      return buildSmartcardArray();
    }

    /*
     * Loop through each group one at a time to populate the arrays for
     * recipe, recipe names, group names, oven temp index
     * and ir set point
     */
    private void processMenu()
    {
      // Blank again, so nothing of an earlier menu on this encoder stays.
      _recipesArray = EncoderUtils.InitializeRecipesArray(_recipesArray.Length, OVEN_TYPE);
      _groupNamesArray = EncoderUtils.InitializeNamesArray(_groupNamesArray.Length, 32);
      _recipeNamesArray = EncoderUtils.InitializeNamesArray(_recipeNamesArray.Length, 32);
      _irSetPointArray = new byte[_irSetPointArray.Length];
      // Groups are encoded in list order, each using its zero-based position as its slot. An empty
      // list leaves the group sections blank but still builds the temperature and card-present
      // sections.
      IList<ItemMemento> groups = _menu.Items;
      int numGroups = 0;
      foreach (ItemMemento group in groups) {
        processGroup(group, numGroups);
        numGroups++;
      }
      processOvenTempIndex();
      processCardPresentTest();
      if (_revisionType == OvenRevision.RevisionType.HCCTH)
         processNGCDualTemps();
      processIdleIRAndCookTemp();
    }

    /// <summary>
    /// Example, standard layout: the fourth recipe (numRecipes 3) of group 2 gets index 3 + 2*8 =
    /// 19 and is copied at 19 times the encoded recipe length. More recipes than the slot count
    /// spill into the next group's slots and overrun irSetPointPerRecipe, where CopyTo throws
    /// ArgumentException.
    /// </summary>
    private void processGroup(ItemMemento group, int numGroups)
    {
      int offset;
      byte[] irSetPointPerRecipe;
      if ((OvenRevision.GetRevisionType(_revision.RevisionID) == OvenRevision.RevisionType.HCTCDNK)
        || (OvenRevision.GetRevisionType(_revision.RevisionID) == OvenRevision.RevisionType.HCSGWDNK))
      {
        offset = numGroups * MAX_DNK_RECIPES;
        // Two bytes per recipe slot: 16 slots need 32 bytes, 8 slots need 16.
        irSetPointPerRecipe = ByteUtils.populateBuffer(32, 0);
      }
      else
      {
        offset = numGroups * MAX_RECIPES;
        irSetPointPerRecipe = ByteUtils.populateBuffer(16, 0);
      }
      List<String> groupDispNames = group.DisplayNames;
      String englishDispName = EncoderUtils.BuildDisplayNameString(groupDispNames, _revision);
      byte[] nameArray = ByteUtils.setStringToAsciiBytesNGC(englishDispName, 16, 32);
      nameArray.CopyTo(_groupNamesArray, numGroups * nameArray.Length);

      int numRecipes = 0;
      IList<ItemMemento> recipes = group.Items;
      foreach (ItemMemento recipe in recipes) {
        byte[] recipeArray = EncoderUtils.processRecipe(recipe, OVEN_TYPE);

        List<String> disp = recipe.DisplayNames;
        String dispName = EncoderUtils.BuildDisplayNameString(disp, _revision);
        byte[] recipeNames = ByteUtils.setStringToAsciiBytesNGC(dispName, 16, 32);

        int index = numRecipes + offset;
        recipeArray.CopyTo(_recipesArray, index * recipeArray.Length);
        recipeNames.CopyTo(_recipeNamesArray, index * recipeNames.Length);
        int intTemp = recipe.Recipe.IRCookTemperatureEntry.Fahrenheit;
        if (intTemp == 0)
        {
          intTemp = 1000;
        }
        byte[] irSetPoint = ByteUtils.setNBytes(2, intTemp);
        irSetPoint.CopyTo(irSetPointPerRecipe, numRecipes*irSetPoint.Length);
        numRecipes++;
      }
      // Each group's block is 16 or 32 bytes, so the 256- or 512-byte array holds 16 groups.
      irSetPointPerRecipe.CopyTo(_irSetPointArray, numGroups*irSetPointPerRecipe.Length);
    }

    /*
     * create default == 1 for all the array and then set the
     * cook temp table index
     */
    private void processOvenTempIndex()
    {
      // Every byte except byte 18 keeps the fill value 1.
      _defaultTempIndexArray = ByteUtils.populateBuffer(288, 1);
      _defaultTempIndexArray[18] = ByteUtils.setOneByte(_menu.CookTemp.TableIndex - 1); // convert 1-based to 0-based
    }

    /// <summary>
    /// Only called for HCCTH. Bytes 0 and 1 hold the 0-based table indexes of CookTemp and
    /// CookTemps[1]; bytes 2-3 and 4-5 hold IRIdleTemp and IRIdleTemps[1] in Fahrenheit. CookTemps
    /// and IRIdleTemps each need a second entry.
    /// </summary>
    private void processNGCDualTemps()
    {
      _ovenSetPointandIRSetPointArray = ByteUtils.populateBuffer(6, 1);
      byte[] setPtTableIndex = ByteUtils.setNBytes(1, _menu.CookTemp.TableIndex - 1);
      setPtTableIndex.CopyTo(_ovenSetPointandIRSetPointArray, 0);
      setPtTableIndex = ByteUtils.setNBytes(1, _menu.CookTemps[1].TableIndex - 1);
      setPtTableIndex.CopyTo(_ovenSetPointandIRSetPointArray, 1);
      byte[] irSetPoint = ByteUtils.setNBytes(2, _menu.IRIdleTemp.Fahrenheit);
      irSetPoint.CopyTo(_ovenSetPointandIRSetPointArray, 2);
      irSetPoint = ByteUtils.setNBytes(2, _menu.IRIdleTemps[1].Fahrenheit);
      irSetPoint.CopyTo(_ovenSetPointandIRSetPointArray, 4);
    }

    /*
     * The idle array holds the IR idle temperature and the cook temperature,
     * each as a two byte value in Fahrenheit.
     */
    private void processIdleIRAndCookTemp()
    {
      // IR idle temperature goes in bytes 0-1 and cook temperature in bytes 14-15; bytes 2-13 stay
      // at 1.
      _idleIRTempArray = ByteUtils.populateBuffer(16, 1);
      // The idle array contains the real temperature values not the index
      byte[] idleIRTemp = ByteUtils.setNBytes(2, _menu.IRIdleTemp.Fahrenheit);
      byte[] cookTemp = ByteUtils.setNBytes(2, _menu.CookTemp.Fahrenheit);
      idleIRTemp.CopyTo(_idleIRTempArray, 0);
      cookTemp.CopyTo(_idleIRTempArray, 14);
    }

    private void processCardPresentTest()
    {
      // Sixteen bytes of 1 with 0x5A at byte 13; the block is written into the last 16 bytes of
      // the image.
      byte[] cardTest = ByteUtils.populateBuffer(16, 1);
      cardTest[13] = ByteUtils.setOneByte(0x5A);
      cardTest.CopyTo(_cardPresentArray, 0);
    }

    /// <summary>
    /// In the standard layout each offset follows the requested size of the section before it:
    /// recipes at 0, group names at 0x800, recipe names at 0x900, temperature index at 0x1100, IR
    /// set points at 0x1220, idle temperatures at 0x1320.
    /// </summary>
    public byte[] buildSmartcardArray()
    {
      processMenu();
      byte[] smartcardArray;
      if ((OvenRevision.GetRevisionType(_revision.RevisionID) != OvenRevision.RevisionType.HCTCDNK) &&
        (OvenRevision.GetRevisionType(_revision.RevisionID) != OvenRevision.RevisionType.HCSGWDNK))
      {
        if (OvenRevision.GetRevisionType(_revision.RevisionID) == OvenRevision.RevisionType.HCCTH)
        {
          // HCCTH images are 0x2000 bytes, so the card-present block at 0x1FF0 fills the last 16
          // bytes; other standard revisions get 0x4000 bytes, with unused bytes left at 1.
          smartcardArray = ByteUtils.populateBuffer(0x2000, 1);
        }
        else
        {
          smartcardArray = ByteUtils.populateBuffer(0x4000, 1);
        }
        _recipesArray.CopyTo(smartcardArray, 0);
        _groupNamesArray.CopyTo(smartcardArray, 0x800);
        _recipeNamesArray.CopyTo(smartcardArray, 0x900);
        _defaultTempIndexArray.CopyTo(smartcardArray, 0x1100);
        _irSetPointArray.CopyTo(smartcardArray, 0x1220);
        _idleIRTempArray.CopyTo(smartcardArray, 0x1320);
        _cardPresentArray.CopyTo(smartcardArray, 0x1FF0);
        if (_revisionType == OvenRevision.RevisionType.HCCTH)
          _ovenSetPointandIRSetPointArray.CopyTo(smartcardArray, 0x1330);
      }
      else  // NGC Double Deck ovens
      {
        // The temperature index ends at 0x2220, so the 256 bytes before the IR set points at
        // 0x2320 keep the fill value 1.
        smartcardArray = ByteUtils.populateBuffer(16384, 1);   //0x4000
        _recipesArray.CopyTo(smartcardArray, 0x0);
        _groupNamesArray.CopyTo(smartcardArray, 0x1000);   // 4096
        _recipeNamesArray.CopyTo(smartcardArray, 0x1100);   // 4352
        _defaultTempIndexArray.CopyTo(smartcardArray, 0x2100); // 8448
        _irSetPointArray.CopyTo(smartcardArray, 0x2320);   // 8992
        _idleIRTempArray.CopyTo(smartcardArray, 0x2520);    // 9504
        _cardPresentArray.CopyTo(smartcardArray, 0x3FF0);  // 16368
      }
      return smartcardArray;
    }
  }
}
