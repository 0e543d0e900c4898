/*
 * Answers phase choices from a queue filled in advance, first in, first out. When the head of the
 * queue is allowed, it calls back synchronously with that phase.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace sanjuan
{
    public class SelectPhaseFromQueue: SelectPhase
    {
        List<Effect.Phase> queue = new List<Effect.Phase>();


        public SelectPhaseFromQueue()
        {

        }


        public bool isEmpty()
        {
            return queue.Count == 0;
        }


        public void addToQueue(Effect.Phase phase)
        {
            queue.Add(phase);
        }


        public void addToQueue(IEnumerable<Effect.Phase> phases)
        {
            foreach (Effect.Phase p in phases)
            {
                addToQueue(p);
            }
        }


        public void choosePhase(List<Effect.Phase> possiblePhases, ChoosePhaseResult resultCallback)
        {
            // An empty queue throws instead of leaving the choice unanswered.
            if (queue.Count == 0)
            {
                throw new System.Exception("queue is empty");
            }

            Effect.Phase nextQueued = queue[0];

            // The head is removed only when it is among the possible phases. Otherwise the
            // exception leaves the queue unchanged, and the same phase stays first.
            if (possiblePhases.Contains(nextQueued))
            {
                queue.RemoveAt(0);
                resultCallback(nextQueued);
            }else
            {
                throw new System.Exception(String.Format("queued phase is not possible: {0} queued:{1}", possiblePhases.contentToString(), nextQueued));
            }
        }

    }
}
