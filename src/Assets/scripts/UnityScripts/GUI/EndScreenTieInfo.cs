/*
 * Shows two tie counts, hand and ress, as plain text on two serialized labels; each setTieInfo
 * call overwrites both.
 */
using UnityEngine;

public class EndScreenTieInfo : MonoBehaviour
{
    [SerializeField]
    private UILabel m_handCount;
    [SerializeField]
    private UILabel m_ressCount;

    public void setTieInfo(int handCount, int ressCount)
    {
        m_handCount.text = "" + handCount;
        m_ressCount.text = "" + ressCount;
    }
}
