/*
 * Card view whose refresh does nothing; it only carries the base fields.
 */
using UnityEngine;
using sanjuan;

public class CardSimple : AbstractCard
{
    public override void refresh()
    {
        
    }
}
