using System.Collections.Generic;

namespace sanjuan
{
	/** @brief a game position the Monte Carlo tree search can copy, move on and play out */
	public interface MonteCarloSearchableGame<A>
	{
		MonteCarloSearchableGame<A> copy();
		IEnumerable<A> listPossibleActions();
		void applyAction(A action);
		bool isFinished();
		float endValue();
		float simluateToTheEnd();
	}
}
