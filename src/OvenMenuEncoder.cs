/*
 * Turns a menu memento into the raw bytes for an oven.
 */
using ChefCommPlus.Memento;

namespace ChefCommPlus.Device
{
  interface OvenMenuEncoder
  {
    byte[] Encode(MenuMemento menu);
  }
}
