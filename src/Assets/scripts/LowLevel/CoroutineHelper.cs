/*
 * Helpers for chaining coroutines: Concat runs each routine on the owner only after the one before
 * it has finished.
 */
using System;
using System.Collections;
using UnityEngine;

/** @brief building blocks for coroutines that run one after another */
public static class CoroutineHelper
{
    public static IEnumerator Concat(MonoBehaviour owner, params IEnumerator[] routines)
    {
        foreach (var routine in routines)
        {
            yield return owner.StartCoroutine(routine);
        }
    }

    public static IEnumerator Wait(float seconds)
    {
        yield return new WaitForSeconds(seconds);
    }

    public static IEnumerator Call(Action action)
    {
        // The action runs when the coroutine is first stepped, not when Call is invoked.
        action();
        yield break;
    }
}
