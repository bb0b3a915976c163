/*
 * Holds the option entries and the two help flags.
 */
using System.Collections.Generic;

namespace PrineFen
{
    public class GameOptions
    {
        public List<Option> options;
        public bool displayCampaignHelp, displaySetupHelp;

        public GameOptions(bool init)
        {
            options = new List<Option>();
            options.Add(new Option("Effects Volume", 0, 20, 5));
            options.Add(new Option("Music Volume", 0, 20, 5));
            options.Add(new Option("Names", new List<string> { "Off", "Small", "Large" }, 1));
            options.Add(new Option("See Through", new List<string> { "Off", "Semi", "On" }, 1));

            displayCampaignHelp = true;
            displaySetupHelp = true;
        }
        /// <summary>
        /// Leaves the list empty and both help flags false.
        /// </summary>
        public GameOptions()
        {
            options = new List<Option>();
        }
    }
}
