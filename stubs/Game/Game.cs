// Stand-in for the game (an engine program, not rebuilt here): prints the arguments it was started with.
using System;

namespace Game
{
    static class Game
    {
        static void Main(string[] args)
        {
            Console.WriteLine("game started: " + string.Join(" ", args));
        }
    }
}
