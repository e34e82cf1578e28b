/*
 * A Unity component whose Start hook has an empty body, so it does nothing.
 */
using UnityEngine;
using TangoMeta;

public class StartBenchmark : MonoBehaviour
{
    private void Start()
    {
    }
}
