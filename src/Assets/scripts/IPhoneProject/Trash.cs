using UnityEngine;

/** @brief marks the discard pile on the board, where discarded cards fly to */
public class Trash : MonoBehaviour
{
}
