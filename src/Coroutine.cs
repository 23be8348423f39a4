using System.Collections;

/// <summary>
/// A coroutine that ends at the first value of type T that the routine yields and keeps it in
/// returnVal (default(T) if the routine ends without one). Other yielded values, such as null,
/// WaitForSeconds or nested routines, go on to the engine as usual.
/// </summary>
public class Coroutine<T>
{
    public UnityEngine.Coroutine coroutine;
    public T returnVal;

    public Coroutine(UnityEngine.MonoBehaviour owner, IEnumerator routine)
    {
        coroutine = owner.StartCoroutine(Run(routine));
    }

    private IEnumerator Run(IEnumerator routine)
    {
        while (routine.MoveNext())
        {
            if (routine.Current is T)
            {
                returnVal = (T)routine.Current;
                yield break;
            }
            yield return routine.Current;
        }
    }
}
