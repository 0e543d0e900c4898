/*
 * Fisher–Yates shuffle in place: each pass swaps a random slot among the first n into position
 * n-1.
 */
using System;

namespace sanjuan {
public class Shuffle {
    public Shuffle() {
    }

    public static void shuffle<T>(T[] array, Random random) {
        for (int n = array.Length; n > 1; n--) {
            int k = random.Next(n);
            T temp = array[k];
            array[k] = array[n - 1];
            array[n - 1] = temp;
        }
    }
}

}
