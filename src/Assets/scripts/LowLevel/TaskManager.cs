using System;
using System.Collections;
using System.Linq;
using UnityEngine;

/** @brief runs coroutines and delayed calls for code that has no MonoBehaviour of its own; they outlive level loads */
public static class TaskManager
{
    /** @brief tells whether a coroutine started with a token has finished */
    public class StatusToken
    {
        public bool finished;
    }

    private class Runner : MonoBehaviour
    {
    }

    private static Runner runner;

    private static Runner getRunner()
    {
        if (runner == null)
        {
            var go = new GameObject("_TASKMANAGER");
            UnityEngine.Object.DontDestroyOnLoad(go);
            runner = go.AddComponent<Runner>();
        }
        return runner;
    }

    public static Coroutine start(IEnumerator routine)
    {
        return getRunner().StartCoroutine(routine);
    }

    public static void invokeLater(float seconds, Action action)
    {
        start(CoroutineHelper.Concat(getRunner(), CoroutineHelper.Wait(seconds), CoroutineHelper.Call(action)));
    }

    public static StatusToken startWithStatusToken(IEnumerator routine)
    {
        var token = new StatusToken();
        start(runWithToken(routine, token));
        return token;
    }

    private static IEnumerator runWithToken(IEnumerator routine, StatusToken token)
    {
        yield return getRunner().StartCoroutine(routine);
        token.finished = true;
    }

    /** @brief waits until every token's coroutine has finished */
    public static IEnumerator joinByToken(params StatusToken[] tokens)
    {
        while (!tokens.All(t => t.finished))
        {
            yield return null;
        }
    }
}
