/*
 * Runs an upper-confidence-bound Monte Carlo tree search over any game implementing
 * MonteCarloSearchableGame. MonteCarloSearch owns the root node: searchNextBestAction repeats
 * selection, expansion, rollout and backpropagation while the time callback allows, then returns
 * the root's most visited action. applyAction then moves the root to the child for the action
 * actually played, keeping that subtree's statistics. Each TreeNode builds its game state lazily
 * by copying its parent's state and applying its own action, and caches it.
 */
using System;
using System.Linq;
using System.Collections.Generic;


namespace sanjuan {
public class MonteCarloSearchTree<A, G> where G : MonteCarloSearchableGame<A> where A : IEquatable<A> {

	public class TooLessTimeLeftException : Exception {
		public TooLessTimeLeftException() {
		}
	}

	public class MonteCarloSearch {
		public MonteCarloSearchableGame<A> game;
		TreeNode root;

		public MonteCarloSearch(MonteCarloSearchableGame<A> game) {
			this.game = game.copy();
			this.root = new TreeNode(game);
		}

		/// <summary>
		/// The root is expanded first if needed so the played action has a child to move to; the
		/// action must equal one of the listed actions, because getChildOfAction returns null
		/// otherwise. Unlinking lets the new root keep its state without its parent.
		/// </summary>
		public void applyAction(A action) {
			if(root.isLeaf()) {
					root.expand();
			}
			root = root.getChildOfAction(action);
			root.unlinkParent();

			game.applyAction(action);
		}

		/// <summary>
		/// hasTimeLeft receives the number of finished runs, so a callback can cap by count or by
		/// clock. With zero runs no visit counts exist, hence the exception.
		/// </summary>
		public A searchNextBestAction(Func<int,bool> hasTimeLeft) {
			int run = 0;

			while(hasTimeLeft(run)) {
				Log.instance().write("MONTE", "select run "+run);
				var old = Log.instance().isNormalLogLevelEnabled;
				Log.instance().isNormalLogLevelEnabled = false;
				root.selectAction();
				Log.instance().isNormalLogLevelEnabled = old;

				run++;
			}
			// The +1 counts the root itself.
			Log.instance().write("MONTE", "tree stats: "+(root.CountChilds() + 1));
			if (run > 0) { // select some most visited element if we did at least 1 run
				return root.getMostVisitedAction();
			}else{
				throw new TooLessTimeLeftException();
			}
		}

		public override string ToString() {
			return string.Format("[game={0} root={1}]", 
			                     game, 
			                     root
				);
		}

	}

	public class TreeNode {
		public class NoMostVisitedActionException : Exception {
			public NoMostVisitedActionException() {
			}
		}
		public class NothingToSelectFromException : Exception {
			public NothingToSelectFromException() {
			}
		}

		const double epsilon = 1e-6;
		/// <summary>
		/// When true, a state built by getGameState is cached on the node, so each node replays its
		/// action at most once.
		/// </summary>
		bool keepState = true;
	
		A actionToReachThis;
		MonteCarloSearchableGame<A> attachedGameState;
		
		List<TreeNode> children;
		
		/// <summary>
		/// Visit count and summed rollout values; their ratio is the node's average score used by
		/// select.
		/// </summary>
		double nVisits;
		double totValue;
		TreeNode parent;
		
		public TreeNode(TreeNode parent, A actionToReachThis) {
			this.parent = parent;
			this.actionToReachThis = actionToReachThis;
		}

		public TreeNode(MonteCarloSearchableGame<A> game) : this(null, default(A)) {
			this.attachedGameState = game;
		}

		/// <summary>
		/// Counts all descendants recursively, not only direct children.
		/// </summary>
		public int CountChilds() {
			int c = 0;
			if (this.children != null) {
				foreach (var child in this.children) {
				 	c += child.CountChilds()+1;
				}
			}
			return c;
		}

		

		// [choices] select the current most valuable choice based on th counter
		//           and stop the search after that
		public A getMostVisitedAction() {
			// Ties go to the first child in list order, which is the order listPossibleActions
			// produced.
			var maxVisits = children.Select(c => ((int)c.nVisits)).Max();
			var childsWithMaxVisits = children.Where(c => ((int)c.nVisits) == maxVisits);

			var mostVisitedChild = childsWithMaxVisits.FirstOrDefault();
			
			if (mostVisitedChild != null) {
				return mostVisitedChild.actionToReachThis;
			}else{
				throw new NoMostVisitedActionException();
			}
		}

		/// <summary>
		/// One shared generator with a fixed seed, so tie-breaks repeat from run to run given the
		/// same order of calls.
		/// </summary>
		static Random random = new Random(0);
		
		/// <summary>
		/// Descends by select from this node to a leaf, recording the path, expands it, then rolls
		/// out from one newly selected child and adds that value to every recorded node.
		/// </summary>
		public void selectAction() {
			var visited = new List<TreeNode>();
			var cur = this;
			visited.Add(this);
			Profile.start("select");
			while (!cur.isLeaf()) {
				cur = cur.select();
				visited.Add(cur);
			}
			Profile.end();
			Profile.start("expand");
			cur.expand();
			Profile.end();
			try {
				var newNode = cur.select();
				visited.Add(newNode);
				Profile.start("rollout");
				double value = rollOut(newNode);
				Profile.end();
				Profile.start("update");
				foreach (var node in visited) {
					// would need to reverse value for opponent, but we are alone here :D
					node.updateStats(value); 
				}
				Profile.end();
			}catch(NothingToSelectFromException) {
				// end of branch: the game is finished here, its end counts for the path
				double value = rollOut(cur);
				foreach (var node in visited) {
					node.updateStats(value);
				}
			}
		}

		MonteCarloSearchableGame<A> getGameState() {
			if (attachedGameState != null) {
				return attachedGameState;
			}else{
				// The parent's state is copied before the action is applied so it stays as it is;
				// this recursion needs the parent link, which is why unlinkParent materialises the
				// state before dropping it.
				var state = parent.getGameState().copy();
				state.applyAction(actionToReachThis);
				if (keepState) {
					attachedGameState = state;
				}
				return state;
			}
		}
		
		public void unlinkParent() {
			if (this.parent != null) {
				attachedGameState = getGameState();
				parent = null;
				actionToReachThis = default(A);
			}
		}


		public IEnumerable<A> listPossibleActions() {
			return getGameState().listPossibleActions();
		}

		/// <summary>
		/// Children are created without states; each builds its own only when first asked.
		/// </summary>
		public void expand() {
			children = new List<TreeNode>();
			foreach(var action in listPossibleActions()) {
				children.Add(new TreeNode(this, action));
			}
		}
		
		public TreeNode getChildOfAction(A action) {
			if (children == null) {
				return null;
			}else{
				return children.Where(c => c.actionToReachThis.Equals(action)).FirstOrDefault();
			}
		}

		TreeNode select() {
			TreeNode selected = null;
			double bestValue = double.MinValue;
			
			foreach(TreeNode c in children) {
				// Average value plus sqrt(ln(N+1)/n) with exploration weight 1: parent N=10, child
				// n=4 with total 2 gives 0.5 + sqrt(2.398/4) ≈ 1.27. An unvisited child has n=0,
				// so epsilon makes its exploration term huge and it wins over visited siblings;
				// with N=0 every child scores about 0 and the random term decides.
				double uctValue = c.totValue / (c.nVisits + epsilon) +
					Math.Sqrt(Math.Log(nVisits + 1) / (c.nVisits + epsilon)) +
						random.NextDouble() * epsilon;
				// small random number to break ties randomly in unexpanded nodes
				if (uctValue > bestValue) {
					selected = c;
					bestValue = uctValue;
				}
			}
			if (selected == null) {
				throw new NothingToSelectFromException();
			}else{
				return selected;
			}
		}

		// is it / is the state
		public bool isLeaf() {
			// The short-circuit means a never-expanded node counts as a leaf without building its
			// state.
			return children == null || this.getGameState().isFinished();
		}

		/// <summary>
		/// For GameState, simluateToTheEnd plays on a copy, so the node's cached state is not
		/// advanced.
		/// </summary>
		public double rollOut(TreeNode tn) {
			var state = tn.getGameState();
			if (state.isFinished()) {
				return state.endValue();
			}else{
				return state.simluateToTheEnd();
			}
		}
		
		public override string ToString() {
			return string.Format("[game={0} action={1}]", 
			                     attachedGameState,
			                     actionToReachThis
				);
		}

		public void updateStats(double value) {
			nVisits++;
			totValue += value;
		}
	}

}
}
