/*
 * Singleton component that decides whether a player's avatar is shown as a Game Center profile
 * texture or as a sprite. instance() lazily creates a GameObject carrying the component, reset()
 * destroys it, and instanceWithoutInstantiate returns the current one or null without creating it.
 * setAvatar asks getTextureFromPlayer for a profile texture and toggles between the textured
 * object and the sprite. Start loads three CPU avatar textures keyed by strength and starts a
 * coroutine that waits for GSP.Status to become available.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using sanjuan;

public class AvatarImageManager : MonoBehaviour {
	private const string FACILITY = "AVATARIM";
	/// <summary>
	/// Set by instance() and cleared by reset(). Unity's overloaded == also treats a destroyed
	/// component as null, which makes instance() create a new one.
	/// </summary>
	private static AvatarImageManager _instance = null;

	private Dictionary<AIPlayerFactory.Strength, Texture> aiStrengthMap = new Dictionary<AIPlayerFactory.Strength, Texture>();

	/// <summary>
	/// Stays null until profilePhotoLoaded receives a texture. While it is null,
	/// getTextureFromPlayer returns null and every player gets a sprite.
	/// </summary>
	public Texture gcProfileImageTexture = null;

	public static AvatarImageManager instanceWithoutInstantiate () {
		return _instance;
	}

	public static AvatarImageManager instance () {
		if (_instance == null) {
			_instance = new GameObject().AddComponent<AvatarImageManager>();
			_instance.name = "AvatarImageManager";
		}
		return _instance;
	}

	public static void reset() {
		if (_instance != null) {
			Destroy(_instance.gameObject);
			_instance = null;
		}
	}

	/// <summary>
	/// Returns the profile texture only for a local human player who either has a gcId or has id 1.
	/// For example, a local human with id 1 and no gcId still gets it, while a CPU player never
	/// does.
	/// </summary>
	public Texture getTextureFromPlayer (Game game, Player player) {
		string gcId = MultiplayerGameRouter.instance ().getGcId (player);
		if (player.isLocal () && player.isHuman () && gcProfileImageTexture != null) {
			if (gcId != null || player.id == 1) {
				return gcProfileImageTexture;
			}
		}
		return null;
	}

	public void setAvatar (Player player, BatchedSprite avatarSprite, GameObject avatarTexture) {
		// Without a running GameLoop game the texture path is skipped and the sprite is shown.
		if (GameLoop.instance != null && GameLoop.instance.getGame () != null) {
			sanjuan.Game game = GameLoop.instance.getGame ();


			Texture tex = getTextureFromPlayer (game, player);
			if (tex != null) {
				Log.instance().write (FACILITY, "gamecenter");
				avatarTexture.gameObject.active = true;
				avatarSprite.gameObject.active = false;
				avatarTexture.renderer.material.mainTexture = tex;
				return;
			} 
			
		}

		// After setAvatar, exactly one of the two objects is active, so the sprite and the texture
		// never show together.
		avatarTexture.gameObject.active = false;
		avatarSprite.gameObject.active = true;
		avatarSprite.setSpriteAndKeepSize(CommonPlayerDisplay.getAvatarImage (player));
	}

	private void Start () {
		aiStrengthMap [AIPlayerFactory.Strength.EASY] = (Texture)Resources.Load("avatare/gfe_sj_cpu_avatars_01");
		aiStrengthMap [AIPlayerFactory.Strength.MEDIUM] = (Texture)Resources.Load("avatare/gfe_sj_cpu_avatars_02");
		aiStrengthMap [AIPlayerFactory.Strength.HARD] = (Texture)Resources.Load("avatare/gfe_sj_cpu_avatars_03");

		StartCoroutine (coRequestProfileImage ());
	}

	IEnumerator coRequestProfileImage() {
		Log.instance().write(FACILITY, "try to request profile image");
		if (GSP.Status != null) {
			// Polls every 5 seconds with no limit. The coroutine runs until the status reports
			// available or the object is destroyed.
			while (GSP.Status.IsAvailable == false) {
				yield return new WaitForSeconds(5.0f);
			}
			Log.instance().write(FACILITY, "requesting profile image");
		} else {
			Log.instance().writeWarning(FACILITY, "no gamecenter support");
		}

		yield return null;
	}

	private void profilePhotoLoaded (Texture2D tex, string file) {
		if (tex != null) {
			gcProfileImageTexture = tex;
		} else {
			Log.instance().write(FACILITY, string.Format("profile image loaded {0}", file));
		}
	}

	private void profilePhotoFailed (string error) {
		Log.instance().writeError(FACILITY, gameObject, error);
	}
}
