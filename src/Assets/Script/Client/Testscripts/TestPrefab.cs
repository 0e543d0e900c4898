/*
 * Holds one public counter, which TestScene reads and increments.
 */
using UnityEngine;

public class TestPrefab : MonoBehaviour
{
    public int counter;
}
