/*
 * Picks singular or plural wording for a count, such as "is ticket" or "are tickets".
 */
namespace NormeTix.Extras
{
    public static class StringUtility
    {
        public class Words
        {
            public string Verb { get; set; }
            public string Noun { get; set; }
        }

        public static Words WordsForNumber(int number, string noun, string nounMultiplier = "s")
        {
            var words = new Words();

            // Only exactly 1 is singular; 0 and negative numbers take "are" and the suffix.
            if (number == 1)
            {
                words.Verb = "is";
                words.Noun = noun;
            }
            else
            {
                words.Verb = "are";
                words.Noun = noun + nounMultiplier;
            }

            return words;
        }
    }
}
