/*
 * Gives this object's PrefCard a card built by the factory; loop toggles a second card on top of
 * it every half second, forever.
 */
using UnityEngine;
using System.Collections;
using sanjuan;

[AddComponentMenu("Test/SpriteRenderTest")]
public class SpriteRenderTest : MonoBehaviour {

	private PrefCard c;
    // cardfactory
    private CardFactory cf;

	// Use this for initialization
	void Start () {
		c = this.gameObject.GetComponent<PrefCard>();
        cf = new CardFactory();
        c.card = cf.create(CardDefinition.Type.Indigokueperei);
	}

    // looper
    private IEnumerator loop() {
        var cardTop = cf.create(CardDefinition.Type.Aquaedukt);
        // Each pass takes one second: half a second with no card on top, then half a second with
        // cardTop shown.
        while (true) {
            c.card.cardOnTop = null;
            yield return new WaitForSeconds(.5f);
            c.card.cardOnTop = cardTop;
            yield return new WaitForSeconds(.5f);
        }
    }
}
