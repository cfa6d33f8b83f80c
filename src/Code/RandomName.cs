/*
 * Builds random names that alternate consonants and vowels, with the first consonant in upper
 * case.
 */
using System;

namespace WPF_fjernkontrol.Code
{
    internal class RandomName
    {
        /// <summary>
        /// len counts picks, not letters, so two-letter picks make the name longer. Picks are added
        /// in pairs, so len 5 gives 6 picks. len 0 picks a length from 2 to 19. The list holds "l"
        /// twice, so it comes up twice as often.
        /// </summary>
        public static string GenerateName(int len = 0)
        {
            Random r = new Random();
            if (len == 0)
                len = r.Next(2, 20);

            string[] consonants = { "b", "c", "d", "f", "g", "h", "j", "k", "l", "m", "l", "n", "p", "q", "r", "s", "sh", "zh", "t", "v", "w", "x" };
            string[] vowels = { "a", "e", "i", "o", "u", "ae", "y" };
            string Name = "";
            Name += consonants[r.Next(consonants.Length)].ToUpper();
            Name += vowels[r.Next(vowels.Length)];
            int b = 2;
            while (b < len)
            {
                Name += consonants[r.Next(consonants.Length)];
                b++;
                Name += vowels[r.Next(vowels.Length)];
                b++;
            }
            return Name;
        }
    }
}
