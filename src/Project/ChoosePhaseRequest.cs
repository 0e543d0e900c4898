/*
 * Holds the phases a player may choose from and converts them to and from a Hashtable under the
 * key pp, storing each phase as its int value.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace sanjuan
{
    public class ChoosePhaseRequest
    {
        public List<Effect.Phase> possiblePhases;


        public ChoosePhaseRequest(List<Effect.Phase> possiblePhases)
        {
            this.possiblePhases = possiblePhases;
        }


        public ChoosePhaseRequest(Hashtable h)
        {
            possiblePhases = JsonUtils.castListFromJsonData<Effect.Phase>(h["pp"], delegate(object x) {
                // Takes elements that are already Effect.Phase as they are and converts any other
                // element as numeric data.
                return x is Effect.Phase ? (Effect.Phase)x : (Effect.Phase)JsonUtils.intFromJsonData(x);
            });
        }

        public void toHashtable(Hashtable h)
        {
            // A null list is stored as null, which keeps Select from throwing on it.
            h["pp"] = possiblePhases == null ? null : JsonUtils.castListToJsonData<int>(possiblePhases.Select<Effect.Phase, int>(delegate(Effect.Phase x) {
                return (int)x;
            }));
        }
    }
}
