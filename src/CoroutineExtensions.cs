using System.Collections;
using UnityEngine;

public static class CoroutineExtensions
{
    /// <summary>
    /// Runs the routine on owner until it yields its first T; see Coroutine&lt;T&gt;.
    /// </summary>
    public static Coroutine<T> StartCoroutine<T>(this MonoBehaviour owner, IEnumerator routine)
    {
        return new Coroutine<T>(owner, routine);
    }
}
