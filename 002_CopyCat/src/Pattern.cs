/*
 * Builds a growing random sequence of two-valued cues, each paired with a delay drawn from two
 * fixed values, and checks player input against it. ExpandCatPattern adds one step and restarts
 * the player at the first step. ValidatePlayerPattern then needs a non-empty pattern. It compares
 * each input with the expected step, advancing on a match, and sets IsPlayerDone once every step
 * has been matched.
 */
using System;
using System.Linq;
using System.Collections.Generic;

namespace CopyCat
{
    public class Pattern
    {
        /// <summary>
        /// Kept at the same length as catPattern, with one delay per cue at the same index.
        /// </summary>
        public List<double> catDelays = new List<double>();
        public List<int> catPattern = new List<int>();
        public bool IsPlayerDone { get; set; }

        Random rand = new Random();
        /// <summary>
        /// Index of the next step the player must match.
        /// </summary>
        int playerPosition = 0;

        /// <summary>
        /// Expands the pattern randomly, remembering the delay for hte audio cue.
        /// </summary>
        public void ExpandCatPattern()
        {
            IsPlayerDone = false;
            playerPosition = 0;
            double[] delaybank = { 0.7, 0.3 };

            catDelays.Add(delaybank[rand.Next(2)]);
            catPattern.Add(rand.Next(2));
        }

        public bool ValidatePlayerPattern(int next)
        {
            if (catPattern[playerPosition] == next)
            {
                playerPosition++;

                if (playerPosition >= catPattern.Count)
                {
                    IsPlayerDone = true;
                }

                return true;
            }

            // A wrong input leaves the position unchanged.
            return false;
        }

        public void ClearPattern()
        {
            // playerPosition is not reset here; ExpandCatPattern resets it.
            catPattern.Clear();
            catDelays.Clear();
        }
    }
}
