using UnityEngine;

/** @brief the log on the screen: hands the log's lines on to a view that a button opens and closes */
public class InGameLog : MonoBehaviour
{
    private void Awake()
    {
        Log.instance().addBackend(new LogBackendScreen(gameObject, Vector2.zero, "log"));
    }
}
