/*
 * Turns raw oven bytes back into a menu memento.
 */
using ChefCommPlus.Memento;

namespace ChefCommPlus.Device
{
  interface OvenMenuDecoder
  {
    MenuMemento Decode(byte[] ovenData);
  }
}
