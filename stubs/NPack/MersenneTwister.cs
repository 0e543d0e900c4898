// Stand-in for NPack's MersenneTwister (outside code that no registry serves).
// It hands on to MathNet.Numerics' Mersenne Twister, so that one seed deals the same cards on every machine.
namespace NPack
{
    public class MersenneTwister : MathNet.Numerics.Random.MersenneTwister
    {
        public MersenneTwister(int seed) : base(seed, false)
        {
        }
    }
}

namespace NPack.Interfaces
{
    // The game imports this namespace but uses none of its members.
    internal static class NamespaceMarker
    {
    }
}
