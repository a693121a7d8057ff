/*
 * Nature with a display Name and an Id that stays "???" until set.
 */
namespace BattleLib.Core
{
    public class Nature
    {
        public string Id { get; set; } = "???";

        public string Name { get; set; }
    }
}
