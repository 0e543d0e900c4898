/*
 * Decides at random, with a seeded generator, whether to use the Bibliothek now: an even Next()
 * means yes and an odd one means no.
 */
using System;

namespace sanjuan
{
    public class UseBibliothekNowRandom: UseBibliothekNow
    {
        private Random random;


        public UseBibliothekNowRandom(int seed)
        {
            this.random = new Random(seed);
        }


        public void chooseUseBibliothekNow(ChooseUseBibliothekNowResult resultCallback)
        {
            resultCallback(random.Next() % 2 == 0);
        }
    }
}
