/*
 * Starts the card texture rendering coroutine when the scene starts and logs and shows its floored
 * percentage, so 0.456 shows as 45%. When rendering finishes, it shows a plane textured with one
 * atlas entry by rewriting the mesh UVs to that entry's rectangle.
 */
using System;
using UnityEngine;

using sanjuan;

public class LoadingScreen : MonoBehaviour {
	public GameObject plane;
	public TextMesh text;
	// Use this for initialization
	void Start () {
		StartCoroutine(CardTextureGenerator.instance.renderCards(delegate(float progress) {
			Log.instance().write(Mathf.Floor(progress*100) + "%");
			text.text = "loading ... " + Mathf.Floor(progress*100) + "%";
    	}, delegate {
			Log.instance().write("DONE");
			text.text = "loading ... DONE";
			
			plane.SetActiveRecursively(true);
			CardTextureGenerator.AtlasEntry tex = CardTextureGenerator.instance.getTexture(CardDefinition.Type.Armenhaus);
			plane.renderer.material = tex.material;
			var mf = plane.GetComponent<MeshFilter>();
			
			var uvs = mf.mesh.uv;
			for(int i=0; i<uvs.Length; ++i)
				Log.instance().write(String.Format("i={0} uv={1}", i, uvs[i]));
			// These are the edges of the entry's atlas rectangle. For example, x=0.25 and
			// width=0.25 give ul=0.25 and ur=0.5. The four corners are written to indices 0 to 3,
			// so the mesh needs at least four UVs.
			float ul = tex.uv.x;
			float ur = tex.uv.x + tex.uv.width;
			float ub = tex.uv.y;
			float ut = tex.uv.y + tex.uv.height;
			
			uvs[0] = new Vector2(ul, ub);
			uvs[1] = new Vector2(ur, ub);
			uvs[2] = new Vector2(ul, ut);
			uvs[3] = new Vector2(ur, ut);
			// The edited array is assigned back because mesh.uv hands out a copy.
			mf.mesh.uv = uvs;
		}));
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
