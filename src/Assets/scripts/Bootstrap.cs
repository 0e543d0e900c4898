using UnityEngine;

public class Bootstrap : MonoBehaviour
{
	void Start() {
		Tr.setLanguage(PlatformHelper.getCurrentLanguage());

		GameObjectHelper.createWithComponent<SoundRouter>("_SOUNDROUTER");

		GameObject debugLog = new GameObject("Ingame_Log");
		debugLog.AddComponent<InGameLog>();
		DontDestroyOnLoad(debugLog);

		EtceteraAndroid.enableImmersiveMode(true);
		GameObject immersiveMode = new GameObject("Immersive_Mode");
		immersiveMode.AddComponent<ImmersiveModeEnabler>();
		DontDestroyOnLoad(immersiveMode);

		#if !UNITY_EDITOR
			Application.runInBackground = true;
		#endif

		Application.LoadLevel(ApplicationDefines.getMainMenuScreen());
	}
	

	
}
