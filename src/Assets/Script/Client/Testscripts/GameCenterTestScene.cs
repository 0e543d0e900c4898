using UnityEngine;
using UnityEngine.SocialPlatforms;

[AddComponentMenu("Test/GameCenterTestScene")]
public class GameCenterTestScene : MonoBehaviour {


	// Use this for initialization
	void Start () {
	
    }
	
}
