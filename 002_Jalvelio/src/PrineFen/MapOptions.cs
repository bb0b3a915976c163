/*
 * Gives the map screen its own list of the first four entries of the game options, next to an enum
 * with four names, one per entry.
 */
using System.Collections.Generic;

namespace PrineFen
{
    public class MapOptions
    {
        public enum MapOptionsEnum
        {
            EffectsVolume,
            MusicVolume,
            Names,
            SeeThrough
        }

        public List<Option> options;

        public MapOptions(GameOptions gameOptions)
        {
            this.options = new List<Option>() { gameOptions.options[0],
                gameOptions.options[1],
            gameOptions.options[2],
        gameOptions.options[3]};
        }
    }

}
