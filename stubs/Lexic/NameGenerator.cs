// Replaces the Lexic name generator package: makes pronounceable names from random syllables.
using UnityEngine;

namespace Lexic
{
    public class NameGenerator : MonoBehaviour
    {
        private static readonly string[] syllables = { "ka", "ro", "mi", "ta", "ven", "lor", "sha", "dun", "bel", "gri", "zo", "nar" };

        /// <summary>
        /// A new name of two or three syllables each call.
        /// </summary>
        public string GetNextRandomName()
        {
            string name = "";
            for (int i = Random.Range(2, 4); i > 0; i--)
                name += syllables[Random.Range(0, syllables.Length)];
            return char.ToUpper(name[0]) + name.Substring(1);
        }
    }
}
